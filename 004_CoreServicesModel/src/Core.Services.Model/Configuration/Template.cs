/*
 * One print template inside a Scheme, holding its name, copy count, page-break and save flags, and
 * printer. Setting Scheme also copies the scheme's Id into _idScheme. Scheme.Duplicate calls
 * Detach so that copied templates lose both ids.
 */
using System;

namespace Ellenia.Core.Services.Model.Config
{
	[Serializable]
    public class Template
    {
		private int _id;
		public int Id { get { return _id; } }
		
		private int _idScheme;
		private Scheme _scheme;
		
		public Template()
		{		
		}
		public Template(Scheme scheme)
		{
			this.Scheme = scheme;
		}
				
		public bool IsChecked { get; set; }
		public string Name { get; set; }
        public int Copies { get; set; }
		public bool CopyPageBreak { get; set; }
		public bool Save { get; set; }
		
		public string Printer { get; set; }

		public Scheme Scheme
		{
			get
			{
				return  _scheme;
			}
			set
			{
				_scheme = value;
				if(value != null)
				{
					_idScheme = value.Id;
				}
			}
		}
		
		/// <summary>
		/// Returns a new array of 0 to 4 on each read, which serves as the list of copy counts to
		/// choose from.
		/// </summary>
		public int[] MaxCopies
		{
			get
			{
				return new [] {0, 1, 2, 3, 4};
			}
		}

		public Template Duplicate()
		{
			return null;
		}
		
		/// <summary>
		/// Internal so that only code in this assembly, such as Scheme.Duplicate, can reset the
		/// ids.
		/// </summary>
		internal void Detach()
		{
			_id = 0;
			_idScheme = 0;
		}
		
    }
}
