/*
 * Keeps one shared serial-port barcode reader for the whole process, guarded by a static lock. Get
 * returns the open reader when the port name matches; otherwise it closes that reader, then opens
 * the new port. If opening fails, it logs the error and returns null. Incoming text collects in a
 * buffer and is cut at CR or LF, and each finished non-empty code is raised through DataReceived.
 * Release detaches the port handler and closes the port.
 */
using System;
using System.IO.Ports;
using System.Text;
using log4net;

namespace Ellenia.Core.Gui.Barcode
{
    /// <summary>
    /// Wspólny czytnik kodów kreskowych na porcie szeregowym; każdy kod kończy znak CR lub LF.
    /// </summary>
    public class BarcodeReader : IBarcodeReader
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(BarcodeReader));
        /// <summary>
        /// Guards _current, so Get and Release never open or close the shared reader at the same
        /// time.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// The only open reader, handed to every caller of Get for the same port; null when none is
        /// open.
        /// </summary>
        private static BarcodeReader _current;

        private readonly SerialPort _port;
        /// <summary>
        /// Holds received text that has no terminator yet, so a code split across two port events
        /// is joined before it is raised.
        /// </summary>
        private readonly StringBuilder _buffer = new StringBuilder();

        #endregion

        private BarcodeReader(SerialPort port)
        {
            _port = port;
            _port.DataReceived += OnPortDataReceived;
        }

        public event EventHandler<DataReceivedArgs> DataReceived;

        #region Static

        /// <summary>
        /// Otwiera port (albo zwraca czytnik już otwarty na tym porcie); zwraca null, gdy portu nie można otworzyć.
        /// </summary>
        public static IBarcodeReader Get(string portName)
        {
            lock (_sync)
            {
                // A matching port name reuses the existing instance, so earlier subscribers to its
                // DataReceived keep getting codes.
                if (_current != null && _current._port.PortName == portName)
                    return _current;

                // The old reader is closed and cleared first, so when the new port fails to open,
                // _current stays null and null is returned.
                Release();
                try
                {
                    var port = new SerialPort(portName);
                    port.Open();
                    _current = new BarcodeReader(port);
                }
                catch (Exception ex)
                {
                    _logger.Error("Błąd połączenia z czytnikiem kodów kreskowych: " + portName, ex);
                }
                return _current;
            }
        }

        /// <summary>
        /// Zamyka port wspólnego czytnika.
        /// </summary>
        public static void Release()
        {
            lock (_sync)
            {
                if (_current != null)
                {
                    // Detached before Close so the closed port no longer calls into this instance.
                    _current._port.DataReceived -= _current.OnPortDataReceived;
                    _current._port.Close();
                    _current = null;
                }
            }
        }

        #endregion

        private void OnPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a worker thread, so this handler and the
            // DataReceived subscribers run off the UI thread.
            _buffer.Append(_port.ReadExisting());

            string text = _buffer.ToString();
            // Only text up to the last terminator is complete. For example, buffer "123\r\n45"
            // gives end = 4; "123" is raised and "45" waits for the next read.
            int end = text.LastIndexOfAny(new[] { '\r', '\n' });
            if (end < 0)
                return;

            // Drops the finished part including its last terminator; the unfinished tail stays at
            // the start of the buffer.
            _buffer.Remove(0, end + 1);
            // RemoveEmptyEntries drops the empty piece between CR and LF, so "\r\n" endings do not
            // raise empty codes.
            foreach (string code in text.Substring(0, end).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                DataReceived?.Invoke(this, new DataReceivedArgs(code));
        }
    }
}
