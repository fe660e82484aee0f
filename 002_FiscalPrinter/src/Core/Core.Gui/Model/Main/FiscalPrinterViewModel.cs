/*
 * Provides a dialog for configuring and testing a fiscal printer on a serial port for one company.
 * The constructor reads the port, protocol, technical-zero and PTU-method settings and builds the
 * commands. Every printer command can run only while a printer object is held, and two of them are
 * also blocked for protocol 2. Connect builds the printer through FiscalPrinterManager from the
 * stored serial parameters, and Disconnect disposes it. Both set Status, whose setter re-evaluates
 * all commands. Each printer action catches its own exceptions and shows them in a message box.
 * Closing disconnects and stores any changed port or protocol.
 */
using Ellenia.Core.Gui.FiscalPrinter;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Model.FiscalPrinter;
using Ellenia.Core.Gui.View.Main;
using Ellenia.Core.Services.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Ellenia.Core.Gui.Model.Main
{
    public class FiscalPrinterViewModel : DialogModel
    {
        #region Constructors

        public FiscalPrinterViewModel(int companyId)
            : base(new FiscalPrinterView())
        {
            _companyId = companyId;

            _settingsService = ServiceLocator.GetService<ISettingsService>();
            // These four settings are read once here, while the serial parameters are read again
            // in OnPortParameters and Connect.
            _comPortSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterCOM, _companyId);
            _protocolSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterProtocol, _companyId);
            _technicalZeroSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterTechnicalZeroSymbol, _companyId);
            _savePtuMethodSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterSavePtuMethod, _companyId);

            _status = "Brak połączenia";
            SaveVisible = false;
            CancelText = "Zamknij";

            PortNames = SerialPort.GetPortNames();
            // PortName comes from the saved setting even when that port is not among PortNames.
            PortName = _comPortSetting.ToString();

            Protocols = _protocolSetting.Items.Select(x => x.Value).ToArray();
            // Protocol holds the setting's integer value, not an entry of Protocols. Its setter
            // calls RaiseCanExecuteCommands while the commands below are still null, which is why
            // that helper checks each one.
            Protocol = _protocolSetting.IntValue;

            PortParameters = new DelegateCommand(OnPortParameters);
            Connection = new DelegateCommand(OnConnect);
            // The constructor opens no connection, so all printer commands start disabled until
            // Connection succeeds.
            SetTime = new DelegateCommand(OnSetTime, () => IsConnected);
            SetCashier = new DelegateCommand(OnSetCashier, () => IsConnected);
            // SetHeaders and MonthlyReport are also disabled when Protocol is 2.
            SetHeaders = new DelegateCommand(OnSetHeaders, () => IsConnected && Protocol != 2);
            SetVatRates = new DelegateCommand(OnSetVatRates, () => IsConnected);
            DailyReport = new DelegateCommand(OnDailyReport, () => IsConnected);
            MonthlyReport = new DelegateCommand(OnMonthlyReport, () => IsConnected && Protocol != 2);
            PeriodicalReport = new DelegateCommand(OnPeriodicalReport, () => IsConnected);
            CashStateReport = new DelegateCommand(OnCashStateReport, () => IsConnected);
            PrintReceipt = new DelegateCommand(OnPrintReceipt, () => IsConnected);
        }

        #endregion Constructors

        #region Properties

        public string[] PortNames { get; set; }
        public string PortName
        {
            get { return _portName; }
            set { SetProperty(ref _portName, value, () => PortName); }
        }

        public string[] Protocols { get; set; }
        public int Protocol
        {
            get { return _protocol; }
            set
            {
                SetProperty(ref _protocol, value, () => Protocol);
                // Changing the protocol re-evaluates the commands that are gated on Protocol != 2.
                RaiseCanExecuteCommands();
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value, () => Status);
                // Status is set after every connect or disconnect attempt, so this is where the
                // commands pick up the new IsConnected value.
                RaiseCanExecuteCommands();
            }
        }

        #endregion Properties

        #region PortParameters

        public DelegateCommand PortParameters { get; set; }

        private void OnPortParameters()
        {
            // The stored values are fetched fresh so that the dialog starts from what is currently
            // saved.
            Setting baudRateSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterBaudRate, _companyId);
            Setting dataBitsSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterDataBits, _companyId);
            Setting stopBitsSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterStopBits, _companyId);
            Setting paritySetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterParity, _companyId);
            Setting handshakeSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterHandshake, _companyId);

            PortParametersModel model = new PortParametersModel();
            if (model.Show(baudRateSetting.IntValue, dataBitsSetting.IntValue, stopBitsSetting.IntValue, paritySetting.IntValue, handshakeSetting.IntValue))
            {
                // A setting is written only when its value changed, so untouched parameters cause
                // no update call.
                Action<Setting, int> updateSetting = (setting, value) =>
                {
                    if (setting.IntValue != value)
                    {
                        setting.IntValue = value;
                        _settingsService.UpdateSetting(setting, _companyId, PrincipalHelper.Identity.Name);
                    }
                };

                updateSetting(baudRateSetting, model.BaudRateValue);
                updateSetting(dataBitsSetting, model.DataBitsValue);
                // Enum values are stored as their integer codes and cast back in Connect. Changes
                // take effect on the next Connect, and an open printer keeps the parameters it was
                // created with.
                updateSetting(stopBitsSetting, (int)model.StopBitsValue);
                updateSetting(paritySetting, (int)model.ParityValue);
                updateSetting(handshakeSetting, (int)model.HandshakeValue);
            }
        }

        #endregion PortParameters

        #region Connection

        public DelegateCommand Connection { get; set; }
        public bool IsConnected { get { return _printer != null; } }

        private void OnConnect()
        {
            if (IsConnected)
            {
                Disconnect();
            }
            else
            {
                Connect();
            }

            // IsConnected is derived from _printer, so its change is announced explicitly.
            OnPropertyChanged(() => IsConnected);
        }

        private void Connect()
        {
            try
            {
                Setting baudRateSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterBaudRate, _companyId);
                Setting dataBitsSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterDataBits, _companyId);
                Setting stopBitsSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterStopBits, _companyId);
                Setting paritySetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterParity, _companyId);
                Setting handshakeSetting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterHandshake, _companyId);
                
                // The serial parameters are read again on each connection, so edits from
                // OnPortParameters apply here. The technical-zero setting is passed as text and
                // the PTU method as its integer.
                _printer = FiscalPrinterManager.GetPrinter(
                        Protocol, PortName,
                        baudRateSetting.IntValue, dataBitsSetting.IntValue,
                        (StopBits)stopBitsSetting.IntValue, (Parity)paritySetting.IntValue,
                        (Handshake)handshakeSetting.IntValue,
                        _technicalZeroSetting.ToString(), _savePtuMethodSetting.IntValue);
                // The text returned by Initialize is appended to the connected message in Status.
                string message = _printer.Initialize();
                Status = String.Format("Połączono z: {0}", message);
            }
            catch (Exception e)
            {
                // If either GetPrinter or Initialize fails, the view model ends up disconnected
                // and the exception message becomes the status. _printer is cleared before Status
                // is set so that the commands see the disconnected state.
                _printer = null;
                Status = e.Message;
            }
        }

        private void Disconnect()
        {
            try
            {
                if (_printer != null)
                {
                    // Dispose is skipped when no printer is held, so Disconnect can also run while
                    // nothing is connected, which OnClosed relies on.
                    _printer.Dispose();
                }
                _printer = null;

                Status = "Brak połączenia";
            }
            catch (Exception e)
            {
                // Even when Dispose throws, the view model is left disconnected and shows the
                // error text as its status.
                _printer = null;
                Status = e.Message;
            }
        }

        #endregion Connection

        #region SetHeaders

        public DelegateCommand SetHeaders { get; set; }

        private void OnSetHeaders()
        {
            try
            {
                // Pobranie aktualnych nagłówków paragonu
                IList<Header> headers = _printer.GetHeaders();

                // Wyświetlenie nagłówków paragonów wraz z możliwością edytowania tekstu
                HeadersViewModel model = new HeadersViewModel();
                // headers is passed by ref so the dialog can return an edited list. The printer is
                // updated only when the dialog is confirmed.
                if (model.Show(ref headers))
                {
                    _printer.SetHeaders(headers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji ustawiania nagłówka paragonu!", ex);
            }
        }

        #endregion SetHeaders

        #region SetTime

        public DelegateCommand SetTime { get; set; }
        private void OnSetTime()
        {
            try
            {
                DateTime time = _printer.GetCurrentTime();
                CurrentTimeViewModel model = new CurrentTimeViewModel();
                // The printer's own clock fills the dialog, and the edited time is sent back only
                // on confirmation.
                if (model.Show(ref time))
                {
                    _printer.SetCurrentDateTime(time);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji synchronizacji czasu", ex);
            }
        }

        #endregion SetTime

        #region SetCashier

        public DelegateCommand SetCashier { get; set; }
        private void OnSetCashier()
        {
            try
            {
                string name = PrincipalHelper.Identity.Name;
                // Name and password are prefilled defaults that the dialog may replace through
                // ref.
                string password = "001";

                CashierViewModel model = new CashierViewModel();
                if (model.Show(ref name, ref password))
                {
                    // The login print flag is read at login time, so a change to it applies
                    // without reconnecting.
                    Setting setting = _settingsService.GetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterLoginPrint, _companyId);
                    _printer.LoginUser(name, password, setting.BoolValue);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji logowania kasjera", ex);
            }
        }

        #endregion SetCashier

        #region SetVatRates

        public DelegateCommand SetVatRates { get; set; }
        private void OnSetVatRates()
        {
            try
            {
                VatRates vatRates = new VatRates();
                try
                {
                    // A failure to read the rates is ignored and the empty VatRates is kept, so
                    // rates can still be entered when the printer does not return them.
                    vatRates = _printer.GetVatRates();
                }
                catch (Exception)
                {
                }

                // The PTU method setting is given to the dialog, which builds the rates that
                // SetVatRates sends. The technical-zero description is shown together with the
                // current rates.
                VatRatesViewModel model = new VatRatesViewModel(_savePtuMethodSetting.IntValue);
                if (model.Show(vatRates.ToList(7), _technicalZeroSetting.Description))
                {
                    _printer.SetVatRates(model.GetVatRates());
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji ustawiania stawek VAT", ex);
            }
        }

        #endregion SetVatRates

        #region DailyReport

        public DelegateCommand DailyReport { get; set; }
        private void OnDailyReport()
        {
            try
            {
                _printer.CashDailyReport();
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji drukowania raportu dziennego", ex);
            }
        }

        #endregion DailyReport

        #region MonthlyReport

        public DelegateCommand MonthlyReport { get; set; }
        private void OnMonthlyReport()
        {
            try
            {
                PeriodViewModel model = new PeriodViewModel();
                if (model.Show())
                {
                    // Monthly and periodical reports both call CashPeriodicalReport and differ
                    // only in ReportType. The date range comes from PeriodViewModel.
                    _printer.CashPeriodicalReport(model.FromDate, model.ToDate, Ellenia.Core.Gui.FiscalPrinter.ReportType.MonthlyFiscal);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji drukowania raportu miesięcznego", ex);
            }
        }
        #endregion MonthlyReport

        #region PeriodicalReport

        public DelegateCommand PeriodicalReport { get; set; }
        private void OnPeriodicalReport()
        {
            try
            {
                PeriodViewModel model = new PeriodViewModel();
                if (model.Show())
                {
                    _printer.CashPeriodicalReport(model.FromDate, model.ToDate, Ellenia.Core.Gui.FiscalPrinter.ReportType.PeriodicalFiscal);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji drukowania raportu okresowego", ex);
            }
        }

        #endregion PeriodicalReport

        #region CashStateReport

        public DelegateCommand CashStateReport { get; set; }
        private void OnCashStateReport()
        {
            try
            {
                _printer.CashStateReport();
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji drukowania raportu stanu kasy", ex);
            }
        }

        #endregion CashStateReport

        #region PrintReceipt

        public DelegateCommand PrintReceipt { get; set; }

        private void OnPrintReceipt()
        {
            try
            {
                // GetStatus is queried first. The confirmation question appears only when the
                // printer reports fiscal mode, so a printer outside fiscal mode prints without
                // asking.
                if (!_printer.GetStatus().FiscalMode || MessageBox.ShowQuestion("Drukarka jest w trybie fiskalnym? Czy na pewno chcesz wykonać operację drukowania paragonu?"))
                {
                    ReceiptViewModel model = new ReceiptViewModel();
                    // The dialog offers the printer's own rates. Unlike in OnSetVatRates, a
                    // failure to read them here ends the whole operation through the outer catch.
                    VatRates vatRates = _printer.GetVatRates();

                    if (model.Show(vatRates))
                    {
                        // The receipt holds a single item built from the dialog values, with a
                        // fixed unit.
                        Receipt receipt = new Receipt(
                            new ReceiptItem[]
                            {
                                new ReceiptItem()
                                {
                                    Name = model.Name,
                                    Quantity = model.Quantity,
                                    Unit = "szt.",
                                    Price = model.Price,
                                    VAT = model.Vat
                                }
                            }, 0, null, null);

                        _printer.Receipt(receipt);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas operacji drukowania paragonu", ex);
            }
        }

        #endregion PrintReceipt

        #region Override

        protected override void OnClosed()
        {
            // Disconnect runs on every close and releases any printer. UpdateSettings then stores
            // only a changed port or protocol and catches its own errors.
            Disconnect();
            UpdateSettings();
        }

        #endregion Override

        #region Helpers

        private void RaiseCanExecuteCommands()
        {
            // Each command is null-checked because the Protocol setter calls this method from the
            // constructor before the commands exist.
            if (Connection != null)
            {
                Connection.RaiseCanExecuteCommand();
            }

            if (SetTime != null)
            {
                SetTime.RaiseCanExecuteCommand();
            }

            if (SetCashier != null)
            {
                SetCashier.RaiseCanExecuteCommand();
            }

            if (SetHeaders != null)
            {
                SetHeaders.RaiseCanExecuteCommand();
            }

            if (SetVatRates != null)
            {
                SetVatRates.RaiseCanExecuteCommand();
            }

            if (DailyReport != null)
            {
                DailyReport.RaiseCanExecuteCommand();
            }

            if (MonthlyReport != null)
            {
                MonthlyReport.RaiseCanExecuteCommand();
            }

            if (PeriodicalReport != null)
            {
                PeriodicalReport.RaiseCanExecuteCommand();
            }

            if (CashStateReport != null)
            {
                CashStateReport.RaiseCanExecuteCommand();
            }

            if (PrintReceipt != null)
            {
                PrintReceipt.RaiseCanExecuteCommand();
            }
        }

        private void UpdateSettings()
        {
            try
            {
                // The port is saved only if it changed and is present among the setting's items.
                // For example, with items {1: COM1, 2: COM2} and COM2 chosen, key 2 is stored.
                if (_comPortSetting.ToString() != PortName && _comPortSetting.Items.Any(x => x.Value == PortName))
                {
                    KeyValuePair<int, string> portItem = _comPortSetting.Items.FirstOrDefault(x => x.Value == PortName);

                    _comPortSetting.IntValue = portItem.Key;
                    _settingsService.UpdateSetting(_comPortSetting, _companyId, PrincipalHelper.Identity.Name);
                }

                // The protocol is saved whenever it differs from the stored integer, with no check
                // against the list of items.
                if (_protocolSetting.IntValue != Protocol)
                {
                    _protocolSetting.IntValue = Protocol;
                    _settingsService.UpdateSetting(_protocolSetting, _companyId, PrincipalHelper.Identity.Name);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas zapisu ustawień drukarki fiskalnej", ex);
            }
        }

        #endregion Helpers

        #region Fields

        private ISettingsService _settingsService;
        /// <summary>
        /// Null while disconnected. IsConnected and the printer commands' CanExecute checks depend
        /// on it.
        /// </summary>
        private IFiscalPrinter _printer;
        private Setting _comPortSetting;
        private Setting _protocolSetting;
        /// <summary>
        /// Read at construction and reused for every connection and for the VAT dialog.
        /// </summary>
        private Setting _technicalZeroSetting;
        private Setting _savePtuMethodSetting;

        private int _companyId;

        private string _portName;
        private int _protocol;
        private string _status;

        #endregion Fields
    }
}
