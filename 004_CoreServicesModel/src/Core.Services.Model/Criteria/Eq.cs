/*
 * Equality criterion: a property name and the value it must equal.
 */
using System;
using System.Linq.Expressions;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Eq : SimpleExpression
    {
        public Eq(string propertyName, object value)
            : base(propertyName, value)
        {
        }
    }
}
