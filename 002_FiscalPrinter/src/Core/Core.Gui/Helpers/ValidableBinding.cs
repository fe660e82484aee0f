/*
 * Binding that runs converters in the current culture and reports IDataErrorInfo errors, raising
 * validation error events; the parameterless form leaves Path to be set later.
 */
using System.Globalization;
using System.Windows.Data;

namespace Ellenia.Core.Gui.Helpers
{
    public class ValidableBinding : Binding
    {
        public ValidableBinding()
            : this(null)
        {
            ConverterCulture = CultureInfo.CurrentCulture;
        }
        public ValidableBinding(string path)
            : base(path)
        {
            ConverterCulture = CultureInfo.CurrentCulture;
            ValidatesOnDataErrors = true;
            NotifyOnValidationError = true;
        }
    }
}
