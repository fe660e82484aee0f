/*
 * Holds one id/value field of a printer frame, either parsed from received text or built from
 * typed values for a request. It converts the raw string value back to dates and booleans, and
 * values are kept as strings throughout.
 */
using System;
using System.Linq;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Parameter
    {
        /// <summary>
        /// Parses received text. A leading ? becomes the id ? with the rest as the value; otherwise
        /// the first two characters are the id, so nmPrinter gives id nm and value Printer. Any
        /// other text shorter than two characters throws.
        /// </summary>
        public Parameter(string data)
        {
            if (data.StartsWith("?"))
            {
                this.Id = "?";
                this.Value = data.Substring(1);
            }
            else
            {
                this.Id = data.Substring(0, 2);
                this.Value = data.Substring(2);
            }
        }

        public Parameter(string id, string value)
        {
            this.Id = id;
            this.Value = value;
        }

        public Parameter(string id, bool value)
        {
            this.Id = id;
            this.Value = value ? "1" : "0";
        }

        public Parameter(string id, int value)
        {
            this.Id = id;
            this.Value = value.ToString();
        }

        /// <summary>
        /// With time, the date and the minutes are joined by a semicolon, the same pattern that
        /// ToDateTime parses; seconds are dropped.
        /// </summary>
        public Parameter(string id, DateTime date, bool withTime = false)
        {
            this.Id = id;
            this.Value = withTime ? date.ToString("yyyy-MM-dd;HH:mm") : date.ToString("yyyy-MM-dd");
        }

        public string Id { get; private set; }

        private string Value { get; set; }

        public bool Valid { get { return this.Value != null; } }

        public DateTime ToDateTime()
        {
            return DateTime.ParseExact(this.Value, "yyyy-MM-dd;HH:mm", null);
        }

        public DateTime ToDate()
        {
            return DateTime.ParseExact(this.Value, "yyyy-MM-dd", null);
        }

        /// <summary>
        /// Any other value, including 0 and null, gives false.
        /// </summary>
        public bool ToBoolean()
        {
            var trues = new[] { "1", "T", "t", "Y", "y" };
            return trues.Contains(this.Value);
        }

        public byte ToByte()
        {
            return 0x00;
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
