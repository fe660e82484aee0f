/*
 * Edits the serial port settings of the fiscal printer. Show loads the caller's integer values
 * into typed properties and returns whether the dialog was confirmed; the caller then reads the
 * chosen values from those properties.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using System;
using System.IO.Ports;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno parametrów portu szeregowego drukarki fiskalnej
    /// </summary>
    public class PortParametersModel : DialogModel
    {
        public PortParametersModel()
            : base(new PortParametersView())
        {
        }

        public bool Show(int baudRate, int dataBits, int stopBits, int parity, int handshake)
        {
            BaudRateValue = baudRate;
            DataBitsValue = dataBits;
            // The integers are cast straight to the System.IO.Ports enums without a range check.
            StopBitsValue = (StopBits)stopBits;
            ParityValue = (Parity)parity;
            HandshakeValue = (Handshake)handshake;
            return Show();
        }

        public int[] BaudRates
        {
            // Each getter builds a new array, and the enum lists below contain every member of
            // their enum type.
            get { return new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }; }
        }

        public int[] DataBits
        {
            get { return new[] { 5, 6, 7, 8 }; }
        }

        public Array StopBitsValues
        {
            get { return Enum.GetValues(typeof(StopBits)); }
        }

        public Array ParityValues
        {
            get { return Enum.GetValues(typeof(Parity)); }
        }

        public Array HandshakeValues
        {
            get { return Enum.GetValues(typeof(Handshake)); }
        }

        /// <summary>
        /// These value properties raise no change notification; Show sets them before the dialog
        /// opens.
        /// </summary>
        public int BaudRateValue { get; set; }

        public int DataBitsValue { get; set; }

        public StopBits StopBitsValue { get; set; }

        public Parity ParityValue { get; set; }

        public Handshake HandshakeValue { get; set; }
    }
}
