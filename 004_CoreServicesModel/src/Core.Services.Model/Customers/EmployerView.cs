/*
 * Compares employers by name and address as values. Two views are equal when both strings match,
 * and the hash XORs the two string hashes, using zero for null, so equal views hash alike.
 */
using System;
using System.Xml.Serialization;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Services.Model.Customers
{
    [Serializable]
    public class EmployerView
    {
        private string _employerName;
        public string EmployerName { get { return _employerName; } }

        private string _employerAddress;
        public string EmployerAddress { get { return _employerAddress; } }

        public override bool Equals(object obj)
        {
            var item = obj as EmployerView;
            return item != null && item.EmployerName == this.EmployerName && item.EmployerAddress == this.EmployerAddress;
        }

        public override int GetHashCode()
        {
            return (this.EmployerName?.GetHashCode() ?? 0) ^ (this.EmployerAddress?.GetHashCode() ?? 0);
        }
    }
}
