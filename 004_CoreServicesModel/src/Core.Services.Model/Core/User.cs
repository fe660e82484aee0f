using System;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Encapsulates <see cref="UserTable">user</see> record details.
    /// </summary>
    [Serializable]
    public class User
    {
        #region Fields
        private int _id;
        #endregion
        #region Properties

        /// <summary>
        /// Pobiera id wpisu.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// Pobiera lub ustala id firmy do której należy wpis.
        /// </summary>
        public int? IdCompany { get; set; }

        /// <summary>
        /// Pobiera lub ustala nazwę.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Pobiera lub ustala symbol użytkownika używany podczas logowania.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Czy użytkownik jest wewnętrzny.
        /// </summary>
        public bool Internal { get; set; }

        /// <summary>
        /// Pobiera lub ustala uprawnienia w kodowaniu przy pomocy <see cref="T:Permissions"/>
        /// </summary>
        public string Permissions { get; set; }

        /// <summary>
        /// Pobiera lub ustala hasło użytkownika.
        /// </summary>
        public string Password { get; set; }

        #endregion
    }
}
