using System;

namespace Ellenia.Core.Gui.Barcode
{
    /// <summary>
    /// Czytnik kodów kreskowych.
    /// </summary>
    public interface IBarcodeReader
    {
        /// <summary>
        /// Zgłaszane raz dla każdego odczytanego kodu (w wątku portu szeregowego).
        /// </summary>
        event EventHandler<DataReceivedArgs> DataReceived;
    }
}
