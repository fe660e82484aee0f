/*
 * Less-or-equal criterion holding a property name and its upper bound.
 */
using System;
using System.Linq.Expressions;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Le : SimpleExpression
    {
        public Le(string propertyName, object value)
            : base(propertyName, value)
        {
        }
    }
}
