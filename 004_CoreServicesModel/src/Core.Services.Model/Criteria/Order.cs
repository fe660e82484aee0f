/*
 * Describes one sort key and its direction, built directly or through Asc and Desc, and renders
 * itself as an SQL ORDER BY fragment.
 */
using System;

namespace Ellenia.Core.Services.Model.Criteria
{
    [Serializable]
    public class Order
    {
        private string _propertyName;
        private bool _ascending;

        /// <summary>
        /// Both fields stay settable through the properties, so SQL always reflects the latest
        /// values.
        /// </summary>
        public Order(string propertyName, bool ascending)
        {
            _propertyName = propertyName;
            _ascending = ascending;
        }

        /// <summary>
        /// Zwraca nowy obiekt 'Order' z sortowaniem rosnącym
        /// </summary>        
        public static Order Asc(string propertyName)
        {
            return new Order(propertyName, true);
        }

        /// <summary>
        /// Zwraca nowy obiekt 'Order' z sortowaniem malejącym
        /// </summary>        
        public static Order Desc(string propertyName)
        {
            return new Order(propertyName, false);
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        public bool Ascending
        {
            get { return _ascending; }
            set { _ascending = value; }
        }

        public string SQL
        {
            // The property name is emitted as is, so Order.Desc("Date").SQL gives "Date DESC", and
            // a null name gives " DESC".
            get { return PropertyName + (Ascending ? " ASC" : " DESC"); }
        }
    }
}
