/*
 * Shows a dialog that connects to a barcode reader on a serial port and lists what it scans. The
 * constructor loads the saved port setting for the given company and at once tries to connect to
 * that port. The Connection command then switches between connected and disconnected. While
 * connected, each DataReceived event appends one line to Content. On close the handler is
 * detached, and if the user picked another known port, that choice is written back to the
 * settings.
 */
using Ellenia.Core.Gui.Barcode;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using Ellenia.Core.Services.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Ellenia.Core.Gui.Model.Main
{
    public class BarcodeReaderViewModel : DialogModel
    {
        #region Constructors

        public BarcodeReaderViewModel(int companyId, int barcodeComId)
            : base(new BarcodeReaderView())
        {
            _companyId = companyId;

            _settingsService = ServiceLocator.GetService<ISettingsService>();
            // barcodeComId selects which setting is read, and its ToString result becomes the
            // initial PortName.
            _comPortSetting = _settingsService.GetSetting(barcodeComId, _companyId);

            _status = "Brak połączenia";
            
            SaveVisible = false;
            CancelText = "Zamknij";

            PortNames = SerialPort.GetPortNames();
            PortName = _comPortSetting.ToString();

            Connection = new DelegateCommand(OnConnect);

            // Because of this call the dialog opens already attached to the saved port, or shows
            // the failure status if BarcodeReader.Get returns null.
            OnConnect();
        }

        #endregion Constructors

        #region Properties

        public string[] PortNames { get; set; }
        public string PortName
        {
            get { return _portName; }
            set { SetProperty(ref _portName, value, () => PortName); }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value, () => Status);
                // Every status change also re-evaluates whether the Connection command can run.
                RaiseCanExecuteCommands();
            }
        }

        #endregion Properties

        #region Connection

        public DelegateCommand Connection { get; set; }

        private void OnConnect()
        {
            if (IsConnected)
            {
                if (_barcodeReader != null)
                {
                    // The handler is detached before Release so that no further scans reach this
                    // dialog once the reader is dropped.
                    _barcodeReader.DataReceived -= _barcodeReader_DataReceived;
                }

                BarcodeReader.Release();
                _barcodeReader = null;

                Status = "Brak połączenia";
            }
            else
            {
                _barcodeReader = BarcodeReader.Get(PortName);

                // Argument {1} is the outcome text and {0} is the port, so a success on COM3 reads
                // as the success message followed by COM3.
                Status = String.Format("{1} {0}", PortName, _barcodeReader != null ? "Połączono z portem szeregowym" : "Błąd połączenia z portem szeregowym");
                if (_barcodeReader != null)
                {
                    _barcodeReader.DataReceived += new EventHandler<DataReceivedArgs>(_barcodeReader_DataReceived);
                }
            }

            // IsConnected is computed from _barcodeReader, so its change has to be announced by
            // hand.
            OnPropertyChanged(() => IsConnected);
        }

        private void _barcodeReader_DataReceived(object sender, DataReceivedArgs e)
        {
            // Content starts as null, and a null string gives an empty builder, so the first scan
            // yields just that code and a line break. Each later scan is added as a new line below
            // the earlier ones.
            StringBuilder sb = new StringBuilder(Content);
            sb.AppendLine(e.Data);

            Content = sb.ToString();
        }

        /// <summary>
        /// True exactly while a reader returned by BarcodeReader.Get is held.
        /// </summary>
        public bool IsConnected { get { return _barcodeReader != null; } }

        #endregion Connection

        #region Content

        public string Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value, () => Content); }
        }

        #endregion Content

        #region Override

        protected override void OnClosed()
        {
            if (_barcodeReader != null)
            {
                _barcodeReader.DataReceived -= _barcodeReader_DataReceived;
            }
            UpdateSettings();
        }

        #endregion Override

        #region Helpers

        private void RaiseCanExecuteCommands()
        {
            Connection.RaiseCanExecuteCommand();
        }

        private void UpdateSettings()
        {
            try
            {
                // Saves only when the chosen port differs from the stored one and also appears
                // among the setting's items, so a system port missing from Items is not stored.
                // Example: with Items {1: COM1, 2: COM3}, stored COM1 and chosen COM3, IntValue
                // becomes 2.
                if (_comPortSetting.ToString() != PortName && _comPortSetting.Items.Any(x => x.Value == PortName))
                {
                    KeyValuePair<int, string> portItem = _comPortSetting.Items.FirstOrDefault(x => x.Value == PortName);

                    _comPortSetting.IntValue = portItem.Key;
                    _settingsService.UpdateSetting(_comPortSetting, _companyId, PrincipalHelper.Identity.Name);
                }
            }
            catch (Exception ex)
            {
                // Errors while saving are shown to the user and not rethrown, so OnClosed finishes
                // normally.
                MessageBox.ShowError("Błąd podczas zapisu ustawień chytnika kodów kreskowych", ex);
            }
        }

        #endregion Helpers

        #region Fields

        private ISettingsService _settingsService;
        private Ellenia.Core.Gui.Barcode.IBarcodeReader _barcodeReader;
        private Setting _comPortSetting;

        private int _companyId;

        private string _portName;
        private string _status;
        private string _content;

        #endregion Fields
    }
}
