/*
 * Shows the time read from the printer next to an editable new time that starts at the computer's
 * clock. When the dialog is confirmed, the chosen time is returned through the ref argument.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using System;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno synchronizacji czasu drukarki fiskalnej
    /// </summary>
    public class CurrentTimeViewModel : DialogModel
    {
        private DateTime _time;

        public CurrentTimeViewModel()
            : base(new CurrentTimeView())
        {
        }

        public bool Show(ref DateTime time)
        {
            PrinterTime = time;
            // PrinterTime is a plain property set before the dialog opens, while Time is the value
            // the user edits; cancelling leaves the caller's time unchanged.
            Time = DateTime.Now;
            if (!Show())
            {
                return false;
            }

            time = Time;
            return true;
        }

        /// <summary>
        /// Czas odczytany z drukarki
        /// </summary>
        public DateTime PrinterTime { get; set; }

        /// <summary>
        /// Nowy czas drukarki
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value, () => Time); }
        }
    }
}
