using System;
using Ellenia.Core.Services.Model;
using log4net;
using NHibernate;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Klasa bazowa usług: sesje NHibernate, dziennik, obsługa błędów i ładowanie danych list.
    /// </summary>
    public class BaseManager : IDataLoaderService
    {
        #region Fields
        private static readonly Lazy<NHibernate.Cfg.Configuration> _configuration = new Lazy<NHibernate.Cfg.Configuration>(
            () => new NHibernate.Cfg.Configuration().Configure().AddAssembly(typeof(BaseManager).Assembly));
        private static readonly Lazy<ISessionFactory> _sessionFactory = new Lazy<ISessionFactory>(() => _configuration.Value.BuildSessionFactory());
        #endregion

        #region Properties

        /// <summary>
        /// Pobiera fabrykę sesji zbudowaną raz z sekcji hibernate-configuration pliku konfiguracyjnego programu
        /// i mapowań zapisanych w tej bibliotece.
        /// </summary>
        protected static ISessionFactory SessionFactory
        {
            get { return _sessionFactory.Value; }
        }

        /// <summary>
        /// Pobiera dziennik usługi.
        /// </summary>
        protected ILog Logger { get; }

        /// <summary>
        /// Pobiera lub ustala, czy program działa w trybie serwisowym (aktualizacje są wtedy wymagane).
        /// </summary>
        public static bool IsServiceMode { get; set; }

        #endregion

        public BaseManager()
        {
            Logger = LogManager.GetLogger(GetType());
        }

        #region Methods

        /// <summary>
        /// Zwraca parametry połączenia z bazą danych (connection.connection_string sekcji hibernate-configuration).
        /// </summary>
        protected string GetConnectionString()
        {
            return _configuration.Value.GetProperty(NHibernate.Cfg.Environment.ConnectionString);
        }

        /// <summary>
        /// Wykonuje akcję; błąd zapisuje w dzienniku i zgłasza jako wyjątek z podanym komunikatem.
        /// </summary>
        protected T HandleException<T>(Func<T> action, string message)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw new Exception(message, e);
            }
        }

        /// <summary>
        /// Wykonuje akcję; błąd zapisuje w dzienniku i zgłasza jako wyjątek z podanym komunikatem.
        /// </summary>
        protected void HandleException(Action action, string message)
        {
            HandleException<object>(() => { action(); return null; }, message);
        }

        /// <summary>
        /// Zwraca obiekt ładujący dane podanego typu (filtrowanie, sortowanie, stronicowanie).
        /// </summary>
        public IDataViewLoader GetDataLoader(Type type)
        {
            return new DataViewLoader(SessionFactory, type);
        }

        #endregion
    }
}
