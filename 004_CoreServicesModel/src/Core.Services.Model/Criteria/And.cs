/*
 * Joins two criteria as a logical AND; both sides are stored as given and read back through Lhs
 * and Rhs.
 */
using System;
using System.Linq.Expressions;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class And : ICriterion
    {
        private ICriterion lhs;
        private ICriterion rhs;

        public And(ICriterion lhs, ICriterion rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public ICriterion Lhs
        {
            get { return lhs; }
        }

        public ICriterion Rhs
        {
            get { return rhs; }
        }
    }
}
