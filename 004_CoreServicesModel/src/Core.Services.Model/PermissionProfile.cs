using System;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Encapsulates <see cref="PermissionProfileTable">permission profile</see> record details.
    /// </summary>
    [Serializable]
    public class PermissionProfile
    {
        #region Properties

        /// <summary>
        /// Pobiera lub ustala nazwę profilu.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Pobiera lub ustala profil uprawnień.
        /// </summary>
        public string Permissions { get; set; }

        #endregion
    }
}
