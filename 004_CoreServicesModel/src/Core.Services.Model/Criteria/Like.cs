/*
 * Pattern-match criterion; callers put the wildcards into the value, as MultiLike does with %.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Like : SimpleExpression
    {
        public Like(string propertyName, object value)
            : base(propertyName, value)
        {
        }
    }
}
