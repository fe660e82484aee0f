/*
 * Criterion matching a property against a set of values; the collection reference is kept as
 * passed, so changing it later changes what the criterion holds.
 */
using System;
using System.Collections;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class In : ICriterion
    {
        private string _propertyName;
        private ICollection _values;
        
        public In(string propertyName, ICollection values)
        {
            _propertyName = propertyName;
            _values = values;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public ICollection Values
        {
            get { return _values; }
        }
    }
}
