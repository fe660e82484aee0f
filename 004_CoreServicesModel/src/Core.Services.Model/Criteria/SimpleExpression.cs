/*
 * Base for the single-property comparison criteria Eq, Ge, Gt, Le, Lt and Like, storing one
 * property name and one comparison value; the subclasses add no members, so only the type tells
 * which operator is meant.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class SimpleExpression : ICriterion
    {
        private string _propertyName;
        private object _value;
        
        public SimpleExpression(string propertyName, object value)
        {
            _propertyName = propertyName;
            _value = value;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
