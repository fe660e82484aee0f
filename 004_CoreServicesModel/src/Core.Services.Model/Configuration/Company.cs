/*
 * Holds one company's master data, including its tax, bank and owner details and two addresses.
 * Assigning Address or OwnerAddress also copies that address's Id into IdAddress or
 * IdOwnerAddress. IsCurrent compares this company with the company on PrincipalHelper.Identity.
 * NewPoint builds a new non-main Company that reuses this one's name, tax, bank and owner fields.
 */
using System;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Services.Model.Config
{
    [Serializable]
    public class Company
    {	
		/// <summary>
		/// Nothing in this class assigns _id, so Id reads 0 until it is set by some other means.
		/// </summary>
		private int _id;
		public int Id {	get { return _id; } }
        
		public bool IsMain { get; set; }
        public int IdAddress { get; set; }
        public int IdOwnerAddress { get; set; }
        
		private Address _address;
		private Address _ownerAddress;                
        
		/// <summary>
		/// Assigns through the properties rather than the fields so that IdAddress and
		/// IdOwnerAddress pick up the new addresses' Id values.
		/// </summary>
		public Company()
        {
			Address = new Address();
			OwnerAddress = new Address();
        }			
        
		public string Symbol { get; set; }
        
		public string Name { get; set; }
		/// <summary>
		/// Joins the two names with one space, and C# treats a null name as empty, so FirstName
		/// "Jan" with LastName null gives "Jan ".
		/// </summary>
		public string Owner { get { return this.FirstName + " " + this.LastName; } }
        public string Phone { get; set; }							
        public string Email { get; set; }							
        public string Nip { get; set; }							
        public string Regon { get; set; }							
        public string BankName { get; set; }							
        public string BankAccount { get; set; }							
        public string Hours { get; set; }							
        public bool VatPayer { get; set; }
        public bool IsCurrent
        {
            get
            {
                // The result is false when there is no identity or the identity has no company, so
                // code that uses it needs no null checks.
                var identity = PrincipalHelper.Identity;
                return identity != null && identity.Company != null && this.Id == identity.Company.Id;
            }
        }
        
        public Address Address
		{
			get
			{
				return  _address;
			}
			// A null value clears the reference but leaves IdAddress at its previous value.
			set
			{
				_address = value;
				if(value != null)
				{
					IdAddress = value.Id;
				}
			}
		}
		
		public Address OwnerAddress
		{
			get
			{
				return  _ownerAddress;
			}
			set
			{
				_ownerAddress = value;
				if(value != null)
				{
					IdOwnerAddress = value.Id;
				}
			}
		}
		
		public Company Main { get; set; }
        
        public int TotalCount { get; set; }

        public int Type { get; set; }
        public string TaxOffice { get; set; }
        public string TaxCode { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }

        public bool ChangeMainData { get; set; }

        /// <summary>
        /// The copy leaves out Id, Symbol, Phone, Email, Hours and Main, and gets fresh empty
        /// addresses from the constructor, so the new point starts with its own contact data and
        /// address ids.
        /// </summary>
        public Company NewPoint()
        {
            return new Company 
            {
                IsMain = false,                
                ChangeMainData = false,
                Name = this.Name,
                BankName = this.BankName,
                BankAccount = this.BankAccount,
                Nip = this.Nip,

                Type = this.Type,
                TaxOffice = this.TaxOffice,
                TaxCode = this.TaxCode,
                Regon = this.Regon,

                VatPayer = this.VatPayer,

                FirstName = this.FirstName,
                LastName = this.LastName,

                Description1 = this.Description1,
                Description2 = this.Description2
            };
        }
				        
    }
}
