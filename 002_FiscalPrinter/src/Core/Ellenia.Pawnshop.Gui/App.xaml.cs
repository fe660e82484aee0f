/*
 * Boots the WPF program, then switches between a login window and the main window. OnStartup sets
 * the binding culture and a global error handler, prepares configuration, logging and document
 * templates, starts the service container, and runs a splash sequence of license, database, update
 * and service steps before showing login. A successful login replaces the principal and opens
 * MainView. Logout, reached from the main view model or from the idle monitor, drops the barcode
 * subscription and returns to login. OnExit makes a database backup only if startup got as far as
 * the login stage.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using Ellenia.Core.Gui.Barcode;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model;
using Ellenia.Core.Services.Model;
using Ellenia.Pawnshop.Gui.Model;
using Ellenia.Pawnshop.Gui.Services;
using Ellenia.Pawnshop.Gui.View;
using log4net;
using log4net.Config;
using MessageBox = Ellenia.Core.Gui.Model.Base.MessageBox;

namespace Ellenia.Pawnshop.Gui
{
    /// <summary>
    /// Start programu: konfiguracja, kontener usług, ekran startowy, logowanie i okno główne.
    /// </summary>
    public partial class App : Application
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(App));
        private ICoreMaintenanceService _maintenanceService;
        private Window _mainView;
        private IBarcodeReader _barcodeReader;
        /// <summary>
        /// Set only after every splash step has finished; OnExit reads it to decide whether a
        /// backup is worth attempting.
        /// </summary>
        private bool _started;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // wiązania WPF przeliczają liczby i daty w kulturze programu, nie en-US
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            // Marking the exception handled keeps the program running after an error on the UI
            // thread; the user only sees the message box.
            DispatcherUnhandledException += (s, a) =>
            {
                _logger.Error("Nieobsłużony błąd programu", a.Exception);
                MessageBox.ShowError("Wystąpił błąd programu", a.Exception);
                a.Handled = true;
            };

            try
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // Runs before XmlConfigurator.Configure and the container build, so both see the
                // configuration as it stands after this call.
                new ConfigurationFileChanger(Path.Combine(folder, "Settings.config"), Path.Combine(folder, "Template.config"));
                XmlConfigurator.Configure();
                // A template is copied only when no file of that name exists yet, so copies
                // already in Folders.TemplatesPath are never overwritten. If the Szablony folder
                // is missing, Directory.GetFiles throws, and the catch below shuts the program
                // down.
                foreach (var template in Directory.GetFiles(Path.Combine(folder, "Szablony"), "*.docx"))
                {
                    var path = Path.Combine(Folders.TemplatesPath, Path.GetFileName(template));
                    if (!File.Exists(path))
                        File.Copy(template, path);
                }
                // The container has to be started before any ServiceLocator.GetService call,
                // including the one on the next line.
                ServiceLocator.Start(Bootstrapper.BuildContainer());
                _maintenanceService = ServiceLocator.GetService<ICoreMaintenanceService>();
                IdleMonitor.Instance.Idle += (s, a) => Logout();
                var version = Assembly.GetEntryAssembly().GetName().Version;

                // Later steps read License.Current, which is set by the first step, so these
                // AddStep calls must stay in this order.
                new SplashScreenViewModel(null, "Uruchamianie programu")
                    .AddStep(() => License.Current = new LicenseManager().CheckLicense(null), "Sprawdzanie licencji programu")
                    .AddStep(() => License.Current.DatabaseCreated = _maintenanceService.CheckDatabase(version, License.Current.IsDemo), "Sprawdzanie bazy danych")
                    .AddStep(() => Update.Current = _maintenanceService.StartupCheckUpdates(version, License.Current), "Sprawdzanie aktualizacji programu")
                    .AddStep(() =>
                    {
                        _maintenanceService.Start(version);
                        var point = _maintenanceService.GetCompany(License.Current.Id);
                        // Before anyone logs in, the principal carries only the company found for
                        // the license id, with an empty role list.
                        PrincipalHelper.SetPrincipal(new CompanyPrincipal(new CompanyIdentity(null, point), new string[0]));
                        _maintenanceService.StartingActions(point.Id);
                    }, "Uruchamianie usług programu")
                    .Start("Logowanie", null, splash =>
                    {
                        _started = true;
                        ShowLogin();
                        splash.Close();
                    }, ex => _maintenanceService.RepairDatabaseConnection());
            }
            catch (Exception ex)
            {
                // This only catches failures in the setup above. Errors inside splash steps are
                // handed to the callbacks passed to Start.
                _logger.Fatal("Błąd podczas uruchamiania programu", ex);
                MessageBox.ShowError("Błąd podczas uruchamiania programu", ex);
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A failed backup is logged and swallowed so that base.OnExit still runs.
            if (_started)
            {
                try
                {
                    _maintenanceService.BackupData(false, Folders.BackupsPath, Folders.DefaultBackupsPath);
                }
                catch (Exception ex)
                {
                    _logger.Error("Błąd automatycznej kopii bazy danych", ex);
                }
            }
            base.OnExit(e);
        }

        private void ShowLogin()
        {
            // The last delegate tells the login screen whether a barcode reader can be obtained
            // for the configured COM name.
            var model = new StartupViewModel(ServiceLocator.GetService<CoreSettings>, () => PrincipalHelper.Identity.Company.Id,
                () => BarcodeReader.Get(ServiceLocator.GetService<CoreSettings>().BarCodeCOMName) != null);
            var view = new StartupView { DataContext = model };
            model.UserLogged += (s, a) =>
            {
                // The login principal is replaced by one built from the user's security context,
                // so role checks use that context's permissions from here on.
                PrincipalHelper.SetPrincipal(new CompanyPrincipal(new CompanyIdentity(a.SecurityContext, a.Company), a.SecurityContext.Permissions));
                // The main window is shown before the login window closes. Under WPF's default
                // OnLastWindowClose shutdown mode, closing the only open window would end the
                // program.
                ShowMain();
                view.Close();
            };
            MainWindow = view;
            view.Show();
        }

        private void ShowMain()
        {
            var model = new MainViewModel(Logout);
            _mainView = new MainView { DataContext = model };
            MainWindow = _mainView;
            _mainView.Show();
            model.Modules.SetStandardMode();
            model.Modules.IsVisible = true;
            // Auto-logout counts from here, so idle time spent on the login screen is not counted.
            IdleMonitor.Instance.Start(ServiceLocator.GetService<CoreSettings>().AutoLoggoutTime);

            _barcodeReader = BarcodeReader.Get(ServiceLocator.GetService<CoreSettings>().BarCodeCOMName);
            // Logout removes this handler again, so each login adds exactly one subscription.
            if (_barcodeReader != null)
                _barcodeReader.DataReceived += OnBarcodeReceived;
        }

        /// <summary>
        /// Zeskanowany kod (PESEL) pokazuje moduł klientów przefiltrowany tym numerem.
        /// </summary>
        private void OnBarcodeReceived(object sender, DataReceivedArgs e)
        {
            // BeginInvoke queues the work on the UI dispatcher, so the view models are only
            // touched on the UI thread, whatever thread raises DataReceived.
            Dispatcher.BeginInvoke(new Action(() =>
                ((MainViewModel)_mainView.DataContext).Modules.ShowModule<CustomersViewModel>(x => x.FilterByPesel(e.Data))));
        }

        private void Logout()
        {
            IdleMonitor.Instance.Stop();
            if (_barcodeReader != null)
                _barcodeReader.DataReceived -= OnBarcodeReceived;
            BarcodeReader.Release();
            // Login is shown before the main window closes, for the same shutdown reason as in
            // ShowLogin.
            ShowLogin();
            _mainView.Close();
        }
    }
}
