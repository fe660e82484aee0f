/*
 * Reads and writes configuration data through NHibernate: operation schemes, program settings,
 * companies and their points, users and permission profiles. Each public method opens its own
 * session and, for writes, its own transaction, so the only things shared between calls are the
 * inherited SessionFactory and Logger. Company-scoped data keeps shared rows under IdCompany 0 and
 * overrides under a company id. Queries fetch both with In(0, id) and sort IdCompany descending,
 * so for a positive id the company's own row comes first. Many writes also save an EventsLog row
 * inside the same transaction, so the audit entry commits or rolls back together with the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Services.Model;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// A single class implements several service interfaces. Because every call opens and disposes
    /// its own session, entities it returns are no longer attached to a session when the caller
    /// receives them.
    /// </summary>
    public class CoreConfigurationService
        : BaseManager, ICoreConfigurationService, ICompanyService, IDataLoaderService, IUserService, ISchemeService, ISettingsService
    {
        /// <summary>
        /// Reports that configuration is needed when the User table has no rows at all; Take(1)
        /// keeps the check to a single fetched row however many users exist.
        /// </summary>
        public bool ConfigurationRequired()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    return (session.QueryOver<User>().Take(1).SingleOrDefault() == null);
                }
            }, "Błąd podczas odczytu danych użytkownika!");
        }

        #region Schemes
        /// <summary>
        /// Returns active schemes of type T that are either shared (IdCompany 0) or belong to
        /// idCompany. Both kinds are returned together; unlike the default lookup, no override is
        /// applied here.
        /// </summary>
        protected IList<T> GetSchemes<T>(int idCompany) where T : Ellenia.Core.Services.Model.Config.Scheme
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var result = session.CreateCriteria(typeof (T));
                    result.Add(Restrictions.Eq("IsActive", true));
                    result.Add(Restrictions.In("IdCompany", new int[] {0, idCompany}));
                    return result.List<T>();
                }
            }, "Błąd podczas odczytu danych schematów!");
        }

        /// <summary>
        /// Picks the company's own active default when there is one, otherwise the shared one. For
        /// example, with defaults at IdCompany 0 and 5, a call with 5 sorts 5 first and returns it.
        /// SetMaxResults(1) lets UniqueResult succeed when several rows match, and the result is
        /// null when none match.
        /// </summary>
        protected T GetDefaultScheme<T>(int idCompany) where T : Ellenia.Core.Services.Model.Config.Scheme
        {            
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    ICriteria result = session.CreateCriteria(typeof(T));
                    result.Add(Restrictions.Eq("IsActive", true));
                    result.Add(Restrictions.Eq("IsDefault", true));
                    result.Add(Restrictions.In("IdCompany", new int[] {0, idCompany}));
                    result.AddOrder(Order.Desc("IdCompany"));
                    result.SetMaxResults(1);
                    return result.UniqueResult<T>();
                }
            }, "Bład podczas odczytu danych schematu!");            
        }

        /// <summary>
        /// Unlike most methods here it handles its own errors. The prefix conflict is thrown before
        /// the try block and reaches the caller unwrapped, while save errors are logged and
        /// wrapped.
        /// </summary>
        public int UpdateScheme(Ellenia.Core.Services.Model.Config.Scheme item, bool duplicate, int idCompany, string userSymbol)
        {
            using (ISession session = SessionFactory.OpenSession())
            {
                // A blank or whitespace prefix skips the check, so any number of scheme types may
                // leave the prefix empty.
                if (!string.IsNullOrWhiteSpace(item.NumberPrefix))
                {
                    var result = session.CreateCriteria(typeof(Ellenia.Core.Services.Model.Config.Scheme));
                    result.Add(Restrictions.Eq("NumberPrefix", item.NumberPrefix));
                    // The query runs on the base Scheme type, so it covers every scheme subclass.
                    // Only schemes of a different Type count as a conflict; two schemes of the
                    // same Type may share a prefix.
                    result.Add(Restrictions.Not(Restrictions.Eq("Type", item.Type)));
                    result.SetMaxResults(1);
                    var otherTypeScheme = result.UniqueResult<Ellenia.Core.Services.Model.Config.Scheme>();
                    if ( otherTypeScheme != null)
                    {
                        throw new Exception("Podany prefiks jest już zdefiniowany w schemacie innego typu! Nie można defionować takich samych prefiksów dla różnych typów schematów.");
                    }
                }
                try
                {
                    using (var txc = session.BeginTransaction())
                    {
                        // With duplicate set, Merge copies item's state into an instance the
                        // session manages instead of attaching item itself; otherwise SaveOrUpdate
                        // attaches item directly.
                        if (duplicate)
                        {
                            session.Merge(item);
                        }
                        else
                        {
                            session.SaveOrUpdate(item);
                        }
                        // The audit entry is written only when a user symbol is supplied.
                        if (!string.IsNullOrEmpty(userSymbol))
                        {
                            session.Save(new EventsLog(EventsLog.CONFIG_SCHEMES_UPDATE, idCompany, userSymbol, string.Format("Modyfikacja schematu operacji: {0}", item.Name)));
                        }
                        txc.Commit();
                        // On the SaveOrUpdate path, a new scheme already holds its generated Id
                        // here, and that Id is returned.
                        return item.Id;
                    }
                }
                catch (Exception e)
                {
                    // The original exception is logged and kept as the inner exception, so the
                    // cause survives the Polish wrapper message.
                    Logger.Error(e);
                    throw new Exception("Błąd podczas zapisu danych schematu umowy!", e);
                }
            }
        }

        /// <summary>
        /// Clears references from Event rows, deletes the scheme and logs the deletion, all in one
        /// transaction; an unknown id is rejected before the transaction starts.
        /// </summary>
        public void DeleteScheme(int id, int idCompany, string userSymbol)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var scheme = session.Get<Ellenia.Core.Services.Model.Config.Scheme>(id);
                    if (scheme == null)
                    {
                        throw new Exception("Nieprawidłowy identyfikator schematu umowy");
                    }                    
                    using (var txc = session.BeginTransaction())
                    {
                        // The bulk HQL update detaches events from the scheme before the delete,
                        // so those rows no longer refer to a missing scheme. It runs inside the
                        // transaction, so if the delete fails the references are restored on
                        // rollback.
                        session.CreateQuery("UPDATE Event SET Schema = NULL WHERE Schema.Id = :id")
                            .SetInt32("id", scheme.Id)
                            .ExecuteUpdate();
                        session.Delete(scheme);
                        // Unlike the update paths, the deletion is logged even when userSymbol is
                        // empty.
                        session.Save(new EventsLog(EventsLog.CONFIG_SCHEMES_DELETE, idCompany, userSymbol, string.Format("Usunięcie schematu operacji: {0}", scheme.Name)));
                        txc.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych schematu umowy!");
        }
        
        /// <summary>
        /// Marks one scheme as the default and may clear the previous default of the same concrete
        /// type, all in one transaction.
        /// </summary>
        public virtual void SetAsDefaultScheme(int id, int companyId)
        {
            HandleException(() =>
            {
                using (ISession session = SessionFactory.OpenSession())
                {
                    var scheme = session.Get<Ellenia.Core.Services.Model.Config.Scheme>(id);
                    if (scheme == null)
                    {
                        throw new Exception("Nieprawidłowy identyfikator schematu umowy");
                    }
                    // The criteria use the runtime type of the loaded scheme, so only defaults of
                    // the same subclass compete. IsActive is not filtered here, so an inactive
                    // default can still be found and cleared.
                    ICriteria result = session.CreateCriteria(scheme.GetType());
                    result.Add(Restrictions.Eq("IsDefault", true));
                    result.Add(Restrictions.In("IdCompany", new int[] { 0, companyId }));
                    result.AddOrder(Order.Desc("IdCompany"));
                    result.SetMaxResults(1);
                    var oldDefault = result.UniqueResult<Ellenia.Core.Services.Model.Config.Scheme>();
                    using (var txc = session.BeginTransaction())
                    {
                        if (oldDefault != null && oldDefault.Id != scheme.Id)
                        {
                            // The old default is cleared when it belongs to the same company or is
                            // not global; a global default of another company stays. Example:
                            // companyId 5, the old default is a global row at IdCompany 0 and the
                            // new scheme is at IdCompany 5. The old row keeps IsDefault, and
                            // GetDefaultScheme(5) then returns the new one because it sorts
                            // IdCompany descending.
                            if (oldDefault.IdCompany == scheme.IdCompany || !oldDefault.IsGlobal)
                            {
                                oldDefault.IsDefault = false;
                                session.SaveOrUpdate(oldDefault);
                            }
                        }
                        scheme.IsDefault = true;
                        session.SaveOrUpdate(scheme);
                        txc.Commit();
                    }
                }
            }, "Błąd podczas zapisu schematu umowy!");
        }

        /// <summary>
        /// Session.Get returns null for an unknown id, and that null is passed back to the caller.
        /// </summary>
        public Ellenia.Core.Services.Model.Config.Scheme GetScheme(int schemeId)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    return session.Get<Ellenia.Core.Services.Model.Config.Scheme>(schemeId);
                }
            }, "Błąd podczas odczytu danych schematu!");
        }

        /// <summary>
        /// Turning a scheme off removes it from GetSchemes and GetDefaultScheme, because both
        /// filter on IsActive.
        /// </summary>
        public void SetSchemeActivation(int schemeId, bool isActive, int companyId, string userSymbol)
        {
            HandleException(() =>
            {
                using (ISession session = SessionFactory.OpenSession())
                {
                    var scheme = session.Get<Ellenia.Core.Services.Model.Config.Scheme>(schemeId);
                    scheme.IsActive = isActive;
                    using (var txc = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(scheme);
                        // Picks the enable or disable word for the audit text.
                        var info = isActive ? "Włączenie" : "Wyłączenie";
                        if (!string.IsNullOrEmpty(userSymbol))
                        {
                            session.Save(new EventsLog(EventsLog.CONFIG_SCHEMES_UPDATE, companyId, userSymbol, info + " schematu operacji: " + scheme.Name));
                        }
                        txc.Commit();
                    }
                }
            }, "Błąd podczas zapisu danych schematu!");
        }
        #endregion

        #region Settings

        /// <summary>
        /// Public entry that only supplies a session to the private overload below.
        /// </summary>
        public IList<Setting> GetSettingList(int idCompany)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    return GetSettingList(session, idCompany);
                }
            }, "Błąd podczas odczytu ustawień programu!");
        }
        
        /// <summary>
        /// Builds the visible settings list for a company, ordered by SortBy. Each setting Id is
        /// kept once. When the shared and company copies of an Id share a SortBy, the company copy
        /// sorts first and wins. Example: Id 7 exists under IdCompany 0 and 3; a call with 3 keeps
        /// the IdCompany 3 row.
        /// </summary>
        private IList<Setting> GetSettingList(ISession session, int idCompany)
        {
            var temp = session.CreateCriteria(typeof(Ellenia.Core.Services.Model.Setting));
            temp.Add(Restrictions.Eq("Visible", true));
            temp.Add(Restrictions.In("IdCompany", new[] { 0, idCompany }));
            temp.AddOrder(Order.Asc("SortBy"));
            temp.AddOrder(Order.Desc("IdCompany"));
            var result = temp.List<Setting>();
            var groupList = new List<Setting>();
            // Starts empty, so rows before the first named row that lack a Kind receive an empty
            // Kind.
            string kind = "";            
            foreach (var item in result)
            {
                // Rows without a Kind inherit it from the last named row. For example, a row with
                // Kind "X" followed by one with no Kind gives the second row "X".
                if (string.IsNullOrEmpty(item.Kind))
                {
                    item.Kind = kind;
                }
                // Rows without a Name are never added to the result and do not change the
                // inherited Kind.
                if (!string.IsNullOrEmpty(item.Name))
                {
                    if (! groupList.Any(x=>x.Id == item.Id))
                    {
                        groupList.Add(item);
                    }
                    kind = item.Kind;
                }                
            }
            return groupList;
        }

        /// <summary>
        /// Same override rule for a single setting: the company row is preferred over the shared
        /// row, and null is returned if neither exists.
        /// </summary>
        public Setting GetSetting(int id, int idCompany)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var temp = session.CreateCriteria<Setting>();
                    temp.Add(Restrictions.Eq("Id", id));
                    temp.Add(Restrictions.In("IdCompany", new[] { 0, idCompany }));
                    temp.AddOrder(Order.Desc("IdCompany"));
                    temp.SetMaxResults(1);
                    return temp.UniqueResult<Setting>();
                }
            }, "Błąd podczas odczytu ustawień programu!");
        }

        /// <summary>
        /// Writes one setting and, when a user symbol is given, an audit entry with the value from
        /// setting.ToString().
        /// </summary>
        public void UpdateSetting(Setting setting, int idCompany, string userSymbol)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    using (var txc = session.BeginTransaction())
                    {
                        // Settings not restricted to global scope are stamped with the caller's
                        // company before saving. GlobalOnly settings keep whatever IdCompany they
                        // already carry.
                        if (!setting.GlobalOnly)
                        {
                            setting.IdCompany = idCompany;
                        }
                        session.SaveOrUpdate(setting);
                        if (!string.IsNullOrEmpty(userSymbol))
                        {
                            session.Save(new EventsLog(EventsLog.CONFIG_SETTINGS_UPDATE, idCompany, userSymbol, string.Format("Modyfikacja ustawienia programu: {0}, Wartość: {1}", setting.Name, setting.ToString())));
                        }
                        txc.Commit();
                    }
                }
            }, "Błąd podczas zapisu danych ustawień programu!");
        }

        /// <summary>
        /// Imports only the values of settings that already appear in the company's visible list.
        /// Incoming items whose Id is not in that list are ignored, and only Value is copied from
        /// them.
        /// </summary>
        public void ImportData(IList<Setting> items, int idCompany, string userSymbol)
        {
            HandleException(() =>
            {
                // This loads through its own session, which is already closed, so the entities are
                // attached to the new session by SaveOrUpdate below.
                var data = GetSettingList(idCompany);

                using (var session = SessionFactory.OpenSession())
                {
                    // Join is lazy, so the lambda runs during the foreach inside the transaction.
                    // If items holds the same Id twice, the same entity is yielded twice and the
                    // later Value wins.
                    var temp = data.Join(items, o => o.Id, i => i.Id, (o, i) =>
                    {
                        // A shared row that is not GlobalOnly becomes the caller's company row, as
                        // in UpdateSetting.
                        if (!o.GlobalOnly && o.IdCompany == 0)
                        {
                            o.IdCompany = idCompany;
                        }
                        o.Value = i.Value;
                        return o;
                    });
                    using (var txc = session.BeginTransaction())
                    {
                        foreach (var item in temp)
                        {
                            session.SaveOrUpdate(item);
                        }
                        // The import is logged unconditionally, even when no setting matched.
                        session.Save(new EventsLog(EventsLog.CONFIG_SETTINGS_UPDATE, idCompany, userSymbol, "Import ustawień programu"));
                        txc.Commit();
                    }
                }
            }, "Błąd podczas zapisu danych ustawień programu!");
        }

        #endregion

        #region Company

        /// <summary>
        /// Returns the main company (IsMain). When none exists it returns an unsaved placeholder
        /// with ChangeMainData set and TotalCount 0. SingleOrDefault expects at most one main row.
        /// </summary>
        public Ellenia.Core.Services.Model.Config.Company GetCompany()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var result = session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().Where(x=>x.IsMain).SingleOrDefault();
                    if (result == null)
                    {
                        result = new Ellenia.Core.Services.Model.Config.Company() { IsMain = true, ChangeMainData = true, TotalCount = 0};
                    }
                    else
                    {
                        // TotalCount counts every company row, the main one included.
                        result.TotalCount = session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().RowCount();
                    }
                    return result;
                }
            }, "Błąd podczas pobierania danych firmy!");
        }

        /// <summary>
        /// An unknown id falls back to the main company, or to the placeholder. A non-main company
        /// also gets the main company loaded into Main.
        /// </summary>
        public Ellenia.Core.Services.Model.Config.Company GetCompany(int id)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var result = session.Get<Ellenia.Core.Services.Model.Config.Company>(id);
                    if (result != null)
                    {
                        result.TotalCount = session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().RowCount();
                        if (! result.IsMain)
                        {
                            result.Main = session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().Where(x => x.IsMain).SingleOrDefault();
                        }
                    }
                    else
                    {
                        result = GetCompany();
                    }
                    return result;
                }
            }, "Błąd podczas pobierania danych firmy!");
        }

        /// <summary>
        /// Returns every company row, the main company and its points alike.
        /// </summary>
        public IList<Ellenia.Core.Services.Model.Config.Company> GetCompanies()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    return session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().List();
                }
            }, "Błąd podczas pobierania danych firmy!");
        }

        /// <summary>
        /// Saves a company or point. It checks symbol uniqueness first, then synchronizes identity
        /// data between the main company and points inside one transaction.
        /// </summary>
        public int UpdateCompany(Ellenia.Core.Services.Model.Config.Company item, int idCompany, string userSymbol)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    // An empty Symbol skips the uniqueness check; otherwise any other row with the
                    // same Symbol rejects the save.
                    if (!string.IsNullOrEmpty(item.Symbol) )
                    {
                        if ( session.QueryOver<Ellenia.Core.Services.Model.Config.Company>().Where(x=>x.Symbol == item.Symbol && x.Id != item.Id).Take(1).SingleOrDefault() != null)
                        {
                            throw new Exception(string.Format("Punkt o symbolu: {0} już istnieje", item.Symbol));
                        }
                    }
                    using (var txc = session.BeginTransaction())
                    {
                        //Aktualizacja firmy, modyfikacja firmy/antena na podstawie firmy/antena.
                        var criteria = session.CreateCriteria(typeof (Ellenia.Core.Services.Model.Config.Company));
                        // When the main company is saved, its identity fields are copied onto
                        // every other company whose ChangeMainData is false, so those points
                        // mirror the main data.
                        if (item.IsMain )
                        {
                            criteria.Add(Restrictions.Eq("ChangeMainData", false));
                            criteria.Add(Restrictions.Not(Restrictions.Eq("Id", item.Id)));
                            foreach (var o in criteria.List<Ellenia.Core.Services.Model.Config.Company>())
                            {
                                o.BankAccount = item.BankAccount;
                                o.BankName = item.BankName;
                                o.Name = item.Name;
                                o.Nip = item.Nip;
                                o.FirstName = item.FirstName;
                                o.LastName = item.LastName;
                                o.Type = item.Type;
                                o.Description1 = item.Description1;
                                o.Description2 = item.Description2;
                                o.TaxOffice = item.TaxOffice;
                                o.TaxCode = item.TaxCode;
                                o.Regon = item.Regon;
                                o.VatPayer = item.VatPayer;
                                // A null owner address on the source clears the target's.
                                // Otherwise the fields are copied into the existing Address, or
                                // into a new one when the target has none.
                                if(item.OwnerAddress == null)
                                {
                                    o.OwnerAddress = null;
                                }else{
                                    if (o.OwnerAddress == null)
                                    {
                                        o.OwnerAddress = new Address(item.OwnerAddress);
                                    }
                                    else
                                    {
                                        o.OwnerAddress.Copy(item.OwnerAddress);
                                    }
                                }
                                // The address is saved before the company that references it.
                                if ( o.OwnerAddress != null)
                                {
                                    session.SaveOrUpdate(o.OwnerAddress);
                                }
                                session.SaveOrUpdate(o);
                            }
                        }
                        else
                        {
                            //Załóżmy, że edytujemy antenę i jest wybrane, aby użyć danych firmy,
                            //więc odczytujemy dane dane firmy
                            if (! item.ChangeMainData)
                            {
                                // A point that does not keep its own data has its identity fields
                                // overwritten from the main company before saving, so whatever the
                                // caller sent for those fields is replaced.
                                criteria.Add(Restrictions.Eq("IsMain", true));
                                criteria.SetMaxResults(1);
                                var c = criteria.UniqueResult<Ellenia.Core.Services.Model.Config.Company>();
                                item.BankAccount = c.BankAccount;
                                item.BankName = c.BankName;
                                item.Name = c.Name;
                                item.Nip = c.Nip;
                                item.FirstName = c.FirstName;
                                item.LastName = c.LastName;
                                item.Type = c.Type;
                                item.Description1 = c.Description1;
                                item.Description2 = c.Description2;
                                item.TaxOffice = c.TaxOffice;
                                item.TaxCode = c.TaxCode;
                                item.Regon = c.Regon;
                                item.VatPayer = c.VatPayer;
                                if(c.OwnerAddress == null)
                                {
                                    item.OwnerAddress = null;
                                }else{
                                    if (item.OwnerAddress == null)
                                    {
                                        item.OwnerAddress = new Address(c.OwnerAddress);
                                    }
                                    else
                                    {
                                        item.OwnerAddress.Copy(c.OwnerAddress);
                                    }
                                }
                            }
                        }
                        // Addresses are saved before the company row that references them.
                        if ( item.OwnerAddress != null)
                        {
                            session.SaveOrUpdate(item.OwnerAddress);
                        }
                        session.SaveOrUpdate(item.Address);
                        session.SaveOrUpdate(item);
                        if (!string.IsNullOrEmpty(userSymbol))
                        {
                            // The audit text says either company or point, depending on IsMain.
                            session.Save(new EventsLog(EventsLog.CONFIG_COMPANY_UPDATE, idCompany, userSymbol, "Modyfikacja danych" + (item.IsMain ? " firmy." : " punktu.")));
                        }
                        txc.Commit();
                        return item.Id;
                    }
                }
            }, "Błąd podczas zapisu danych firmy!");
        }

        /// <summary>
        /// Deletes a point and logs the deletion unconditionally. The error message passed to
        /// HandleException points to related data blocking the delete.
        /// </summary>
        public void DeleteCompany(int id, int idCompany, string userSymbol)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var item = session.Get<Ellenia.Core.Services.Model.Config.Company>(id);
                    if (item == null)
                    {
                        throw new Exception("Nieprawidłowy identyfikator punktu");
                    }
                    using (var txc = session.BeginTransaction())
                    {                        
                        session.Delete(item);
                        session.Save(new EventsLog(63, idCompany, userSymbol, string.Format("Usunięcie danych punktu: {0}", item.Symbol)));
                        txc.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych oddziału/punktu! Nie można usunąć punktu jeśli są z nim powiązane dane!");
        }

        #endregion

        #region User

        /// <summary>
        /// UniqueResult gives null for an unknown symbol; symbols are kept unique by UpdateUser.
        /// </summary>
        public User GetUser(string symbol)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var temp = session.CreateCriteria(typeof(User));
                    temp.Add(Restrictions.Eq("Symbol", symbol));
                    return temp.UniqueResult<User>();
                }
            }, "Błąd podczas pobierania danych użytkownika programu!");
        }

        /// <summary>
        /// Saves a user after checking that no other user has the same Symbol. An existing user's
        /// own row is excluded by Id.
        /// </summary>
        public int UpdateUser(User user, bool setPassword, int IdCompany, string userSymbol)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    if (session.QueryOver<User>().Where(x => x.Symbol == user.Symbol && x.Id != user.Id).RowCount() > 0)
                    {
                        throw new Exception("Symbol użytkownika musi być unikalny!");
                    }
                    using (var txc = session.BeginTransaction())
                    {
                        // With setPassword, Password must hold the new plain value, which is
                        // replaced by CodePassword's result computed from symbol and password.
                        // Without it, Password is stored exactly as passed.
                        if (setPassword)
                        {
                            user.Password = CoreMaintenanceService.CodePassword(user.Symbol, user.Password);
                        }
                        session.SaveOrUpdate(user);
                        if (!string.IsNullOrEmpty(userSymbol))
                        {
                            session.Save(new EventsLog(EventsLog.CONFIG_USERS_UPDATE, IdCompany, userSymbol, string.Format("Modyfikacja danych użytkownika: {0}", user.Symbol)));
                        }
                        txc.Commit();
                        return user.Id;
                    }
                }
            }, "Błąd podczas zapisu danych użytkownika programu!");
        }

        /// <summary>
        /// Deletes a user and always logs it; an unknown id is rejected before the transaction.
        /// </summary>
        public void DeleteUser(int id, int IdCompany, string userSymbol)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var user = session.Get<User>(id);
                    if (user == null)
                    {
                        throw new Exception("Nieprawidłowy identyfikator użytkownika programu");
                    }
                    using (var txc = session.BeginTransaction())
                    {
                        session.Delete(user);
                        session.Save(new EventsLog(EventsLog.CONFIG_USERS_DELETE, IdCompany, userSymbol, string.Format("Usunięcie danych użytkownika: {0}", user.Symbol)));
                        txc.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych użytkownika programu!");
        }

        /// <summary>
        /// Users with a null IdCompany count as managers here. The full User rows are loaded and
        /// the symbols are taken in memory.
        /// </summary>
        public IList<string> GetManagerSymbols()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var result = session.CreateCriteria(typeof(User));
                    result.Add(Restrictions.IsNull("IdCompany"));
                    return result.List<User>().Select(x => x.Symbol).ToList();
                }
            }, "Błąd podczas pobierania danych użytkowników programu!");
        }

        public IList<string> GetUserSymbols()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {                    
                    // Unlike GetManagerSymbols, the symbol projection runs in the query, so only
                    // the strings are fetched.
                    return session.QueryOver<User>().Select(x=>x.Symbol).List<string>();
                }
            }, "Błąd podczas pobierania danych użytkowników programu!");
        }

        /// <summary>
        /// A null idCompany returns all users. A value matches exactly, so users with a null
        /// IdCompany are left out.
        /// </summary>
        public IList<User> GetUsers(int? idCompany)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var result = session.CreateCriteria(typeof(User));
                    if (idCompany.HasValue)
                    {
                        result.Add(Restrictions.Eq("IdCompany", idCompany));
                    }
                    return result.List<User>();
                }
            }, "Błąd podczas pobierania danych użytkowników programu!");
        }

        #endregion

        public IList<PermissionProfile> GetPermissionProfiles()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    return session.CreateCriteria<PermissionProfile>().List<PermissionProfile>();
                }
            }, "Błąd podczas odczytu danych profilu uprawnień!");
        }

        /// <summary>
        /// The profile name is the key. A missing profile is created and an existing one has its
        /// Permissions replaced, so repeated calls with the same name update one row.
        /// </summary>
        public void SavePermissionProfile(string name, string permissions)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var entity = session.Get<PermissionProfile>(name);
                    if (entity == null)
                    {
                        entity = new PermissionProfile { Name = name, Permissions = permissions};
                    }
                    entity.Permissions = permissions;
                    using (var txc = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(entity);
                        txc.Commit();
                    }
                }
            }, "Błąd podczas zapisu danych profilu uprawnień!");
        }

        /// <summary>
        /// Loads the profile by name and deletes it inside one transaction.
        /// </summary>
        public void DeletePermissionProfile(string name)
        {
            HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    using (var txc = session.BeginTransaction())
                    {
                        var entity = session.Get<PermissionProfile>(name);                        
                        session.Delete(entity);
                        txc.Commit();
                    }
                }
            }, "Błąd podczas usuwania danych profilu uprawnień!");
        }
    }
}
