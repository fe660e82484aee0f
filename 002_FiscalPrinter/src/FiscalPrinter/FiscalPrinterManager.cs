/*
 * Chooses the printer implementation from a numeric protocol code and hands it the serial
 * settings, so callers hold only an IFiscalPrinter.
 */
using System;
using System.IO.Ports;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class FiscalPrinterManager
    {
        public static IFiscalPrinter GetPrinter(int protocol, string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, Handshake handshake, string technicalZero, int savePtuMethod)
        {
            // Codes 0, 1 and 2 select the three implementations, and only the code 0 one also
            // receives savePtuMethod; any other code throws NotImplementedException.
            switch (protocol)
            {
                case 0: return new ThermalPrinter(portName, baudRate, dataBits, stopBits, parity, handshake, technicalZero, savePtuMethod);
                case 1: return new PosnetPrinter(portName, baudRate, dataBits, stopBits, parity, handshake, technicalZero);
                case 2: return new ElzabPrinter(portName, baudRate, dataBits, stopBits, parity, handshake, technicalZero);
                default:
                    throw new NotImplementedException("Nieobługiwany protokół drukarki fiskalnej");
            }
        }
    }
}
