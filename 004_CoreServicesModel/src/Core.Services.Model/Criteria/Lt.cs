/*
 * Strictly-less criterion holding a property name and the value to stay below.
 */
using System;
using System.Linq.Expressions;

namespace Ellenia.Core.Services.Model.Criteria 
{
    [Serializable]
    public class Lt : SimpleExpression
    {
        public Lt(string propertyName, object value)
            : base(propertyName, value)
        {
        }
    }
}
