/*
 * Criterion requiring the named property to be null; only the property name is stored.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class IsNull : ICriterion
    {
        private string _propertyName;

        public IsNull(string propertyName)
        {
            _propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }
    }
}
