/*
 * Holds the search form for the customer list and turns its fields into query criteria.
 * BuildCriterions adds a criterion and a human-readable fragment to CriterionDescription for each
 * filled-in field. It then, as a side effect, may grant the current principal access to personal
 * data of customers matched by name, PESEL or document number. ClearCriterions returns every field
 * to its empty state. The authorization method and the role check are read once, in the
 * constructor, from CoreSettings and PrincipalHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Gui.Model
{
    public class CustomersFilterModel : FilterModel
    {
        private readonly ICoreCustomerService _customerService;
        private string _name;
        private string _address;
        private string _pesel;
        private string _phone;
        private string _othersData;
        private string _remarks;
        private string _nip;
        private string _docNumber;
        /// <summary>
        /// -1 is the "any status" sentinel. BuildCriterions only filters when Status is 0 or more,
        /// and ClearCriterions resets to -1.
        /// </summary>
        private int _status = -1;

        public CustomersFilterModel()
        {
            _customerService = ServiceLocator.GetService<ICoreCustomerService>();
            // This setting is later used as the minimum number of filled identity fields, out of
            // name, PESEL and document number, needed before access is granted.
            PersonalDataAuthorizationMethod = ServiceLocator.GetService<CoreSettings>().PersonalDataAuthorizationMethod;
            // Role "101" is checked only here. When the principal holds it, BuildCriterions skips
            // the personal-data authorization step entirely.
            PersonalDataUnauthorizedAccess = PrincipalHelper.Principal.IsInRole("101");
        }

        public bool PersonalDataUnauthorizedAccess { get; set; }

        public int PersonalDataAuthorizationMethod { get; set; }

        public bool HasLoans { get; set; }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value, () => Address); }
        }

        public string Pesel
        {
            get { return _pesel; }
            set { SetProperty(ref _pesel, value, () => Pesel); }
        }

        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value, () => Phone); }
        }

        public string OthersData
        {
            get { return _othersData; }
            set { SetProperty(ref _othersData, value, () => OthersData); }
        }

        public string Remarks
        {
            get { return _remarks; }
            set { SetProperty(ref _remarks, value, () => Remarks); }
        }

        public string Nip
        {
            get { return _nip; }
            set { SetProperty(ref _nip, value, () => Nip); }
        }

        public string DocNumber
        {
            get { return _docNumber; }
            set { SetProperty(ref _docNumber, value, () => DocNumber); }
        }

        public int Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value, () => Status); }
        }

        /// <summary>
        /// A new dictionary is built on every read. The -1 entry has an empty caption, so choosing
        /// it in a list clears the status filter.
        /// </summary>
        public IDictionary<int, string> Statuses
        {
            get
            {
                return new Dictionary<int, string>
                           {
                               {-1, string.Empty},
                               {0, "Klient"},
                               {1, "Klient stały"},
                               {2, "Klient nierzetelny"},
                               {3, "Klient zablokowany"}
                           };
            }
        }

        /// <summary>
        /// Wording switches between "one" and "two" criteria: "jednego" only when the method is
        /// exactly 1, and "dwóch" for any other value.
        /// </summary>
        public string CriteriaInfo
        {
            get
            {
                string number = PersonalDataAuthorizationMethod == 1 ? "jednego" : "dwóch";
                return "Brak uprawnień do podglądu danych osobowych. " +
                       "Dostęp do danych wybranego klienta wymaga podania co najmniej " + number + " z następujących kryteriów: " +
                       "Nazwisko imię, Pesel, Numer dokumentu.";
            }
        }

        /// <summary>
        /// Starts from the base criteria and appends one criterion per non-empty field, in a fixed
        /// order. Each fragment added to the description starts with two spaces.
        /// </summary>
        public override IList<ICriterion> BuildCriterions()
        {
            IList<ICriterion> result = base.BuildCriterions();

            if (HasLoans)
            {
                result.Add(Expression.Eq("HasLoans", HasLoans));
            }

            if (!string.IsNullOrEmpty(Name))
            {
                result.Add(Expression.MultiLike("Name", Name));
                CriterionDescription += string.Format("  Nazwa klienta: {0}", Name);
            }
            
            if (!string.IsNullOrEmpty(Address))
            {
                result.Add(Expression.MultiLike("Address", Address));
                CriterionDescription += string.Format("  Adres klienta: {0}", Address);
            }

            if (!string.IsNullOrEmpty(Phone))
            {
                // Phone, PESEL, document number and NIP match as prefixes. For example, "800"
                // becomes the pattern "800%".
                result.Add(Expression.Like("Phone", Phone + "%"));
                CriterionDescription += string.Format("  Telefon: {0}", Phone);
            }

            // Status 0 to 3 filters exactly; the -1 sentinel adds nothing.
            if (Status >= 0)
            {
                result.Add(Expression.Eq("Status", Status));
                CriterionDescription += string.Format("  Status: {0}", Status);
            }

            if (!string.IsNullOrEmpty(Remarks))
            {
                result.Add(Expression.MultiLike("Info", Remarks));
                CriterionDescription += string.Format("  Uwagi: {0}", Remarks);
            }
            
            if (!string.IsNullOrEmpty(Pesel))
            {
                result.Add(Expression.Like("Pesel", Pesel + "%"));
                CriterionDescription += string.Format("  PESEL: {0}", Pesel);
            }
            
            if (!string.IsNullOrEmpty(DocNumber))
            {
                result.Add(Expression.Like("DocNumber", DocNumber + "%"));
                CriterionDescription += string.Format("  Dok. tożsamości: {0}", DocNumber);
            }

            if (!string.IsNullOrEmpty(Nip))
            {
                result.Add(Expression.Like("Nip", Nip + "%"));
                CriterionDescription += string.Format("  Nip: {0}", Nip);
            }

            if (!string.IsNullOrEmpty(OthersData))
            {
                // Przeszukujemy wszystkie pola zakaldki Dodatkowe dane
                string match = OthersData + "%";
                // A single nested OR criterion matches the same prefix pattern against any of the
                // five Parameter properties.
                result.Add(Expression.Or(Expression.Like("Parameter1", match)
                                         , Expression.Or(Expression.Like("Parameter2", match)
                                                         , Expression.Or(Expression.Like("Parameter3", match)
                                                                         , Expression.Or(Expression.Like("Parameter4", match), Expression.Like("Parameter5", match)))
                                                   )));
                CriterionDescription += string.Format("  Dane dodatkowe: {0}", OthersData);
            }
            
            // Runs after the criteria are built and whether or not they matched anything, so every
            // call to BuildCriterions can widen what the principal may view.
            if (!PersonalDataUnauthorizedAccess)
            {
                // Wildcards and surrounding spaces are removed so that only real input counts
                // toward the threshold. For example, "%" alone becomes "", which is not counted.
                string name = Name != null ? Name.Replace("%", "").Trim() : Name;
                string pesel = Pesel != null ? Pesel.Replace("%", "").Trim() : Pesel;
                string docNumber = DocNumber != null ? DocNumber.Replace("%", "").Trim() : DocNumber;
                
                // Counts the non-empty identity fields against the configured method. With method
                // 2, a name plus a PESEL qualifies, but a name alone does not.
                if (new [] { name, pesel, docNumber }.Where(x => !string.IsNullOrEmpty(x)).Count() >= PersonalDataAuthorizationMethod)
                {
                    IList<int> customerIds = _customerService.GetCustomerIds(name, pesel, docNumber);
                    // Access is granted only to the ids the service returns. An empty result
                    // changes nothing.
                    if (customerIds.Any())
                    {
                        PrincipalHelper.Principal.AuthorizePersonalDataAccess(customerIds);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fields are set to empty strings rather than null. Either way, BuildCriterions treats
        /// them as unset because it checks with IsNullOrEmpty.
        /// </summary>
        public override void ClearCriterions()
        {
            base.ClearCriterions();
            
            Name = string.Empty;
            Address = string.Empty;
            Pesel = string.Empty;
            Phone = string.Empty;
            Nip = string.Empty;
            Remarks = string.Empty;
            OthersData = string.Empty;
            DocNumber = string.Empty;
            Status = -1;
        }
    }
}
