/*
 * Factory for subquery criteria: each method passes its four arguments (outer property, detached
 * property, queried Type and inner criteria list) unchanged to the constructor of the class it
 * names and returns the new object.
 */
using System;
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model.Criteria
{
    public class Subqueries
    {
        public static SubNotIn NotIn(string property, string detachedProperty, Type type, IList<ICriterion> criterion)
        {
            return new SubNotIn(property, detachedProperty, type, criterion);
        }

        public static SubIn In(string property, string detachedProperty, Type type, IList<ICriterion> criterion)
        {
            return new SubIn(property, detachedProperty, type, criterion);
        }

        public static SubExists Exists(string property, string detachedProperty, Type type, IList<ICriterion> criterion)
        {
            return new SubExists(property, detachedProperty, type, criterion);
        }

        public static SubNotExists NotExists(string property, string detachedProperty, Type type, IList<ICriterion> criterion)
        {
            return new SubNotExists(property, detachedProperty, type, criterion);
        }
    }
}
