/*
 * Defines a named print or numbering scheme that owns a list of Templates. A scheme can belong to
 * one company, or it is global when IdCompany is 0. NumberInfo turns NumberPrefix and NumberType
 * into a display hint. Duplicate copies the scheme and resets its ids and flags, then detaches
 * every template so the copy is stored as new.
 */
using System;
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model.Config
{
    [Serializable]
    public class Scheme
    {

        private int _id;
        public int Id { get { return _id; } }

        public int IdCompany { get; set; }
        public string Name { get; set; }
        
        public int Type { get; set; }
        public string TypeDesc { get; set; }
        
        public string NumberPrefix { get; set; }
        public NumberingType? NumberType { get; set; }

        /// <summary>
        /// Appends a format hint to the prefix for each NumberingType, so prefix "FV" with Monthly
        /// gives "FV numer/miesiąc/rok". It returns "-" when NumberType is null or not one of the
        /// three cases.
        /// </summary>
        public string NumberInfo
        {
            get
            {
                if(NumberType != null)
                {
                    switch(NumberType.Value)
                    {
                        case NumberingType.Yearly:
                            return NumberPrefix + " numer/rok";
                        case NumberingType.Monthly:
                            return NumberPrefix + " numer/miesiąc/rok";
                        case NumberingType.Daily:
                            return NumberPrefix + " numer/dzien/miesiąc/rok";
                    }
                }
                return "-";
            }
        }

        public bool IsDefault { get; set; }

        public bool IsReadonly { get; set; }

        public bool IsActive { get; set; }
					
        private IList<Template> _templates;
		public IList<Template> Templates { get { return _templates; } }
				
		/// <summary>
		/// New schemes start active with an empty template list and Id 0.
		/// </summary>
		public Scheme()
        {
			_id = 0;
			_templates = new List<Template>();
            this.IsActive = true;
        }
		
		/// <summary>
		/// The template is created through Template(Scheme), so it records this scheme and its Id,
		/// but it is not added to Templates.
		/// </summary>
		public Template NewTemplate(string name, int copies, bool isChecked, bool copyPageBreak, bool save)
		{
			return new Template(this) { Name = name, Copies = copies, IsChecked = isChecked, CopyPageBreak = copyPageBreak, Save = save };
		}
		
		/// <summary>
		/// Works on the DeepCopy result, not on this instance. The Id is set to 0, " - kopia" is
		/// appended to the name and the read-only and default flags are cleared. Each copied
		/// template has its Id and scheme id zeroed.
		/// </summary>
		public Scheme Duplicate()
		{
			var result = this.DeepCopy();
			result._id = 0;
			result.Name += " - kopia";
			result.IsReadonly = false;
			result.IsDefault = false;
			foreach(var item in result.Templates)
			{
				item.Detach();
			}
			return result;
		}

        public virtual bool CanDuplicate
        {
            get { return false;}
        }

        public virtual string RefersTo
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// A company id of 0 marks the scheme as shared by every company.
        /// </summary>
        public bool IsGlobal
        {
            get { return IdCompany == 0; }
        }

        public int Sort { get; set; }
    }
}
