/*
 * Read-only view of a document link, in which every value is exposed only through getters.
 */
using System;

namespace Ellenia.Core.Services.Model.Config
{

    [Serializable]
    public class DocumentView
    {
		
        private int _type;
        public int Type { get { return _type; } }

        private int _idEvent;
        public int IdEvent { get { return _idEvent; } }
        
		private int _idDocument;
    	public int IdDocument { get { return _idDocument; } }       
        
		private string _title;
        public string Title { get { return _title; } }
        
        /// <summary>
        /// Equality uses IdEvent, IdDocument and Type and ignores Title, so two views that differ
        /// only in title count as one entry in sets and dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as DocumentView;
            return item != null && item.IdEvent == this.IdEvent && item.IdDocument == this.IdDocument && item.Type == this.Type;
        }
        
        /// <summary>
        /// Hashes the same three values that Equals compares, which keeps hashing consistent with
        /// equality.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeHelper.Get(IdEvent, IdDocument, Type);
        }

    }
}
