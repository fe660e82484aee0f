/*
 * Holds five free-text parameter values for a customer. Copy returns an independent instance with
 * the same values.
 */
using System;
using System.Xml.Serialization;

namespace Ellenia.Core.Services.Model.Customers
{
    [Serializable]
    public class CustomizedDescription
    {
        public string Parameter1 { get; set; }
        public string Parameter2 { get; set; }
        public string Parameter3 { get; set; }
        public string Parameter4 { get; set; }
        public string Parameter5 { get; set; }

        /// <summary>
        /// The copy is field by field, and strings are immutable, so changing either instance later
        /// does not affect the other.
        /// </summary>
        public CustomizedDescription Copy()
        {
            return new CustomizedDescription 
            { 
                Parameter1 = this.Parameter1,
                Parameter2 = this.Parameter2,
                Parameter3 = this.Parameter3,
                Parameter4 = this.Parameter4,
                Parameter5 = this.Parameter5
            };
        }
    }
}
