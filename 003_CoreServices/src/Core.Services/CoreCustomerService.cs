/*
 * Looks up, searches, saves, anonymises and deletes customer records through NHibernate, and fills
 * a new customer from the BIR registry web service. Each method opens its own short-lived session
 * from SessionFactory, and wraps its body in HandleException together with a Polish error message.
 * Writes save the addresses before the customer inside one transaction. The searches project only
 * the id column, so callers load full records afterwards through GetCustomer. BIRSearchCustomer
 * touches no database: it returns an unsaved Customer, or null, for the caller to pass to
 * UpdateCustomer.
 */
using System;
using System.Collections.Generic;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;
using NHibernate.Criterion;
using NHibernate;
using System.ServiceModel;

namespace Ellenia.Core.Services
{
    public class CoreCustomerService : BaseManager, ICoreCustomerService, IDataLoaderService
    {
        /// <summary>
        /// Returns null when no customer has this id, since session.Get does not throw for a
        /// missing row. The session is disposed before the entity is returned, so the result is
        /// detached.
        /// </summary>
        public Customer GetCustomer(int customerId)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                    return session.Get<Customer>(customerId);
            }, "Błąd podczas pobierania danych klienta!");
        }


        /// <summary>
        /// Each non-empty argument adds a LIKE condition, and the conditions are ANDed together.
        /// Wildcards such as % must be in the argument itself, because without them LIKE matches
        /// the whole value. With all three arguments empty there is no filter, and every customer
        /// id is returned.
        /// </summary>
        public IList<int> GetCustomerIds(string name, string pesel, string docNumber)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var criteria = session.CreateCriteria(typeof(Customer));

                    if (!string.IsNullOrEmpty(name))
                        criteria.Add(Restrictions.Like("Name", name));
                    if (!string.IsNullOrEmpty(pesel))
                        criteria.Add(Restrictions.Like("Pesel", pesel));
                    if (!string.IsNullOrEmpty(docNumber))
                        criteria.Add(Restrictions.Like("DocNumber", docNumber));

                    // Selects only the identifier column, so the list holds ints rather than
                    // loaded Customer entities.
                    criteria.SetProjection(Projections.Id());

                    return criteria.List<int>();
                }
            }, "Błąd podczas pobierania danych klienta!");
        }

        /// <summary>
        /// Like the three-argument overload, but one identifier is matched against either Pesel or
        /// DocNumber. For example, name "Kowal%" and identifier "ABC123" produce Name LIKE 'Kowal%'
        /// AND (Pesel LIKE 'ABC123' OR DocNumber LIKE 'ABC123').
        /// </summary>
        public IList<int> GetCustomerIds(string name, string identifier)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var criteria = session.CreateCriteria(typeof(Customer));

                    if (!string.IsNullOrEmpty(name))
                        criteria.Add(Restrictions.Like("Name", name));
                    if (!string.IsNullOrEmpty(identifier))
                        criteria.Add(Restrictions.Or(Restrictions.Like("Pesel", identifier), Restrictions.Like("DocNumber", identifier)));

                    criteria.SetProjection(Projections.Id());

                    return criteria.List<int>();
                }
            }, "Błąd podczas pobierania danych klienta!");
        }

        /// <summary>
        /// Inserts a new customer or updates an existing one, and returns its id. For a new entity
        /// this is the id assigned during the save.
        /// </summary>
        public int UpdateCustomer(Customer item)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                using (var transaction = session.BeginTransaction())
                {
                    // The address rows are saved before the customer so that they are part of the
                    // session when the customer that refers to them is saved. MailingAddress is
                    // optional, while Address is always passed to SaveOrUpdate.
                    if (item.MailingAddress != null)
                        session.SaveOrUpdate(item.MailingAddress);
                    session.SaveOrUpdate(item.Address);

                    session.SaveOrUpdate(item);
                    transaction.Commit();

                    // Read after Commit, so the caller gets the id that was persisted with the
                    // transaction.
                    return item.Id;
                }
            }, "Błąd podczas zapisu danych klienta!");
        }


        /// <summary>
        /// Reports whether a different customer already uses the given NIP or PESEL. Empty values
        /// are left out of the check.
        /// </summary>
        public bool ExistAnotherCustomerWithNumber(int customerId, string nip, string pesel)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    // With both numbers empty, the disjunction below would have no terms, so the
                    // method answers false without querying.
                    if (string.IsNullOrEmpty(nip) && string.IsNullOrEmpty(pesel))
                        return false;

                    var criteria = session.CreateCriteria(typeof(Customer));
                    criteria.Add(Restrictions.Not(Restrictions.Eq("Id", customerId)));

                    // Terms are ORed. For example, customerId 5, nip "123" and an empty pesel give
                    // WHERE Id <> 5 AND (Nip = '123'), and any counted row makes the result true.
                    var numbers = Restrictions.Disjunction();
                    if (!string.IsNullOrEmpty(nip))
                        numbers.Add(Restrictions.Eq("Nip", nip));

                    if (!string.IsNullOrEmpty(pesel))
                        numbers.Add(Restrictions.Eq("Pesel", pesel));
                    criteria.Add(numbers);

                    criteria.SetProjection(Projections.RowCount());
                    return criteria.UniqueResult<int>() > 0;
                }
            }, "Błąd podczas zapisu danych klienta!");
        }

        /// <summary>
        /// Returns the id of the customer's Giodo record, or 0 when either the customer or its
        /// Giodo reference is missing.
        /// </summary>
        public int GetGiodoId(int customerId)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var customer = session.Get<Customer>(customerId);
                    return customer != null && customer.Giodo != null ? customer.Giodo.Id : 0;
                }
            }, "Błąd podczas pobierania danych klienta!");
        }

        /// <summary>
        /// Throws for an unknown id before any transaction starts. Otherwise it calls Anonimize on
        /// the entity with the mask "***" and updates it in its own transaction.
        /// </summary>
        public void AnonimizeCustomer(int customerId)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var customer = session.Get<Customer>(customerId);
                    if (customer == null)
                        throw new Exception("Nieprawidłowy identyfikator klienta");

                    using (var transaction = session.BeginTransaction())
                    {
                        customer.Anonimize("***");
                        session.Update(customer);

                        transaction.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych klienta!");
        }

        /// <summary>
        /// Loads the entity first so that an unknown id raises the same error as in
        /// AnonimizeCustomer, rather than an NHibernate error from Delete.
        /// </summary>
        public void DeleteCustomer(int customerId)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var customer = session.Get<Customer>(customerId);
                    if (customer == null)
                        throw new Exception("Nieprawidłowy identyfikator klienta");

                    using (var transaction = session.BeginTransaction())
                    {
                        session.Delete(customer);
                        transaction.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych klienta!");
        }

        /// <summary>
        /// Virtual hook that always answers false here. A derived service overrides it to allow
        /// deletion.
        /// </summary>
        public virtual bool CanDeleteCustomer(int customerId)
        {
            return false;
        }

        /// <summary>
        /// Sets Status on the loaded customer and writes it in a single-statement transaction.
        /// </summary>
        public void ChangeCustomerState(int customerId, int status)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var customer = session.Get<Customer>(customerId);
                    customer.Status = status;
                    using (var transaction = session.BeginTransaction())
                    {
                        session.Update(customer);
                        transaction.Commit();
                    }
                }
            }, "Błąd podczas modyfikacji danych klienta!");
        }


        /// <summary>
        /// Saves the whole list in one transaction. If any item fails before Commit, disposing the
        /// uncommitted transaction rolls back every item in the batch.
        /// </summary>
        public void ImportData(IList<Customer> data)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                using (var transaction = session.BeginTransaction())
                {
                    foreach (var item in data)
                    {
                        // Points the Giodo record back at its owner before saving, so that the
                        // relation is set from both sides. Each item is expected to carry a Giodo
                        // object.
                        item.Giodo.Customer = item;
                        if (item.MailingAddress != null)
                            session.SaveOrUpdate(item.MailingAddress);
                        session.SaveOrUpdate(item.Address);

                        session.SaveOrUpdate(item);
                    }

                    transaction.Commit();
                }
            }, "Błąd podczas zapisu danych klienta!");
        }

        /// <summary>
        /// Looks up a company or sole trader in the BIR registry by NIP. It logs in, runs the
        /// search, fetches the full report that matches the entity type, logs out and returns the
        /// filled Customer. The result is null when the search returns nothing or has no Regon.
        /// </summary>
        public Customer BIRSearchCustomer(string nip)
        {
            return HandleException(() =>
            {
                // HTTPS transport security with no client credentials and MTOM message encoding.
                // The service's binding must match these settings or the calls fail.
                var myBinding = new WSHttpBinding();
                myBinding.Security.Mode = SecurityMode.Transport;
                myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                myBinding.MessageEncoding = WSMessageEncoding.Mtom;

                // The endpoint comes from the BIR.Address app setting and falls back to the
                // built-in address when that key is absent.
                var myEndpoint = new EndpointAddress(System.Configuration.ConfigurationManager.AppSettings["BIR.Address"] ?? "https://wyszukiwarkaregon.stat.gov.pl/wsBIR/UslugaBIRzewnPubl.svc");
                using (var client = new BIRService.UslugaBIRzewnPublClient(myBinding, myEndpoint))
                {
                    client.Open();

                    // Zaloguj returns the session id, which must be sent with every later call.
                    var login = client.Zaloguj(new BIRService.ZalogujRequest("<BIR_API_KEY>"));

                    // The scope attaches the outgoing HTTP header to calls on this channel.
                    // DaneSzukaj, both report calls and Wyloguj therefore all run inside it.
                    using (new OperationContextScope(client.InnerChannel))
                    {
                        Customer customer = null;
                        var reqProp = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                        // The session id from the login travels as the sid HTTP header, not inside
                        // the message body.
                        reqProp.Headers.Add("sid", login.ZalogujResult);
                        OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] = reqProp;

                        var searchProp = new BIRService.ParametryWyszukiwania() { Nip = nip };
                        var message = client.DaneSzukaj(new BIRService.DaneSzukajRequest(searchProp));
                        if (!string.IsNullOrEmpty(message.DaneSzukajResult))
                        {
                            var doc = new System.Xml.XmlDocument();
                            // Setting XmlResolver to null stops LoadXml from fetching any external
                            // DTD or entity that the response refers to.
                            doc.XmlResolver = null;
                            doc.LoadXml(message.DaneSzukajResult);

                            var regon = doc.SelectSingleNode(".//Regon")?.InnerText;
                            if (regon != null)
                            {
                                // A Typ of "P" maps to COMPANY. Any other value is treated as
                                // PERSON.
                                var type = doc.SelectSingleNode(".//Typ").InnerText == "P" ? Customer.COMPANY : Customer.PERSON;

                                // Built from the short search result first, then overwritten by
                                // the full report when one is returned. For a company, Regon is
                                // stored in Pesel. For a person, Pesel stays null.
                                customer = new Customer()
                                {
                                    Type = type,
                                    Nip = nip,
                                    Pesel = type == Customer.COMPANY ? regon : null,
                                    Name = doc.SelectSingleNode(".//Nazwa").InnerText,
                                    Address = new Address()
                                    {
                                        City = doc.SelectSingleNode(".//Miejscowosc").InnerText,
                                        Street = doc.SelectSingleNode(".//Ulica").InnerText,
                                        PostCode = doc.SelectSingleNode(".//KodPocztowy").InnerText
                                    }
                                };

                                if(type == Customer.PERSON)
                                {
                                    // A person's data comes from the CEIDG activity report, which
                                    // is keyed by the Regon found in the search.
                                    var fizicalReportProp = new BIRService.DanePobierzPelnyRaportRequest(regon, "PublDaneRaportDzialalnoscFizycznejCeidg");
                                    var fizicalReport = client.DanePobierzPelnyRaport(fizicalReportProp);
                                    if (!string.IsNullOrEmpty(fizicalReport.DanePobierzPelnyRaportResult))
                                    {
                                        // Replaces the search result in the same XmlDocument, so
                                        // the search fields cannot be read after this line.
                                        doc.LoadXml(fizicalReport.DanePobierzPelnyRaportResult);

                                        customer.Name = doc.SelectSingleNode(".//fiz_nazwa").InnerText;
                                        customer.Phone = doc.SelectSingleNode(".//fiz_numerTelefonu").InnerText;
                                        customer.Email = doc.SelectSingleNode(".//fiz_adresEmail").InnerText;

                                        customer.Address.City = doc.SelectSingleNode(".//fiz_adSiedzMiejscowosc_Nazwa").InnerText;
                                        customer.Address.Street = doc.SelectSingleNode(".//fiz_adSiedzUlica_Nazwa").InnerText;

                                        // The premises number is appended after a slash. For
                                        // example, building "12" and premises "4" give "12/4", and
                                        // an empty premises value leaves "12".
                                        customer.Address.Number = doc.SelectSingleNode(".//fiz_adSiedzNumerNieruchomosci").InnerText;
                                        var premNo = doc.SelectSingleNode(".//fiz_adSiedzNumerLokalu").InnerText;
                                        if(!string.IsNullOrEmpty(premNo))
                                            customer.Address.Number += "/" + premNo;

                                        customer.Address.PostCode = doc.SelectSingleNode(".//fiz_adSiedzKodPocztowy").InnerText;

                                    }
                                }
                                else
                                {
                                    // A company's data comes from the legal-entity report. Its
                                    // fields use the praw_ prefix instead of fiz_ but are mapped
                                    // the same way.
                                    var juristicReportProp = new BIRService.DanePobierzPelnyRaportRequest(regon, "PublDaneRaportPrawna");
                                    var juristicReport = client.DanePobierzPelnyRaport(juristicReportProp);
                                    if (!string.IsNullOrEmpty(juristicReport.DanePobierzPelnyRaportResult))
                                    {
                                        doc.LoadXml(juristicReport.DanePobierzPelnyRaportResult);

                                        customer.Name = doc.SelectSingleNode(".//praw_nazwa").InnerText;
                                        customer.Phone = doc.SelectSingleNode(".//praw_numerTelefonu").InnerText;
                                        customer.Email = doc.SelectSingleNode(".//praw_adresEmail").InnerText;

                                        customer.Address.City = doc.SelectSingleNode(".//praw_adSiedzMiejscowosc_Nazwa").InnerText;
                                        customer.Address.Street = doc.SelectSingleNode(".//praw_adSiedzUlica_Nazwa").InnerText;

                                        customer.Address.Number = doc.SelectSingleNode(".//praw_adSiedzNumerNieruchomosci").InnerText;
                                        var premNo = doc.SelectSingleNode(".//praw_adSiedzNumerLokalu").InnerText;
                                        if (!string.IsNullOrEmpty(premNo))
                                            customer.Address.Number += "/" + premNo;

                                        customer.Address.PostCode = doc.SelectSingleNode(".//praw_adSiedzKodPocztowy").InnerText;
                                    }
                                }
                            }
                        }

                        // Ends the registry session with the same id before closing the client. It
                        // runs while the sid header is still attached.
                        client.Wyloguj(new BIRService.WylogujRequest(login.ZalogujResult));
                        client.Close();

                        return customer;
                    }
                }
            }, "Błąd podczas zapisu danych klienta!");
        }
    }
}
