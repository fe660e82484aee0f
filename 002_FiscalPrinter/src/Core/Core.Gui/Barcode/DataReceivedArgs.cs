/*
 * Carries one code read by the barcode reader, without its CR or LF terminator, to DataReceived
 * subscribers.
 */
using System;

namespace Ellenia.Core.Gui.Barcode
{
    public class DataReceivedArgs : EventArgs
    {
        public DataReceivedArgs(string data)
        {
            Data = data;
        }

        /// <summary>
        /// Pobiera odczytany kod.
        /// </summary>
        public string Data { get; private set; }
    }
}
