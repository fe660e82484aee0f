/*
 * Defines the permission codes as string constants, grouped by area, and flattens a permission
 * tree into one string joined with SEPARATOR.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Services.Model.Security
{
    public class CorePermissions
    {
        public const char SEPARATOR = ';';

        #region CONFIG

        public const string CONFIG = "500";
        public const string CONFIG_COMPANY_MODIFY = "510";
        public const string CONFIG_COMPANY_POS_MODIFY = "515";
        public const string CONFIG_COMPANY_USERS_MODIFY = "520";
        public const string CONFIG_SCHEMES = "529";
        public const string CONFIG_SCHEME_MODIFY = "530";
        public const string CONFIG_SETTINGS = "539";
        public const string CONFIG_SETTINGS_MODIFY = "540";

        #endregion

        #region CUSTOMER

        public const string CUSTOMERS = "100";
        public const string CUSTOMERS_UNAUTORIZED_ACCESS = "101";
        /// <summary>
        /// Per-record grants are this prefix plus a customer id, e.g. "101_42";
        /// CompanyPrincipal.IsInRole looks up any role starting with it in its runtime grant list.
        /// </summary>
        public const string CUSTOMERS_AUTORIZED_ACCESS_ID = CUSTOMERS_UNAUTORIZED_ACCESS + "_";
        public const string CUSTOMERS_MODIFY = "110";
        public const string CUSTOMERS_DELETE = "120";
        public const string CUSTOMERS_CHANGE_STATE = "125";
        public const string CUSTOMERS_PRINT = "130";
        public const string CUSTOMERS_EXPORT = "140";
        public const string CUSTOMERS_IMPORT = "144";

        #endregion

        #region SCHEDULE

        public const string SCHEDULE = "400";
        public const string SCHEDULE_MODIFY = "410";
        public const string SCHEDULE_DELETE = "420";
        public const string SCHEDULE_PRINT = "430";
        public const string SCHEDULE_EXPORT = "440";

		#endregion

		#region Admin

		public const string USER_CHANGE_POINTS = "9000";

		#endregion

		public static string JoinPermissions(IList<Permission> permissions)
        {
            // Only the top level and its direct children are read; deeper permissions are left
            // out. Parents come first: parent 100 with children 110 and 120, plus parent 400,
            // gives "100;400;110;120".
            IEnumerable<string> parents = permissions.Select(x => x.Id);
            IEnumerable<string> children = permissions.SelectMany(x => x.Permissions.Select(y => y.Id));

            return string.Join(SEPARATOR.ToString(), parents.Concat(children));
        }
    }
}
