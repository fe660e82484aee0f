/*
 * Read-only customer row for lists and lookups; no code here assigns the private fields. Almost
 * every text value goes through PersonalDataAccess.AuthorizedAccess together with the customer Id
 * before it is returned. A null field is returned as null without that call. Type, Status,
 * HasLoans and DocType are returned as stored. The Desc properties pick person or company labels
 * from Type.
 */
using System;
using System.Xml.Serialization;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Services.Model.Customers
{
	[Serializable]
    public class CustomerView
    {
		private int _id;
		public int Id { get { return _id; } }
		
		private int _type;
		public int Type{ get  {return _type;} }
		
		private string _name;
		/// <summary>
		/// The same pattern repeats for each personal text field. Null short-circuits to null.
		/// Otherwise the stored value and Id are passed to PersonalDataAccess.AuthorizedAccess, and
		/// its result is what callers see.
		/// </summary>
		public string Name { get { return _name == null ? null : PersonalDataAccess.AuthorizedAccess(_name, Id); } } 
		
		private string _familyName;
		public string FamilyName { get {return _familyName == null ? null : PersonalDataAccess.AuthorizedAccess(_familyName, Id); } } 
		
		private string _pesel;		
		public string Pesel {	get {return _pesel == null ? null : PersonalDataAccess.AuthorizedAccess(_pesel, Id); } }	
		
		private string _nip;
    	public string Nip {	get { return _nip == null ? null : PersonalDataAccess.AuthorizedAccess(_nip, Id); } }

		private string _docType;
    	/// <summary>
    	/// Unlike the neighbouring fields, DocType is returned without passing through
    	/// PersonalDataAccess.
    	/// </summary>
    	public string DocType { get { return _docType; } }
		
		private string _docNumber;
    	public string DocNumber	 { get { return _docNumber == null ? null : PersonalDataAccess.AuthorizedAccess(_docNumber, Id); } }
		
		private string _phone;
    	public string Phone	 { get { return _phone == null ? null : PersonalDataAccess.AuthorizedAccess(_phone, Id); } }
		
		private string _email;
    	public string Email	 { get { return _email == null ? null : PersonalDataAccess.AuthorizedAccess(_email, Id); } }
		
		private string _contact;
    	public string Contact	 { get { return _contact == null ? null : PersonalDataAccess.AuthorizedAccess(_contact, Id); } }
		
		private string _info;
    	public string Info { get { return _info == null ? null : PersonalDataAccess.AuthorizedAccess(_info, Id); } }
		
		private int _status;
    	public int Status{ get { return _status; } }
		
		private string _address;
		public string Address { get { return _address == null ? null : PersonalDataAccess.AuthorizedAccess(_address, Id); } }

		private string _address2;
		public string Address2 { get { return _address2 == null ? null : PersonalDataAccess.AuthorizedAccess(_address2, Id); } }
		
        private string _bankAccount;
        public string BankAccount { get { return _bankAccount == null ? null : PersonalDataAccess.AuthorizedAccess(_bankAccount, Id); } }
        
        private string _employerName;
        public string EmployerName { get { return _employerName == null ? null : PersonalDataAccess.AuthorizedAccess(_employerName, Id); } }
        
        private string _employerAddress;
        public string EmployerAddress { get { return _employerAddress == null ? null : PersonalDataAccess.AuthorizedAccess(_employerAddress, Id); } }
        
        private bool _hasLoans;
        public bool HasLoans { get { return _hasLoans; } }

        private string _employerAdditionalInfo;
        public string EmployerAdditionalInfo { get { return _employerAdditionalInfo == null ? null : PersonalDataAccess.AuthorizedAccess(_employerAdditionalInfo, Id); } }
        
        private string _durationOfContract;
        public string DurationOfContract { get { return _durationOfContract == null ? null : PersonalDataAccess.AuthorizedAccess(_durationOfContract, Id); } }
        
        private string _formOfEmployment;
        public string FormOfEmployment { get { return _formOfEmployment == null ? null : PersonalDataAccess.AuthorizedAccess(_formOfEmployment, Id); } }

        private string _salary;
        public string Salary { get { return _salary == null ? null : PersonalDataAccess.AuthorizedAccess(_salary, Id); } }

        private string _parameter1;
        public string Parameter1 { get { return _parameter1 == null ? null : PersonalDataAccess.AuthorizedAccess(_parameter1, Id); } }

        private string _parameter2;
        public string Parameter2 { get { return _parameter2 == null ? null : PersonalDataAccess.AuthorizedAccess(_parameter2, Id); } }
        
        private string _parameter3;
        public string Parameter3 { get { return _parameter3 == null ? null : PersonalDataAccess.AuthorizedAccess(_parameter3, Id); } }

        private string _parameter4;
        public string Parameter4 { get { return _parameter4 == null ? null : PersonalDataAccess.AuthorizedAccess(_parameter4, Id); } }

        private string _parameter5;
        public string Parameter5 { get { return _parameter5 == null ? null : PersonalDataAccess.AuthorizedAccess(_parameter5, Id); } }

		/// <summary>
		/// Only a Type equal to Customer.PERSON gets the person label here; every other type gets
		/// an empty string.
		/// </summary>
		public string FamilyNameDesc { get { return Type == Customer.PERSON ? "Nazwisko rodowe matki" : String.Empty; } }
		/// <summary>
		/// These labels follow Type, so one field can be shown as a person's name or a company
		/// name. In the same way, the Pesel column is labelled PESEL for persons and REGON
		/// otherwise.
		/// </summary>
		public string NameDesc { get { return Type == Customer.PERSON ? "Nazwisko, imię" : "Nazwa" ; } }
		public string TypeDesc{ get { return Type == Customer.PERSON ? "Osoba fizyczna" : "Firma" ; } } 
		public string PeselDesc{ get { return Type == Customer.PERSON ? "PESEL" : "REGON" ; } } 
    }
}
