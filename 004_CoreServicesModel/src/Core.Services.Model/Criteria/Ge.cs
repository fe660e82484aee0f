/*
 * Greater-or-equal criterion holding a property name and its lower bound.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Ge : SimpleExpression
    {
        public Ge(string propertyName, object value)
            : base(propertyName, value)
        {            
        }
    }
}
