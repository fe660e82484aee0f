/*
 * Holds one rate row in which a nullable decimal and its text form stay in step. Setting NewValue
 * rewrites NewValueText, and setting NewValueText parses NewValue again. A negative value is shown
 * as "zw", and "zw" in any letter case is read back as -1.
 */
using Ellenia.Core.Gui.Model.Base;
using System;

namespace Ellenia.Core.Gui.Model.FiscalPrinter
{
    public class VatRateViewModel : ViewModel
    {
        private decimal? _newValue;
        private string _newValueText;

        public bool ReadOnly { get; set; }

        public string Symbol { get; set; }

        public string OldValue { get; set; }

        /// <summary>
        /// Uses N2 in the current culture, so 23 shows as "23.00" or "23,00" and -1 shows as "zw".
        /// </summary>
        public decimal? NewValue
        {
            get { return _newValue; }
            set
            {
                _newValue = value;

                if (!_newValue.HasValue)
                {
                    NewValueText = null;
                }
                else if (_newValue.Value < 0.0M)
                {
                    NewValueText = "zw";
                }
                else
                {
                    NewValueText = _newValue.Value.ToString("N2");
                }
            }
        }

        public string NewValueText
        {
            get { return _newValueText; }
            set
            {
                const int notTaxedValue = -1;

                // Assigns _newValue directly instead of going through NewValue, so the two setters
                // do not call each other. Text that fails Decimal.TryParse leaves the value null.
                this.SetProperty(ref _newValueText, value, () => NewValueText);

                if (string.IsNullOrEmpty(_newValueText))
                {
                    _newValue = null;
                }
                else if (_newValueText.ToLower() == "zw")
                {
                    _newValue = notTaxedValue;
                }
                else
                {
                    decimal parsed;
                    if (Decimal.TryParse(_newValueText, out parsed))
                    {
                        _newValue = parsed;
                    }
                    else
                    {
                        _newValue = null;
                    }
                }
            }
        }
    }
}
