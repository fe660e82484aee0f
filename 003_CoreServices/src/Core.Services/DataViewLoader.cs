/*
 * Loads list data through NHibernate criteria for one mapped type. Sort and filter state is set
 * through the setters and kept between calls. Each load opens and disposes its own session, and
 * CreateCriteria applies the filter, either directly or through a mapped filter view. AddSort adds
 * the requested orders plus an identifier tiebreak. Translate turns the model's criterion tree
 * into NHibernate criteria one node at a time, recursing into Not, And, Or and the subquery kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Type;
using Criteria = Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Ładuje dane list przez NHibernate: tłumaczy kryteria modelu na kryteria NHibernate, sortuje i dzieli na strony.
    /// </summary>
    public class DataViewLoader : IDataViewLoader
    {
        #region Fields
        /// <summary>
        /// Typy filtrowane kryteriami widoku: filtr listy klientów (CustomerView) stosowany do klientów.
        /// </summary>
        private static readonly IDictionary<Type, Type> _filterViews = new Dictionary<Type, Type> { { typeof(Customer), typeof(CustomerView) } };

        private readonly ISessionFactory _sessionFactory;
        private Type _type;
        /// <summary>
        /// Both lists are always non-null: the list setters replace null with an empty list.
        /// </summary>
        private IList<Criteria.Order> _sort = new List<Criteria.Order>();
        private IList<Criteria.ICriterion> _filter = new List<Criteria.ICriterion>();
        #endregion

        public DataViewLoader(ISessionFactory sessionFactory, Type type)
        {
            _sessionFactory = sessionFactory;
            _type = type;
        }

        #region IDataViewLoader

        public void SetDataType(Type type)
        {
            // Only the type changes; the current sort and filter stay and will be applied to the
            // new type.
            _type = type;
        }

        public int GetDataCount()
        {
            using (var session = _sessionFactory.OpenSession())
            {
                // Uses the same filtering as the item loads but no ordering, since a row count
                // does not need one.
                return Convert.ToInt32(CreateCriteria(session).SetProjection(Projections.RowCount()).UniqueResult());
            }
        }

        public IList<T> GetDataItems<T>() where T : class
        {
            using (var session = _sessionFactory.OpenSession())
            {
                // The session is disposed before the caller gets the list, so any lazy association
                // not loaded by then cannot be loaded later.
                return AddSort(CreateCriteria(session)).List<T>();
            }
        }

        /// <summary>
        /// Zwraca elementy od indeksu start (włącznie) do end (wyłącznie).
        /// </summary>
        public IList<T> GetDataItems<T>(int start, int end) where T : class
        {
            using (var session = _sessionFactory.OpenSession())
            {
                // For example, start 20 and end 30 skip 20 rows and take 10. The identifier
                // tiebreak in AddSort keeps pages stable.
                return AddSort(CreateCriteria(session)).SetFirstResult(start).SetMaxResults(end - start).List<T>();
            }
        }

        public T GetDataItem<T>(int id) where T : class
        {
            using (var session = _sessionFactory.OpenSession())
            {
                // Loads by _type and not by T, and ignores the filter. When no row has that id,
                // Get returns null.
                return (T)session.Get(_type, id);
            }
        }

        public void SetSort(Criteria.Order column)
        {
            // Replaces all earlier orders rather than adding one more.
            _sort = new List<Criteria.Order> { column };
        }

        public void SetSort(IList<Criteria.Order> columns)
        {
            _sort = columns ?? new List<Criteria.Order>();
        }

        public IList<Criteria.Order> GetSort()
        {
            return _sort;
        }

        public void SetFilter(Criteria.ICriterion filter)
        {
            _filter = new List<Criteria.ICriterion> { filter };
        }

        public void SetFilter(IList<Criteria.ICriterion> filters)
        {
            _filter = filters ?? new List<Criteria.ICriterion>();
        }

        public IList<Criteria.ICriterion> GetFilter()
        {
            // Returns the live list, so changes a caller makes to it affect later loads.
            return _filter;
        }

        #endregion

        #region Methods

        private ICriteria CreateCriteria(ISession session)
        {
            var criteria = session.CreateCriteria(_type);
            // For a type that has a filter view, such as Customer, the filter property names refer
            // to the view. The filtered view ids then restrict the main query: Customer id IN
            // (SELECT sub.id FROM CustomerView sub WHERE filter).
            if (_filterViews.TryGetValue(_type, out var view))
            {
                // With an empty filter, no subquery is added and every row is returned.
                if (_filter.Any())
                {
                    criteria.Add(Subqueries.PropertyIn(_sessionFactory.GetClassMetadata(_type).IdentifierPropertyName,
                        CreateDetached(view, _sessionFactory.GetClassMetadata(view).IdentifierPropertyName, _filter)));
                }
            }
            else
            {
                foreach (var item in _filter)
                {
                    // Each criterion added here is combined with AND.
                    criteria.Add(Translate(item));
                }
            }
            return criteria;
        }

        private ICriteria AddSort(ICriteria criteria)
        {
            var metadata = _sessionFactory.GetClassMetadata(_type);
            var key = metadata.IdentifierType as IAbstractComponentType;
            foreach (var order in _sort)
            {
                // Only the first segment is checked, so "Address.City" is accepted when Address is
                // a mapped property.
                var property = order.PropertyName.Split('.')[0];
                if (property == metadata.IdentifierPropertyName || metadata.PropertyNames.Contains(property) || (key != null && key.PropertyNames.Contains(property)))
                {
                    criteria.AddOrder(new Order(order.PropertyName, order.Ascending));
                }
                else
                {
                    // Names that match neither the identifier, a mapped property nor a
                    // composite-key part fall back to the order's raw SQL.
                    criteria.AddOrder(new SqlOrder(order.SQL));
                }
            }
            if (metadata.IdentifierPropertyName != null)
            {
                // The identifier is always the last ordering, so rows with equal sort values come
                // back in the same order on every page.
                criteria.AddOrder(Order.Asc(metadata.IdentifierPropertyName));
            }
            return criteria;
        }

        private static DetachedCriteria CreateDetached(Type type, string property, IList<Criteria.ICriterion> criterions)
        {
            // The alias "sub" is what CreateCorrelated uses to address this subquery's rows.
            var result = DetachedCriteria.For(type, "sub").SetProjection(Projections.Property(property));
            foreach (var item in criterions ?? new List<Criteria.ICriterion>())
            {
                result.Add(Translate(item));
            }
            return result;
        }

        /// <summary>
        /// Tłumaczy kryterium modelu na kryterium NHibernate. Like nie rozróżnia wielkości liter (jak baza programu).
        /// </summary>
        private static ICriterion Translate(Criteria.ICriterion criterion)
        {
            switch (criterion)
            {
                case Criteria.Eq x: return Restrictions.Eq(x.PropertyName, x.Value);
                case Criteria.Ge x: return Restrictions.Ge(x.PropertyName, x.Value);
                case Criteria.Gt x: return Restrictions.Gt(x.PropertyName, x.Value);
                case Criteria.Le x: return Restrictions.Le(x.PropertyName, x.Value);
                case Criteria.Lt x: return Restrictions.Lt(x.PropertyName, x.Value);
                // InsensitiveLike ignores case. The pattern is passed as given, so the model has
                // to supply its own wildcards.
                case Criteria.Like x: return Restrictions.InsensitiveLike(x.PropertyName, x.Value);
                case Criteria.In x: return Restrictions.In(x.PropertyName, x.Values);
                case Criteria.Not x: return Restrictions.Not(Translate(x.Expression));
                case Criteria.And x: return Restrictions.And(Translate(x.Lhs), Translate(x.Rhs));
                case Criteria.Or x: return Restrictions.Or(Translate(x.Lhs), Translate(x.Rhs));
                case Criteria.IsNull x: return Restrictions.IsNull(x.PropertyName);
                case Criteria.IsNotNull x: return Restrictions.IsNotNull(x.PropertyName);
                case Criteria.SubIn x: return Subqueries.PropertyIn(x.Property, CreateDetached(x.Type, x.DetachedProperty, x.Criterions));
                case Criteria.SubNotIn x: return Subqueries.PropertyNotIn(x.Property, CreateDetached(x.Type, x.DetachedProperty, x.Criterions));
                case Criteria.SubExists x: return Subqueries.Exists(CreateCorrelated(x.Type, x.DetachedProperty, x.Property, x.Criterions));
                case Criteria.SubNotExists x: return Subqueries.NotExists(CreateCorrelated(x.Type, x.DetachedProperty, x.Property, x.Criterions));
            }
            // Reached by any criterion type not listed above, including a nested one inside Not,
            // And or Or.
            throw new NotSupportedException("Nieobsługiwane kryterium: " + criterion);
        }

        /// <summary>
        /// Podzapytanie powiązane z zapytaniem głównym: właściwość podzapytania równa właściwości ładowanego obiektu.
        /// </summary>
        private static DetachedCriteria CreateCorrelated(Type type, string detachedProperty, string property, IList<Criteria.ICriterion> criterions)
        {
            // "this" is the root alias of the outer criteria, so each subquery row is matched to
            // the row of the outer query being tested.
            return CreateDetached(type, detachedProperty, criterions).Add(Restrictions.EqProperty("sub." + detachedProperty, "this." + property));
        }

        #endregion

        /// <summary>
        /// Sortowanie wyrażeniem SQL (Order.SQL) dla nazw, które nie są właściwościami mapowanego typu.
        /// </summary>
        private class SqlOrder : Order
        {
            private readonly string _sql;

            /// <summary>
            /// Passing the SQL text as the property name only satisfies the base constructor.
            /// ToSqlString emits the text as is, so any direction has to be part of the SQL itself.
            /// </summary>
            public SqlOrder(string sql) : base(sql, true)
            {
                _sql = sql;
            }

            public override SqlString ToSqlString(ICriteria criteria, ICriteriaQuery criteriaQuery)
            {
                return new SqlString(_sql);
            }
        }
    }
}
