/*
 * Holds a document's title and raw bytes, with an Id that callers can read but not set.
 */
using System;

namespace Ellenia.Core.Services.Model.Config
{
    [Serializable]
    public class Document
    {		
		private int _id;
		public int Id { get { return _id; } }	
		
        public string Title { get; set; }
        public byte[] Data { get; set; }        

    }
}
