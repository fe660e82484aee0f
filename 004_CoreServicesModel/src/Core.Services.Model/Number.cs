using System;
using System.CodeDom;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Reprezentuje numer wewnętrzny umów (wzór: ddd/dd/yyyy).
    /// </summary>
    [Serializable]
    public class Number
    {
        /// <summary>
        /// Wyrażenie regularne służące do znalezienia wyrażenia z wsp. dnia, miesiąca i roku.
        /// </summary>
        private const string NUMBER_DAY_MONTH_YEAR = @"(^[0-9|%]+)/([0-9]{2})/([0-9]{2})/([0-9]{4})$";

        /// <summary>
        /// Wyrażenie regularne służące do znalezienia z wsp. miesiąca i roku.
        /// </summary>
        private const string NUMBER_MONTH_YEAR = @"(^[0-9|%]+)/([0-9]{2})/([0-9]{4})$";

        /// <summary>
        /// Wyrażenie regularne służące do znalezienia z wsp. roku.
        /// </summary>
        private const string NUMBER_YEAR = @"(^[0-9|%]+)/([0-9]{4})$";

        /// <summary>
        /// Pole przechowujące surowy numer.
        /// </summary>
        private string _rawNumber;

        /// <summary>
        /// Prefiks numeru identyfikujący go względem innych numerów.
        /// </summary>
        private string _prefix;

        /// <summary>
        /// Rok jako wsp. numeru.
        /// </summary>
        private int _year;

        /// <summary>
        /// Miesiąc jako wsp. numeru.
        /// </summary>
        private int _month;

        /// <summary>
        /// Dzień jako wsp. numeru.
        /// </summary>
        private int _day;

        /// <summary>
        /// Obecny odliczony numer.
        /// </summary>
        private int _sequence;

        /// <summary>
        /// Tworzy pusty obiekt numeru.
        /// </summary>
        public Number()
        {
        }

        /// <summary>
        /// Tworczy obiekt numeru na podstwie formatowanego numeru.
        /// </summary>
        /// <param name="formatedNumber">
        /// Sformatowany numer lub wyrażenie numeru niekoniecznie sformatowane.
        /// Precyzyjniej można określić przedział w którym numery mają występować
        /// za pośrednictwem wyrażeń zawierających znaki %. Na przykład "05/2010",
        /// "2010" oraz "05/%/2010" określają ten sam przedział wszystkich numerów
        /// z roku 2010.
        /// </param>
        /// <param name="prefix"> Prefiks numeru określa jeg przynależność do konkretnego typu dokumentów. </param>
        public Number(string formatedNumber, string prefix)
        {
            // The prefix is kept even when the text matches none of the three patterns; the date
            // parts and the sequence then stay 0.
            _prefix = prefix;
            // The patterns are anchored and differ only in the number of slashes, so at most one
            // can match: "1/2021" is yearly, "1/07/2021" monthly, "1/03/07/2021" daily. A null
            // text throws from IsMatch.
            Regex regex = new Regex(NUMBER_YEAR);
            if (regex.IsMatch(formatedNumber))
            {
                GroupCollection gc = regex.Match(formatedNumber).Groups;
                _day  = 0;
                _month = 0;
                // A "%" in the sequence group fails to parse and leaves the sequence at 0.
                int.TryParse(gc[1].Value, out _sequence);
                int.TryParse(gc[2].Value, out _year);
            }
            else
            {
                regex = new Regex(NUMBER_MONTH_YEAR);
                if (regex.IsMatch(formatedNumber))
                {
                    GroupCollection gc = regex.Match(formatedNumber).Groups;
                    _day = 0;
                    int.TryParse(gc[1].Value, out _sequence);
                    int.TryParse(gc[2].Value, out _month);
                    int.TryParse(gc[3].Value, out _year);
                }
                else
                {
                    regex = new Regex(NUMBER_DAY_MONTH_YEAR);
                    if (regex.IsMatch(formatedNumber))
                    {
                        GroupCollection gc = regex.Match(formatedNumber).Groups;
                        int.TryParse(gc[1].Value, out _sequence);
                        int.TryParse(gc[2].Value, out _day);
                        int.TryParse(gc[3].Value, out _month);
                        int.TryParse(gc[4].Value, out _year);
                    }
                }
            }
            // Keeps RawNumber in step with the parts just parsed.
            CodeNumber();
        }

        /// <summary>
        /// Tworzy obiekt numeru na podstawie wsp. roku, miesiąca i dnia.
        /// </summary>
        /// <param name="year"> Rok. </param>
        /// <param name="month"> Miesiąc. </param>
        /// <param name="day"> Dzień. </param>
        /// <param name="sequence"> Numerator. </param>
        public Number(int year, int month, int day, int sequence)
        {
            // No prefix is set here, so the raw form ends with an empty prefix segment and
            // IsValidFormat is false.
            _year = year;
            _month = month;
            _day = day;
            _sequence = sequence;
            CodeNumber();
        }

        /// <summary>
        /// Tworzy obiekt numeru na podstawie wsp. roku i miesiąca.
        /// </summary>
        /// <param name="year"> Rok. </param>
        /// <param name="month"> Miesiąc. </param>
        /// <param name="sequence"> Numerator. </param>
        public Number(int year, int month, int sequence)
        {
            _year = year;
            _month = month;
            _day = 0;
            _sequence = sequence;
            CodeNumber();
        }

        /// <summary>
        /// Tworzy obiekt numeru na podstawie wsp. roku.
        /// </summary>
        /// <param name="year"> Rok. </param>
        /// <param name="sequence"> Numerator. </param>
        public Number(int year, int sequence)
        {
            _year = year;
            _month = 0;
            _day = 0;
            _sequence = sequence;
            CodeNumber();
        }

        /// <summary>
        /// Pobiera lub ustala surowy numer. Wraz z ustaleniem następuje dekodowanie wszystkich wsp. numeru.
        /// </summary>
        public string RawNumber
        {
            get { return _rawNumber; }
            set
            {
                _rawNumber = value;
                DecodeNumber();
            }
        }

        /// <summary>
        /// Pobiera prefiks numeru umowy.
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
        }

        /// <summary>
        /// Pobiera obecny numer, który należy do tego samego typu co obecny.
        /// Liczy obecny + 1. Informacja o prefiksie jest odrzucana.
        /// </summary>
        /// <returns> Obecny + 1. Informacja o prefiksie jest odrzucona. </returns>
        public Number Next()
        {
            // The period kind is taken from which parts are non-zero, so a daily number stays
            // daily and a monthly one stays monthly. The prefix is not carried over.
            if (_day != 0)
            {
                return new Number(_year, _month, _day, _sequence + 1);
            }
            if (_month != 0)
            {
                return new Number(_year, _month, _sequence + 1);
            }
            return new Number(_year, _sequence + 1);
        }

        /// <summary>
        /// Sprawdza czy aktualna wartość ( <see cref="Year"/>,
        /// <see cref="Month"/>, <see cref="Day"/>, <see cref="Sequence"/>,
        /// <see cref="Prefix"/>) jest prawidłowym numerem.
        /// </summary>
        public bool IsValidFormat
        {
            get
            {
                // Numbers made by the integer constructors, Next and First have no prefix, so this
                // is false for them.
                return (string.IsNullOrEmpty(Prefix) == false) && (_sequence != 0) && (_year != 0);
            }
        }

        /// <summary>
        /// Konwertuję obiekt do numeru krótkiego (ddd/dd/yyyy).
        /// </summary>
        /// <returns> Znormalizowany numer krótki. </returns>
        public string ToShortString()
        {
            // A number with no year and no sequence prints as an empty string. This covers one
            // from the empty constructor or from a wildcard pattern.
            if (_year == 0 && _sequence == 0)
            {
                return "";
            }
            if (_day != 0)
            {
                // Example: sequence 5, day 3, month 7, year 2021 gives "5/03/07/2021". The
                // sequence is not padded.
                return string.Format("{0}/{1:00}/{2:00}/{3}", _sequence, _day, _month, _year).Trim();
            }
            if (_month != 0)
            {
                return string.Format("{0}/{1:00}/{2}", _sequence, _month, _year).Trim();
            }
            return string.Format("{0}/{1}", _sequence, _year).Trim();
        }

        /// <summary>
        /// Konwertuje obiekt do numeru zgodnego do jego oryginalnej postaci.
        /// </summary>
        /// <returns> Znormalizowany numer z prefiksem. </returns>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(_prefix))
            {
                return ToShortString();
            }
            return _prefix + " " + ToShortString();
        }

        /// <summary>
        /// Konwertuje obiekt do numeru w formie pełnej (nnn/pppp/mm/rrrr), gdzie
        /// n - numerator, p - prefix, m - miesiąc, r - rok. Formę pełną używamy
        /// do wyszukiwania i sortowania. Symbol jest determinowany przez aktualną
        /// firmę, jeżeli jest jedną ustawiony w sesji.
        /// </summary>
        /// <returns></returns>
        public string ToFullString()
        {
            var identity = PrincipalHelper.Identity;
            // The company symbol is appended only when the identity's Company.TotalCount is above
            // 1. With one company, or with no identity, this equals ToString().
            if (identity != null && identity.Company.TotalCount > 1)
            {
                return ToFullString(identity.Company.Symbol);
            }
            return ToString();
        }

        /// <summary>
        /// Konwertuje obiekt do numeru w formie pełnej (nnn/pppp/mm/rrrr), gdzie
        /// n - numerator, p - prefix, m - miesiąc, r - rok. Formę pełną używamy
        /// do wyszukiwania i sortowania.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public string ToFullString(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                return ToString() + " " + symbol;
            }
            return ToString();
        }

        /// <summary>
        /// Dekoduje surowy numer i uzupełnia wsp. numeru.
        /// </summary>
        private void DecodeNumber()
        {
            // Expects the fixed-width raw form written by CodeNumber: a four-digit year, two-digit
            // month, optional two-digit day, seven-digit sequence, then the prefix. For example,
            // "2021/07/03/0000005/UM" gives day 3, sequence 5 and prefix "UM".
            var regex = new Regex(@"(^[0-9]{4})/([0-9]{2})/(?:([0-9]{2})/)?([0-9]{7})/(.*)$");
            // A null raw number throws from IsMatch.
            if (regex.IsMatch(_rawNumber))
            {
                var gc = regex.Match(_rawNumber).Groups;
                _year = int.Parse(gc[1].Value);
                _month = int.Parse(gc[2].Value);
                _day = gc[3].Success ? int.Parse(gc[3].Value) : 0;
                _sequence = int.Parse(gc[4].Value);
                _prefix = gc[5].Value;
            }
            else
            {
                // Any text that does not match resets all parts and clears the prefix, while
                // RawNumber still keeps the text. This includes patterns with "%" from Parse and
                // the AllIn methods.
                _year = 0;
                _month = 0;
                _day = 0;
                _sequence = 0;
                _prefix = null;
            }
        }

        /// <summary>
        /// Koduje numer z uzupełnionych wsp. numeru.
        /// </summary>
        private void CodeNumber()
        {
            // The year comes first and every field is zero-padded, so raw numbers sort as strings
            // by period and then by sequence. For example, yearly number 5 of 2021 gives
            // "2021/00/0000005/UM". A sequence above 9999999 widens the field and no longer
            // decodes.
            _rawNumber = _day != 0
                ? string.Format("{0:0000}/{1:00}/{2:00}/{3:0000000}/{4}", _year, _month, _day, _sequence, _prefix)
                : string.Format("{0:0000}/{1:00}/{2:0000000}/{3}", _year, _month, _sequence, _prefix);
        }

        #region Static members

        public static bool IsValidNumber(string contractNo, NumberingType? numberingType)
        {
            // A null numbering type matches nothing and returns false.
            if (numberingType == NumberingType.Daily)
            {
                return new Regex(NUMBER_DAY_MONTH_YEAR).IsMatch(contractNo);
            }
            if (numberingType == NumberingType.Monthly)
            {
                return new Regex(NUMBER_MONTH_YEAR).IsMatch(contractNo);
            }
            if (numberingType == NumberingType.Yearly)
            {
                return new Regex(NUMBER_YEAR).IsMatch(contractNo);
            }
            return false;
        }

        public static bool IsValidNumber(string contractNo)
        {
            return IsValidNumber(contractNo, NumberingType.Yearly) ||
                IsValidNumber(contractNo, NumberingType.Monthly) ||
                IsValidNumber(contractNo, NumberingType.Daily);
        }

        public static Number AllInYear(int year, string prefix)
        {
            // Month "00" is how CodeNumber writes yearly numbers, so this pattern targets numbers
            // coded without a month. "%" stands for any sequence.
            return new Number { RawNumber = string.Format("{0:0000}/00/%/{1}", year, prefix) };
        }

        public static Number AllInMonth(int year, int month, string prefix)
        {
            return new Number { RawNumber = string.Format("{0:0000}/{1:00}/%/{2}", year, month, prefix) };
        }

        public static Number AllInDay(int year, int month, int day, string prefix)
        {
            return new Number { RawNumber = string.Format("{0:0000}/{1:00}/{2:00}/%/{3}", year, month, day, prefix) };
        }

        public static Number AllIn(NumberingType? numberingType, DateTime date, string prefix)
        {
            if (numberingType == NumberingType.Yearly)
            {
                return AllInYear(date.Year, prefix);
            }
            if (numberingType == NumberingType.Monthly)
            {
                return AllInMonth(date.Year, date.Month, prefix);
            }
            if (numberingType == NumberingType.Daily)
            {
                return AllInDay(date.Year, date.Month, date.Day, prefix);
            }
            // Returns null for a null or unknown numbering type, so callers must check the result.
            return null;
        }

        /// <summary>
        /// Parsuje tekst do obiektu numeru.
        /// </summary>
        /// <param name="txt">
        /// Kilka typów wejścia:
        /// 1) dpm - d/p - numerator, m - miesiąc (numer, data, dzień/miesiąc), x - symbol umowy, (1/2015, 1/01/2015, 1/01)
        /// 2) dpxm - d/p - numerator , m - miesiąc (numer, data, dzień/miesiąc), x - symbol umowy (1/2015 pz, 1/01/2015 pz or 1/01 pz)
        /// 3) d - numerator (1)
        /// </param>
        /// <param name="alternateNumber">
        /// Alternatywny numer do przeszukania, np. wpiasny jest obecny rok, a użytkownik wpisuje 1/01.
        /// To znajdzie wszystkie umowy od 1/01 bieżącego roku. Szukamy więc 1/01 w bieżącym roku oraz 1/01
        /// we wszystkich innych.
        /// </param>
        /// <returns></returns>
        public static Number Parse(string txt, out Number alternateNumber)
        {
            alternateNumber = null;
            if (string.IsNullOrWhiteSpace(txt))
            {
                return new Number();
            }

            // With a space, the first word is the prefix ("UM 1/2021"); without one, the leading
            // letters are ("UM1/2021"). rest is the text that follows it.
            var parts = txt.Split(' ');
            string prefix = (parts.Length > 1) ? parts[0] : new string(txt.TakeWhile(c => char.IsLetter(c)).ToArray());
            string rest = txt.Substring(prefix.Length).Trim();

            // A missing prefix becomes "%", which matches any prefix.
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "%";
            }

            // An empty segment becomes the wildcard "%". Other segments are left-padded with zeros
            // but never cut, e.g. "7" becomes "0000007" for length 7.
            Func<string, int, string> Pad = (s, l) => string.IsNullOrEmpty(s) ? "%" : s.PadLeft(l, '0');

            string rawNumber = "";
            string alternateRawNumber = "";
            // A lone sequence "1" gives "%/%/0000001/UM". An empty rest, as for "UM", gives
            // "%/%/%/UM".
            parts = rest.Split('/');
            // Three segments are read as sequence/month/year: "1/07/2021" gives
            // "2021/07/0000001/UM".
            if (parts.Length > 2) { rawNumber = Pad(parts[2], 4) + "/" + Pad(parts[1], 2) + "/" + Pad(parts[0], 7) + "/" + prefix; }
            else if (parts.Length > 1)
            {
                // A four-character second segment is a year. "1/2021" gives the yearly number
                // "2021/00/0000001/UM", plus the alternate "2021/01/%/UM", which covers every
                // number of month 01 in 2021.
                if (parts[1].Length == 4)
                {
                    rawNumber = Pad(parts[1], 2) + "/00/" + Pad(parts[0], 7) + "/" + prefix;
                    alternateRawNumber = Pad(parts[1], 2) + "/" + Pad(parts[0], 2) + "/%/" + prefix;
                }
                else
                {
                    // Otherwise the second segment is a month in any year: "1/07" gives
                    // "%/07/0000001/UM".
                    rawNumber = "%/" + Pad(parts[1], 2) + "/" + Pad(parts[0], 7) + "/" + prefix;
                }
            }
            else if (parts.Length > 0) { rawNumber = "%/%/" + Pad(parts[0], 7) + "/" + prefix; }
            else { rawNumber = "%/%/%/" + prefix; }

            if (!string.IsNullOrEmpty(alternateRawNumber))
            {
                alternateNumber = new Number { RawNumber = alternateRawNumber };
            }
            // Fully numeric results decode into their parts; any result containing "%" keeps only
            // RawNumber.
            return new Number { RawNumber = rawNumber };
        }

        public static Number Parse(string txt)
        {
            Number alternateNumber;
            return Parse(txt, out alternateNumber);
        }

        public static Number First(NumberingType? numberingType, DateTime date)
        {
            if (numberingType == NumberingType.Yearly)
            {
                // The first number of a period is sequence 1, with no prefix.
                return new Number(date.Year, 1);
            }
            if (numberingType == NumberingType.Monthly)
            {
                return new Number(date.Year, date.Month, 1);
            }
            if (numberingType == NumberingType.Daily)
            {
                return new Number(date.Year, date.Month, date.Day, 1);
            }
            return null;
        }

        #endregion
    }
}
