/*
 * Holds one customer record, either a person or a company, with its addresses, income source and
 * custom description, and derives display labels and a short code from it. The constructor fills
 * defaults so that nested parts start non-null. Copy returns a separate record, but the Giodo
 * object stays shared. Anonimize masks personal text in place across the record and its nested
 * objects. The Address and MailingAddress setters keep their id properties in step with the
 * objects assigned.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Services.Model.Customers
{
	[Serializable]
    public class Customer
    {
		/// <summary>
		/// These are the values of Type. PeselDesc and TypeDesc treat any value other than PERSON
		/// as a company.
		/// </summary>
		public const int PERSON = 1;
		public const int COMPANY = 2;

		private Address _address;
		private Address _mailingAddress;

		private int _giodoId;
		private CustomerGiodo _giodo;

		public Customer()
		{
			// Type defaults to PERSON and the nested parts start as new objects. MailingAddress
			// stays null, so HasMailingAddress is false for a new customer.
			this.Type = PERSON;
			this.DocType = "Dowód osobisty";
			this.Address = new Address();
			this.SourceOfIncome = new SourceOfIncome();
			this.CustomizedDescription = new CustomizedDescription();
			this.Giodo = new CustomerGiodo(this);
		}

		[XmlIgnore]
		public int Id { get; set; }
		public int Type { get; set; }
		public string Name { get; set; }
		public string FamilyName { get; set; }
		public string Pesel { get; set; }
		public string PeselDesc
		{
			get
			{
				// Returns null when Pesel is null or empty. Otherwise the label depends only on
				// Type, so a company's value in Pesel gets the REGON label.
				if(String.IsNullOrEmpty(this.Pesel))
				{
					return null;
				}
				return this.Type == Customer.PERSON ? "PESEL:" : "REGON:";
			}
		}
		public string Nip { get; set; }
		public string DocType { get; set; }
		public string DocNumber { get; set; }
		public string Phone { get; set; }
		public string Info { get; set; }
		public string Contact { get; set; }
		public int Status { get; set; }
		public string Email { get; set; }
		public bool SkipIdsVerification { get; set; }		
		
		[XmlIgnore]
		public int IdAddress { get; set; }
		public Address Address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
				// Assigning null clears the object but leaves IdAddress holding the previous id.
				if(value != null)
				{
					this.IdAddress = value.Id;
				}
			}
		}
		
		[XmlIgnore]
		public int IdMailingAddress { get; set; }
		public Address MailingAddress
		{
			get
			{
				return _mailingAddress;
			}
			set
			{
				_mailingAddress = value;
				if(value != null)
				{
					this.IdMailingAddress = value.Id;
				}
			}
		}
		public bool HasMailingAddress { get { return this.MailingAddress != null; } }
		
		public string MailingAddressInfo
		{
			get
			{
				if(!this.HasMailingAddress)
				{
					return null;
				}
				return string.Format("Adres korespondencyjny: {0}", this.MailingAddress);
			}
		}

		public CustomerGiodo Giodo
		{
			get
			{
				return _giodo;
			}
			set
			{
				_giodo = value;
				if(value != null)
				{
					_giodoId = value.Id;
				}
			}
		}

        public SourceOfIncome SourceOfIncome { get; set; }

        public CustomizedDescription CustomizedDescription { get; set; }
		
		public Customer Copy()
		{
			// Address is assigned after IdAddress, so its setter overwrites IdAddress with the
			// duplicate's Id. IdMailingAddress is set the same way, and only when a mailing
			// address exists. Giodo is the same instance as in the source, not a copy.
			return new Customer
			{
				Id = this.Id,
				Type = this.Type,
				Name = this.Name,
				FamilyName = this.FamilyName,
				Pesel = this.Pesel,
				Nip = this.Nip,
				DocNumber = this.DocNumber,
				DocType = this.DocType,
				Phone = this.Phone,
				Info = this.Info,
				Contact = this.Contact,
				Status = this.Status,
				IdAddress = this.IdAddress,
				Email = this.Email,
				Address = this.Address.Duplicate(),
                MailingAddress = MailingAddress != null ? MailingAddress.Duplicate() : null,
				Giodo = this.Giodo,
                SourceOfIncome = this.SourceOfIncome?.Copy(),
                CustomizedDescription = this.CustomizedDescription?.Copy(),
				SkipIdsVerification = this.SkipIdsVerification
			};
		}

		public void Anonimize(string pattern = "***")
		{
			// Null and empty values stay as they are, and any other text becomes the pattern. For
			// example, Name "Jan" becomes "***" while an empty Phone stays empty.
			Func<string, string> mask = (string x) => string.IsNullOrEmpty(x) ? x : pattern;
			
			this.Name = mask(this.Name);
			this.FamilyName = mask(this.FamilyName);
			this.Pesel = mask(this.Pesel);
			this.Nip = mask(this.Nip);
			this.DocNumber = mask(this.DocNumber);
			this.Phone = mask(this.Phone);
			this.Info = mask(this.Info);
			this.Contact = mask(this.Contact);
			this.Email = mask(this.Email);
			// Id, Type, DocType, Status and Giodo are left unmasked.
			this.SkipIdsVerification = true;
			
			if(this.Address != null)
			{
				this.Address.City = mask(this.Address.City);
				this.Address.Street = mask(this.Address.Street);
				this.Address.Number = mask(this.Address.Number);
				this.Address.PostCode = mask(this.Address.PostCode);
			}
			
			if(this.MailingAddress != null)
			{
				this.MailingAddress.City = mask(this.MailingAddress.City);
				this.MailingAddress.Street = mask(this.MailingAddress.Street);
				this.MailingAddress.Number = mask(this.MailingAddress.Number);
				this.MailingAddress.PostCode = mask(this.MailingAddress.PostCode);
			}

            if (this.SourceOfIncome != null)
            {
                this.SourceOfIncome.EmployerName = mask(this.SourceOfIncome.EmployerName);
                this.SourceOfIncome.EmployerAddress = mask(this.SourceOfIncome.EmployerAddress);
                this.SourceOfIncome.EmployerAdditionalInfo = mask(this.SourceOfIncome.EmployerAdditionalInfo);
                this.SourceOfIncome.DurationOfContract = mask(this.SourceOfIncome.DurationOfContract);
                this.SourceOfIncome.BankAccount = mask(this.SourceOfIncome.BankAccount);
                this.SourceOfIncome.FormOfEmployment = mask(this.SourceOfIncome.FormOfEmployment);
                this.SourceOfIncome.Salary = mask(this.SourceOfIncome.Salary);
            }

            if (this.CustomizedDescription != null)
            {
                this.CustomizedDescription.Parameter1 = mask(this.CustomizedDescription.Parameter1);
                this.CustomizedDescription.Parameter2 = mask(this.CustomizedDescription.Parameter2);
                this.CustomizedDescription.Parameter3 = mask(this.CustomizedDescription.Parameter3);
                this.CustomizedDescription.Parameter4 = mask(this.CustomizedDescription.Parameter4);
                this.CustomizedDescription.Parameter5 = mask(this.CustomizedDescription.Parameter5);
            }
		}

		public string TypeDesc { get { return this.Type == PERSON ? "Osoba" : "Firma"; } }
		
		
		public string CustomerCode()
		{
			try
			{
				if(this.Type == PERSON)
				{
					// For a person whose Name has at least two space-separated parts, the code
					// joins up to three letters from each of the first two parts, so "Jan
					// Kowalski" gives "JANKOW". A double space makes the second part empty, so
					// "Jan  Kowalski" gives "JAN".
					var items = this.Name.Split(' ');
					if(items.Length > 1)
					{
						return string.Concat(items.Take(2).Select(x => x.Substring(0, Math.Min(3, x.Length)))).ToUpper();
					}
				}
				// Companies and single-word names take the first six characters, so "Kowalski"
				// gives "KOWALS".
				return this.Name.Substring(0, Math.Min(6, this.Name.Length)).ToUpper();
			}
			catch(Exception)
			{
				// A null Name throws on Split or Substring and ends up here, returning null.
				return null;
			}
		}		
    }
}
