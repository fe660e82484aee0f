/*
 * Negates one wrapped criterion, which is exposed as Expression and may itself be any composite.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Not : ICriterion
    {
        private ICriterion _expression;
        
        public Not(ICriterion expression)
        {
            _expression = expression;
        }

        public ICriterion Expression
        {
            get { return _expression; }
        }
    }
}
