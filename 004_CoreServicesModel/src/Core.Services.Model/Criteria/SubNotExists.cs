/*
 * Holds the data for a not-exists subquery condition: an outer property name, a detached property
 * name, the entity Type queried and the list of criteria applied inside it. All four are stored as
 * passed and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class SubNotExists : ICriterion
    {
        private string _property;
        private string _detachedProperty;
        private Type _type;
        private IList<ICriterion> _criterions;
        

        public SubNotExists(string property, string detachedProperty, Type type, IList<ICriterion> criterions)
        {
            _property = property;
            _detachedProperty = detachedProperty;
            _type = type;
            _criterions = criterions;
        }

        public string Property
        {
            get { return _property; }
        }

        public string DetachedProperty
        {
            get { return _detachedProperty; }
        }

        public Type Type
        {
            get { return _type; }
        }

        public IList<ICriterion> Criterions
        {
            get { return _criterions; }
        }
        
    }
}
