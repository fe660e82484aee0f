/*
 * Strictly-greater criterion holding a property name and the value to exceed.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Gt : SimpleExpression
    {
        public Gt(string propertyName, object value)
            : base(propertyName, value)
        {            
        }
    }
}
