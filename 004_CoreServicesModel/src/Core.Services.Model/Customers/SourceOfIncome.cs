/*
 * Groups a customer's income and employment details, all held as plain strings.
 */
using System;
using System.Xml.Serialization;

namespace Ellenia.Core.Services.Model.Customers
{
    [Serializable]
    public class SourceOfIncome
    {
        public string BankAccount { get; set; }
        public string EmployerName { get; set; }
        public string EmployerAddress { get; set; }
        public string FormOfEmployment { get; set; }
        public string Salary { get; set; }
        public string DurationOfContract { get; set; }
        public string EmployerAdditionalInfo { get; set; }
        
        /// <summary>
        /// Builds a new instance with each of the seven values copied, so the copy can be edited
        /// without touching the original. The strings are immutable, which makes the copy fully
        /// independent.
        /// </summary>
        public SourceOfIncome Copy()
        {
            return new SourceOfIncome 
            { 
                BankAccount = this.BankAccount,
                EmployerName = this.EmployerName,
                EmployerAddress = this.EmployerAddress,
                FormOfEmployment = this.FormOfEmployment,
                Salary = this.Salary,
                DurationOfContract = this.DurationOfContract,
                EmployerAdditionalInfo = this.EmployerAdditionalInfo
            };
        }
    }
}
