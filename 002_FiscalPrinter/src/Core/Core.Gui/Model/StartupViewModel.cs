/*
 * Drives the login screen: it validates the symbol and password, authenticates through
 * ICoreMaintenanceService, and resolves which company the session belongs to. It then logs the
 * cashier into the fiscal printer, starts the barcode reader and raises UserLogged. Settings, the
 * company id and the barcode reader start-up arrive as delegates, so each read goes through the
 * caller. CheckLicence turns License.Current and Update.Current into banner text, flashing and
 * LoginEnabled. Setting IsVisible to true loads Points and Managers, and the User setter reads
 * Managers to decide ShowPoints.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.FiscalPrinter;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using MessageBox = Ellenia.Core.Gui.Model.Base.MessageBox;

#endregion

namespace Ellenia.Core.Gui.Model
{	
	public class StartupViewModel : ViewModel
	{
		#region Members
		private readonly Func<CoreSettings> GetSettings;
		private readonly Func<int> GetCompanyId;
		private readonly Func<bool> InitializeBarcodeReader;
		private readonly SynchronizationContext _syncContext;
		private bool _isVisible;
		private string _version;
		private string _user = null;
		private string _userToolTip = null;
		private bool _userError = false;
		private string _password = null;
		private string _passwordToolTip = null;
		private bool _passwordError = false;
		private bool _loginEnabled;
		private bool _updateVisible;
		private string _updateInfo;
		private bool _licenceVisible;
		private string _licenceInfo;
		private string _licenceInfo2;
		private string _licenceCmd;
        private bool _changelogVisible;
		private bool _licenseFlashing;
        private bool _showPoints;
        private IList<Company> _points;
        #endregion

        #region Services
        private ICoreMaintenanceService _maintenanceService;
        #endregion


        #region Constructor
        public StartupViewModel(Func<CoreSettings> getSettings, Func<int> getCompanyId, Func<bool> initializeBarcodeReader)
        {
            this.GetSettings = getSettings;
            this.GetCompanyId = getCompanyId;
            this.InitializeBarcodeReader = initializeBarcodeReader;
            _maintenanceService = ServiceLocator.GetService<ICoreMaintenanceService>();

            LoginCommand = new DelegateCommand(OnLogin);
            UpdateCommand = new DelegateCommand(OnUpdate);
			LicenceCommand = new DelegateCommand(OnLicence);
			HelpChangelogCommand = new DelegateCommand(OnHelpChangelog);
			
			// This is set before User is restored below, so SetPointsData has loaded Managers by
			// the time the User setter checks it. It runs before CheckLicence, so it sees whatever
			// License.Current already holds.
			IsVisible = true;
            Assembly mainAssembly = Assembly.GetEntryAssembly();
            // Three parts, major.minor.build, the same form that is compared with
            // LastViewedChangelog and recorded by OnHelpChangelog.
            Version = mainAssembly.GetName().Version.ToString(3);
			Welcome = "Zaloguj się do programu";

			CoreSettings settings = GetSettings();
			if (settings.RememberLastLoggedUser)
			{
			    User = settings.LastLoggedUser;
			}
			LoginEnabled = true;
			// The changelog banner stays until the stored last viewed version equals the running
			// version.
			ChangelogVisible = settings.LastViewedChangelog != this.Version;
			CheckLicence(License.Current);

            _syncContext = SynchronizationContext.Current;
        }
        #endregion

        #region Events
        public event EventHandler<UserLoggedArgs> UserLogged;
		#endregion

		#region Properties
		public bool IsVisible 
		{ 
			get { return _isVisible; } 
			set 
			{ 
				SetProperty<bool>(ref _isVisible, value, () => IsVisible);
                // Loading happens on every assignment of true, not only when the value changes.
                if (value)
                {
                    SetPointsData();
                }
            } 
		}
		public string Version { get { return _version; } set { SetProperty<string>(ref _version, value, () => Version); } }
		public string User 
		{ 
			get { return _user; } 
			set 
			{ 
				SetProperty<string>
				(
					ref _user, 
					value, 
					() => User);

			    // ShowPoints is true only when Managers has been loaded and holds exactly this
			    // symbol; while Managers is null it is false.
			    ShowPoints = Managers?.Contains(value) ?? false;
			} 
		}
		public string UserToolTip { get { return _userToolTip; } set { SetProperty<string>(ref _userToolTip, value, () => UserToolTip); } }
		public bool UserError { get { return _userError; } set { SetProperty<bool>(ref _userError, value, () => UserError); } }
		public string Password { get { return _password; } set { SetProperty<string>(ref _password, value, () => Password); } }
		public string PasswordToolTip { get { return _passwordToolTip; } set { SetProperty<string>(ref _passwordToolTip, value, () => PasswordToolTip); } }
		public bool PasswordError { get { return _passwordError; } set { SetProperty<bool>(ref _passwordError, value, () => PasswordError); } }
		public bool LoginEnabled { get { return _loginEnabled; } set { SetProperty<bool>(ref _loginEnabled, value, () => LoginEnabled); } }
		public bool UpdateVisible { get { return _updateVisible; } set { SetProperty<bool>(ref _updateVisible, value, () => UpdateVisible); } }
		public string UpdateInfo { get { return _updateInfo; } set { SetProperty<string>(ref _updateInfo, value, () => UpdateInfo); } }
		public bool LicenceVisible { get { return _licenceVisible; } set { SetProperty<bool>(ref _licenceVisible, value, () => LicenceVisible); } }
		public string LicenceInfo { get { return _licenceInfo; } set { SetProperty<string>(ref _licenceInfo, value, () => LicenceInfo); } }
		public string LicenceInfo2 { get { return _licenceInfo2; } set { SetProperty<string>(ref _licenceInfo2, value, () => LicenceInfo2); } }
		public string LicenceCmd { get { return _licenceCmd; } set { SetProperty<string>(ref _licenceCmd, value, () => LicenceCmd); } }
        public bool ChangelogVisible { get { return _changelogVisible; } set { SetProperty<bool>(ref _changelogVisible, value, () => ChangelogVisible); } }
        public bool LicenseFlashing { get { return _licenseFlashing; } set { SetProperty<bool>(ref _licenseFlashing, value, () => LicenseFlashing); } }

        public string _welcome;
		public string Welcome { get { return _welcome; } set { SetProperty<string>(ref _welcome, value, () => Welcome); } }

        #region Points

        public bool ShowPoints
        {
            get
            {
                return _showPoints;
            }
            set
            {
                SetProperty<bool>(ref _showPoints, value, () => ShowPoints);

            }
        }

        public IList<Company> Points
        {
            get
            {
                return _points;
            }
            set
            {
                SetProperty<IList<Company>>(ref _points, value, () => Points);

            }
        }

        private IList<string> Managers { get; set;}

        #endregion
        #endregion

        #region LoginCommand
        public DelegateCommand LoginCommand { get; set; }

		private void OnLogin()
		{
			// Earlier error state is cleared first. The checks below stop at the first failure, so
			// at most one field is marked at a time.
			UserError = false;
			UserToolTip = null;
			PasswordError = false;
			PasswordToolTip = null;

			//Sprawdzenie symbolu
			if (string.IsNullOrWhiteSpace(User))
			{
				UserError = true;
				UserToolTip = Properties.Resources.APP_LOGIN_EMPTY_SYMBOL;
				return;
			}

			//Sprawdzenie hasła
			if (string.IsNullOrWhiteSpace(Password))
			{
				PasswordError = true;
				PasswordToolTip = Properties.Resources.APP_LOGIN_EMPTY_PWD;
				return;
			}

            var company = PrincipalHelper.Identity.Company;
            // Authentication runs against the company of the current identity, and that company is
            // also the default for the session.
            var securityContext = this._maintenanceService.Authenticate(User, Password, company.Id);
			if (!securityContext.IsAuthenticated)
			{
				PasswordError = true;
				PasswordToolTip = Properties.Resources.APP_LOGIN_INVALID_SYMBOL_OR_PWD;
				return;
			}

            // When the permissions contain "9000" and the command parameter is a Company, the
            // chosen point becomes the session company and TotalCount records how many points were
            // loaded.
            if (securityContext.Permissions.Contains("9000") && LoginCommand.Parameter is Company)
            {
                //Dla właściciela, i tylko wtedy można przekazać puntkt
                company = LoginCommand.Parameter as Company;
                company.TotalCount = Points.Count;
            }
            else
            {
                // CompanyId is nullable; a null or non-positive value falls back to the licence
                // id. Example: with identity company 3, a CompanyId of 5 loads company 5, while a
                // CompanyId of null with licence id 3 keeps company 3.
                int newOwnerId = (securityContext.CompanyId > 0) ? securityContext.CompanyId.Value : License.Current.Id;
                if (newOwnerId != company.Id)
                {
                    //Jeżeli użytkowik jest innego właściciela - trzeba pobrać właściwego właściciela
                    company = _maintenanceService.GetCompany(newOwnerId);
                }
            }

            // The session company's id is passed as the POS id. A failure does not block login by
            // itself: the user is asked, and only a refusal aborts with a tooltip.
            if (!FiscalPrinterCashierLogin(securityContext.Symbol, company.Id.ToString()))
            {
                bool logAnyway = MessageBox.ShowQuestion(Properties.Resources.APP_FISCAL_PRINTER_CONNECT_ERROR, false);
                if (!logAnyway)
                {
                    PasswordError = true;
                    PasswordToolTip = Properties.Resources.APP_FISCAL_PRINTER_CONNECT_ERROR_TOOLTIP;
                    return;
                }
            }

            // This is called even when the user chose to continue after a printer failure, and a
            // refusal here aborts the same way.
            if (!InitializeBarcodeReader())
            {
                bool logAnyway = MessageBox.ShowQuestion(Properties.Resources.APP_BARCODE_READER_CONNECT_ERROR, false);
                if (!logAnyway)
                {
                    PasswordError = true;
                    PasswordToolTip = Properties.Resources.APP_BARCODE_READER_CONNECT_ERROR_TOOLTIP;
                    return;
                }
            }


            #region Zapamiętanie ostatniego poprawnia zalogowanego użytkownika

            // Settings are read anew through the delegate. When remembering is off, the symbol is
            // wiped after a successful login.
            if (!GetSettings().RememberLastLoggedUser)
			{
				User = string.Empty;
			}
			#endregion

			// The password is always wiped before the event is raised.
			Password = string.Empty;
			UserError = false;
			UserToolTip = null;
			PasswordError = false;
			PasswordToolTip = null;
			
			if (UserLogged != null)
			{
				// Handlers receive the company chosen above, which may differ from the identity's
				// company.
				UserLogged(this, new UserLoggedArgs(company, securityContext));
			}
		}
        #endregion
        #region UpdateCommand
        public ICommand UpdateCommand { get; set; }

		private void OnUpdate()
		{
			// Nothing happens when no update is known.
			if (Update.Current != null)
			{
				string fileName = string.Format("{0}\\{1}", Path.GetTempPath(), Update.Current.FileName);
				// FileMode.Create overwrites any file of the same name left in the temp folder.
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
				using (BinaryWriter writer = new BinaryWriter(fs))
				{
					Byte[] bits = _maintenanceService.GetUpdate(Update.Current);
					writer.Write(bits);
				}

				// The downloaded file is started with the /SILENT argument, and the application
				// then shuts down.
				Process.Start(new ProcessStartInfo { FileName = fileName, Arguments = "/SILENT" });
				Application.Current.Shutdown();
			}
		}
		#endregion
		#region LicenceCommand
		public ICommand LicenceCommand { get; set; }

		private void OnLicence()
		{
			// CheckLicence is handed to the licence view model as a callback that takes a License.
			var vm = new LicenseViewModel(null, CheckLicence);
			vm.Show();
		}
        #endregion
   		#region HelpChangelogCommand
		public ICommand HelpChangelogCommand { get; set; }

		private void OnHelpChangelog()
		{
			try
			{
			    // The path is resolved from the application's base directory, not the working
			    // directory.
			    var file = AppDomain.CurrentDomain.BaseDirectory + "Help\\historia zmian.pdf";
				Process.Start(file);

				// A licence id of 0 falls back to the company id from the delegate.
				int ownerId = (License.Current.Id == 0) ? GetCompanyId() : License.Current.Id;
				_maintenanceService.ChangeLogRead(ownerId, Version);

				// This is reached only when opening the file and recording the read both succeed.
				// On any exception the banner stays and an error is shown.
				ChangelogVisible = false;
			}
			catch (Exception ex)
			{
                MessageBox.ShowError("Wystąpił błąd podczas otwierania dokumentacji programu",ex);
			}
		}
		#endregion

		/// <summary>
		/// LoginEnabled and LicenceVisible are reset first, so only the branches below can disable
		/// login or show the banner. The license passed in also becomes License.Current.
		/// </summary>
		public void CheckLicence(License license)
		{
			LoginEnabled = true;
			LicenceVisible = false;
			License.Current = license;
			int daysLeft = license.LeftDays(DateTime.Today);
			// Demo licences always show the banner. Example: with 3 days left, the ending text is
			// formatted with 3 and flashes, and login stays enabled. With 0 or fewer days, the
			// licence address (or a default text when the address is null) is shown and login is
			// disabled.
			if (license.IsDemo)
			{
				LicenceVisible = true;
				if (daysLeft <= 0)
				{
					string info = license.Address ?? Properties.Resources.APP_DEMO_ENDED;
					LicenceInfo2 = info;
					LicenceInfo = info;
					LicenseFlashing = true;
					LoginEnabled = false;
				}
				else if (daysLeft <= 7)
				{
					LicenseFlashing = true; 
					LicenceInfo = LicenceInfo2 = string.Format(Properties.Resources.APP_DEMO_ENDING, daysLeft);
				}
				else
				{
					LicenceInfo = LicenceInfo2 = Properties.Resources.APP_DEMO;
				}
				LicenceCmd = Properties.Resources.APP_ORDER_PROGRAM;
			}
			else
			{
				LicenceInfo = license.Name;
				// A full licence shows the banner only within 7 days of its end, and login stays
				// enabled even after that.
				if (daysLeft <= 7)
				{
					LicenseFlashing = true;
					LicenceVisible = true;
					LicenceCmd = Properties.Resources.APP_ORDER_UPDATES;
					if (daysLeft <= 0)
					{
						LicenceInfo2 = Properties.Resources.APP_UPDATES_ENDED;
					}
					else
					{
						LicenceInfo2 = string.Format(Properties.Resources.APP_UPDATES_ENDING, daysLeft);
					}
				}
			}
			// The update offer appears only while the licence has days left.
			if (Update.Current != null && daysLeft > 0)
			{
				UpdateVisible = true;
				UpdateInfo = string.Format(Properties.Resources.APP_VERSION, Update.Current.Version.ToString(3));
			}
		}

		private bool FiscalPrinterCashierLogin(string userLogin, string posId)
		{
            var settings = GetSettings();

            // When the fiscal printer is turned off in settings, this step counts as successful.
            if (!settings.FiscalPrinter)
				return true;

			try
			{
				// The printer is built from the serial port settings and disposed when the using
				// block ends.
				using (var printer = FiscalPrinterManager.GetPrinter((int) settings.FiscalPrinterProtocol
                    , settings.FiscalPrinterCOMName
                    , settings.FiscalPrinterBaudRate
                    , settings.FiscalPrinterDataBits
                    , settings.FiscalPrinterStopBits
                    , settings.FiscalPrinterParity
                    , settings.FiscalPrinterHandshake
                    , settings.FiscalPrinterTechnicalZeroSymbol
                    , settings.FiscalPrinterSavePtuMethod
					))
				{
					printer.Initialize();
					printer.LoginUser(userLogin, posId, settings.FiscalPrinterLoginPrint);
				}

				return true;
			}
			catch (Exception)
			{
				// Any exception from creating, initializing or logging in becomes false, leaving
				// the decision to OnLogin.
				return false;
			}
		}

        private void SetPointsData()
        {
            // Without a positive licence id nothing is loaded, so Points and Managers keep their
            // previous values, which are null at first.
            if (License.Current.Id > 0)
            {
                ICoreConfigurationService service = ServiceLocator.GetService<ICoreConfigurationService>();
                Points = service.GetCompanies();
                Managers = service.GetManagerSymbols();
            }
        }
    }
    #region UserLoggedArgs class
    /// <summary>
    /// Describes logged user.
    /// </summary>
    public class UserLoggedArgs : EventArgs
	{ 
		/// <summary>
		/// The constructor is internal, so only this assembly creates these arguments; both
		/// properties are read-only outside the class.
		/// </summary>
		internal UserLoggedArgs(Company company, SecurityContext securityContext) 
		{
			Company = company;
			SecurityContext = securityContext;
		}

        public Company Company { get; private set; }
        public SecurityContext SecurityContext { get; private set; }
    }
    #endregion
}
