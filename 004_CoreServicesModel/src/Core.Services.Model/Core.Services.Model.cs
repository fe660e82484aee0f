/*
 * Holds the current license data in a static slot and works out how many update days remain and
 * whether a demo installation has run out; LicenceException carries a message plus an extra
 * details text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Security.Principal;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Security;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Services.Model
{
    [Serializable]
    public class License
    {
        [NonSerialized]
        private static License _current;

        public static License Current
        {
            get { return _current; }
            set { _current = value; }
        }

        public string ProgramName { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Nip { get; set; }

        public string LicenseNo { get; set; }

        public DateTime? UpdatesTo { get; set; }

        public DateTime DatabaseCreated { get; set; }

        public int Id { get; set; }

        public bool IsDemo => string.IsNullOrEmpty(Name);

        public int LeftDays(DateTime today)
        {
			// Returns -1 when no update date is set and clamps past dates to 0; TimeSpan.Days
			// drops the fraction, so 1.5 days left gives 1.
			if (UpdatesTo.HasValue)
				return Math.Max(0, (UpdatesTo.Value - today).Days);

			return -1;
        }

        public bool DemoExpired(DateTime date)
        {
            // Only demo licenses, those without a Name, can expire. With UpdatesTo on the 10th and
            // date on the 5th, LeftDays of the 4th is 6, so the 150-day check on DatabaseCreated
            // decides; at 0 or -1 the demo counts as expired.
            if (string.IsNullOrEmpty(Name))
            {
                if (LeftDays(date.AddDays(-1)) > 0)
                {
                    // po okresie 150 dni instalacja programu jest dezaktywowana
                    return DatabaseCreated.AddDays(150) < date;
                }
                return true;
            }

            return false;
        }
    }

    public class LicenceException : Exception
    {
        public LicenceException(string message, string details) : base(message)
        {
            Details = details;
        }

        public string Details { get; private set; }
    }
}
