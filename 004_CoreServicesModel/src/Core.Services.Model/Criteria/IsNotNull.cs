/*
 * Criterion requiring the named property to have a value; it carries nothing but the property
 * name.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class IsNotNull : ICriterion
    {
        private string _propertyName;

        public IsNotNull(string propertyName)
        {
            _propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }
    }
}
