/*
 * Records who created and who last changed a customer's entry, and when, along with a description.
 * Assigning Customer also copies the customer's Id into a private field. Id and Customer carry
 * XmlIgnore, and XmlSerializer writes only public members, so XML output holds just the dates,
 * user symbols and description.
 */
using System;
using System.Xml.Serialization;

namespace Ellenia.Core.Services.Model.Customers
{
    [Serializable]
    public class CustomerGiodo
    {
        private int _idCustomer;
        private Customer _customer;

        public CustomerGiodo() { }

        public CustomerGiodo(Customer customer)
        {
            this.Customer = customer;
        }

        [XmlIgnore]
        public int Id { get; set; }

        public DateTime? InputDate { get; set; }
        public string InputUserSymbol { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string ModifyUserSymbol { get; set; }
        public string Description { get; set; }

        [XmlIgnore]
        public Customer Customer
        {
            get
            {
                return _customer;
            }
            // A null value clears the reference but keeps the previous _idCustomer.
            set
            {
                _customer = value;
                if (value != null)
                {
                    _idCustomer = value.Id;
                }
            }
        }
    }
}
