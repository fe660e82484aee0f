namespace Ellenia.Core.Gui.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Silnie typowana klasa zasobów tekstowych (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResourceManager("Ellenia.Core.Gui.Properties.Resources", typeof(Resources).Assembly);
                return _resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string APP_LOGIN_EMPTY_SYMBOL => ResourceManager.GetString("APP_LOGIN_EMPTY_SYMBOL", Culture);
        internal static string APP_LOGIN_EMPTY_PWD => ResourceManager.GetString("APP_LOGIN_EMPTY_PWD", Culture);
        internal static string APP_LOGIN_INVALID_SYMBOL_OR_PWD => ResourceManager.GetString("APP_LOGIN_INVALID_SYMBOL_OR_PWD", Culture);
        internal static string APP_FISCAL_PRINTER_CONNECT_ERROR => ResourceManager.GetString("APP_FISCAL_PRINTER_CONNECT_ERROR", Culture);
        internal static string APP_FISCAL_PRINTER_CONNECT_ERROR_TOOLTIP => ResourceManager.GetString("APP_FISCAL_PRINTER_CONNECT_ERROR_TOOLTIP", Culture);
        internal static string APP_BARCODE_READER_CONNECT_ERROR => ResourceManager.GetString("APP_BARCODE_READER_CONNECT_ERROR", Culture);
        internal static string APP_BARCODE_READER_CONNECT_ERROR_TOOLTIP => ResourceManager.GetString("APP_BARCODE_READER_CONNECT_ERROR_TOOLTIP", Culture);
        internal static string APP_DEMO => ResourceManager.GetString("APP_DEMO", Culture);
        internal static string APP_DEMO_ENDED => ResourceManager.GetString("APP_DEMO_ENDED", Culture);
        internal static string APP_DEMO_ENDING => ResourceManager.GetString("APP_DEMO_ENDING", Culture);
        internal static string APP_ORDER_PROGRAM => ResourceManager.GetString("APP_ORDER_PROGRAM", Culture);
        internal static string APP_ORDER_UPDATES => ResourceManager.GetString("APP_ORDER_UPDATES", Culture);
        internal static string APP_UPDATES_ENDED => ResourceManager.GetString("APP_UPDATES_ENDED", Culture);
        internal static string APP_UPDATES_ENDING => ResourceManager.GetString("APP_UPDATES_ENDING", Culture);
        internal static string APP_VERSION => ResourceManager.GetString("APP_VERSION", Culture);
        internal static string DATABASE_BACKUP => ResourceManager.GetString("DATABASE_BACKUP", Culture);
        internal static string DATABASE_BACKUP_HEADER => ResourceManager.GetString("DATABASE_BACKUP_HEADER", Culture);
        internal static string DATABASE_BACKUP_DESCRIPTION => ResourceManager.GetString("DATABASE_BACKUP_DESCRIPTION", Culture);
        internal static string DATABASE_BACKUP_DESCRIPTION2 => ResourceManager.GetString("DATABASE_BACKUP_DESCRIPTION2", Culture);
        internal static string DATABASE_BACKUP_ACTION => ResourceManager.GetString("DATABASE_BACKUP_ACTION", Culture);
        internal static string DATABASE_BACKUP_SUCCESS => ResourceManager.GetString("DATABASE_BACKUP_SUCCESS", Culture);
        internal static string DATABASE_BACKUP_ERROR => ResourceManager.GetString("DATABASE_BACKUP_ERROR", Culture);
        internal static string CMD_SETTINGS_EDIT => ResourceManager.GetString("CMD_SETTINGS_EDIT", Culture);
        internal static string CMD_SETTINGS_EDIT_TOOLTIP => ResourceManager.GetString("CMD_SETTINGS_EDIT_TOOLTIP", Culture);
        internal static string CMD_SETTINGS_EXPORT_XML => ResourceManager.GetString("CMD_SETTINGS_EXPORT_XML", Culture);
        internal static string CMD_SETTINGS_EXPORT_XML_TOOLTIP => ResourceManager.GetString("CMD_SETTINGS_EXPORT_XML_TOOLTIP", Culture);
        internal static string CMD_SETTINGS_IMPORT_XML => ResourceManager.GetString("CMD_SETTINGS_IMPORT_XML", Culture);
        internal static string CMD_SETTINGS_IMPORT_XML_TOOLTIP => ResourceManager.GetString("CMD_SETTINGS_IMPORT_XML_TOOLTIP", Culture);
        internal static string SETTINGS_IMPORT_XML_ERROR => ResourceManager.GetString("SETTINGS_IMPORT_XML_ERROR", Culture);
        internal static string CMD_CUSTOMERS_ADD => ResourceManager.GetString("CMD_CUSTOMERS_ADD", Culture);
        internal static string CMD_CUSTOMERS_ADD_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_ADD_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_EDIT => ResourceManager.GetString("CMD_CUSTOMERS_EDIT", Culture);
        internal static string CMD_CUSTOMERS_EDIT_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_EDIT_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_CHANGE_STATE => ResourceManager.GetString("CMD_CUSTOMERS_CHANGE_STATE", Culture);
        internal static string CMD_CUSTOMERS_CHANGE_STATE_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_CHANGE_STATE_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_DEL => ResourceManager.GetString("CMD_CUSTOMERS_DEL", Culture);
        internal static string CMD_CUSTOMERS_DEL_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_DEL_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_PRINT => ResourceManager.GetString("CMD_CUSTOMERS_PRINT", Culture);
        internal static string CMD_CUSTOMERS_PRINT_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_PRINT_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_PRINT_ITEMS => ResourceManager.GetString("CMD_CUSTOMERS_PRINT_ITEMS", Culture);
        internal static string CMD_CUSTOMERS_PRINT_ITEM => ResourceManager.GetString("CMD_CUSTOMERS_PRINT_ITEM", Culture);
        internal static string CMD_CUSTOMERS_EXPORT => ResourceManager.GetString("CMD_CUSTOMERS_EXPORT", Culture);
        internal static string CMD_CUSTOMERS_EXPORT_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_EXPORT_TOOLTIP", Culture);
        internal static string CMD_CUSTOMERS_EXPORT_CSV => ResourceManager.GetString("CMD_CUSTOMERS_EXPORT_CSV", Culture);
        internal static string CMD_CUSTOMERS_EXPORT_XML => ResourceManager.GetString("CMD_CUSTOMERS_EXPORT_XML", Culture);
        internal static string CMD_CUSTOMERS_EXPORT_ITEM_XML => ResourceManager.GetString("CMD_CUSTOMERS_EXPORT_ITEM_XML", Culture);
        internal static string CMD_CUSTOMERS_IMPORT_XML => ResourceManager.GetString("CMD_CUSTOMERS_IMPORT_XML", Culture);
        internal static string CMD_CUSTOMERS_IMPORT_XML_TOOLTIP => ResourceManager.GetString("CMD_CUSTOMERS_IMPORT_XML_TOOLTIP", Culture);
        internal static string CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA => ResourceManager.GetString("CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA", Culture);
        internal static string CUSTOMERS_IMPORT_XML_CONFIRMATION => ResourceManager.GetString("CUSTOMERS_IMPORT_XML_CONFIRMATION", Culture);
        internal static string CUSTOMERS_IMPORT_XML_ERROR => ResourceManager.GetString("CUSTOMERS_IMPORT_XML_ERROR", Culture);
        internal static string CUSTOMER_OTHERS => ResourceManager.GetString("CUSTOMER_OTHERS", Culture);
        internal static string CMD_COMPANY_POS_ADD => ResourceManager.GetString("CMD_COMPANY_POS_ADD", Culture);
        internal static string CMD_COMPANY_POS_ADD_TOOLTIP => ResourceManager.GetString("CMD_COMPANY_POS_ADD_TOOLTIP", Culture);
        internal static string CMD_COMPANY_POS_EDIT => ResourceManager.GetString("CMD_COMPANY_POS_EDIT", Culture);
        internal static string CMD_COMPANY_POS_EDIT_TOOLTIP => ResourceManager.GetString("CMD_COMPANY_POS_EDIT_TOOLTIP", Culture);
        internal static string CMD_COMPANY_POS_DEL => ResourceManager.GetString("CMD_COMPANY_POS_DEL", Culture);
        internal static string CMD_COMPANY_POS_DEL_TOOLTIP => ResourceManager.GetString("CMD_COMPANY_POS_DEL_TOOLTIP", Culture);
        internal static string CMD_USERS_ADD => ResourceManager.GetString("CMD_USERS_ADD", Culture);
        internal static string CMD_USERS_ADD_TOOLTIP => ResourceManager.GetString("CMD_USERS_ADD_TOOLTIP", Culture);
        internal static string CMD_USERS_EDIT => ResourceManager.GetString("CMD_USERS_EDIT", Culture);
        internal static string CMD_USERS_EDIT_TOOLTIP => ResourceManager.GetString("CMD_USERS_EDIT_TOOLTIP", Culture);
        internal static string CMD_USERS_DEL => ResourceManager.GetString("CMD_USERS_DEL", Culture);
        internal static string CMD_USERS_DEL_TOOLTIP => ResourceManager.GetString("CMD_USERS_DEL_TOOLTIP", Culture);
    }
}
