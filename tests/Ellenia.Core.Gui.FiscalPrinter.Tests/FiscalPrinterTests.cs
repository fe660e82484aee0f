/*
 * Tests the Posnet frame classes and helper types of the fiscal printer library against hand-built
 * frames. Frame wraps a body the way the device does. Reply feeds such a frame to a command's
 * SetResponse and returns the command so its parsed properties can be checked. Rates parses a
 * canned vatget reply that several tests reuse. Other tests cover checksums, request bytes, error
 * replies, PTU letter lookup, report type values, two private ThermalPrinter helpers reached by
 * reflection, and the Mazovia encoding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Ellenia.Core.Gui.FiscalPrinter;
using Xunit;

namespace Ellenia.Core.Gui.FiscalPrinter.Tests
{
    // Ramki Posnet tak, jak PosnetPrinter je wysyła (GetRequest) i odbiera (SetResponse);
    // odpowiedź urządzenia budowana przez test. Program działa w pl-PL ("23,00").
    public class FiscalPrinterTests
    {
        /// <summary>
        /// Frames are compared as windows-1250 bytes. In that single-byte code page each Polish
        /// letter in a name or header is one byte, both in the body and in the bytes its checksum
        /// is computed over.
        /// </summary>
        private static readonly Encoding Cp1250 = Encoding.GetEncoding("windows-1250");
        /// <summary>
        /// Vatset and Dailyrep append the current date in their da field, so the expected bodies
        /// for them are built from today's date in this format.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts in pl-PL even after
        /// another test has switched to en-US.
        /// </summary>
        public FiscalPrinterTests()
        {
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        }

        private static string Frame(string body, string crc = null)
        {
            // The checksum covers only the body, not STX, '#' or ETX, and is written as four
            // upper-case hex digits. A non-null crc replaces the computed one, so a test can send
            // a wrong checksum or a given spelling of a correct one.
            return "\u0002" + body + "#" + (crc ?? Crc16Ccitt.ComputeChecksum(Cp1250.GetBytes(body)).ToString("X4")) + "\u0003";
        }

        private static T Reply<T>(T frame, string body, string crc = null) where T : PosnetFrame
        {
            // SetResponse returns true only for a complete frame (see the truncated frame in
            // ReceiptNumberIsReadFromScntAndPartialReplyWaits). Asserting it here makes a parsing
            // test fail at once if the frame is not accepted.
            Assert.True(frame.SetResponse(Cp1250.GetBytes(Frame(body, crc))));
            return frame;
        }

        private static VatRates Rates()
        {
            // The reply uses decimal commas. It parses to 23, 8, 5, 0 and 0, then F given as
            // 101,00 becomes null and G given as 100,00 becomes -1, as VatRatesReadAndSetRoundTrip
            // asserts.
            return Reply(new Vatget(), "vatget\tva23,00\tvb8,00\tvc5,00\tvd0,00\tve0,00\tvf101,00\tvg100,00\t").Rates;
        }

        /// <summary>
        /// Expected checksums of ASCII inputs: the nine-digit check string and several command
        /// bodies as they appear in frames.
        /// </summary>
        [Theory]
        [InlineData("123456789", 0x31C3)]
        [InlineData("trinit\tbm0\t", 0x4825)]
        [InlineData("sid\t", 0x8A94)]
        [InlineData("scomm\t", 0xC42B)]
        [InlineData("vatget\t", 0x86AC)]
        public void Crc16CcittGivesProtocolChecksum(string data, int crc)
        {
            Assert.Equal(crc, Crc16Ccitt.ComputeChecksum(Encoding.ASCII.GetBytes(data)));
        }

        /// <summary>
        /// Each case pairs a command with the exact body it must send. Money is written in grosze
        /// with no separator: Cash 12.34 gives kw1234, and a Trline price of 10.01 gives pr1001.
        /// The line value 1.5 × 10.01 = 15.015 is sent as wa1502. Quantity and VAT rate keep a dot
        /// (il1.5, vc5.5) even though the culture is pl-PL.
        /// </summary>
        public static IEnumerable<object[]> Requests()
        {
            var item = new ReceiptItem { Name = "Pierścionek złoty", Quantity = 1.5m, Unit = "szt.", Price = 10.01m, VAT = 23 };
            var headers = new List<Header> { new Header { Wide = true, Bold = true, Description = "LOMBARD" }, new Header { Center = true, Description = "Łódź A&B" } };

            yield return new object[] { new Scomm(), "scomm\t" };
            yield return new object[] { new Vatget(), "vatget\t" };
            // Unset rates E and F are sent as 101, and the rate -1 for G is sent as 100. This is
            // the inverse of how Rates() reads a vatget reply.
            yield return new object[] { new Vatset(new VatRates { Vat_A = 23, Vat_B = 8, Vat_C = 5.5m, Vat_D = 0, Vat_G = -1 }), $"vatset\tva23\tvb8\tvc5.5\tvd0\tve101\tvf101\tvg100\tda{Today}\t" };
            yield return new object[] { new Rtcget(), "rtcget\t" };
            yield return new object[] { new Rtcset(new DateTime(2025, 1, 31, 12, 5, 0)), "rtcset\tda2025-01-31;12:05\t" };
            yield return new object[] { new Hdrget(), "hdrget\t" };
            // Header lines are joined by \n, and each starts with its marks: &w and &b for the
            // wide and bold first line, &c for the centred second one. A literal & in the text is
            // doubled.
            yield return new object[] { new Hdrset(headers), "hdrset\ttx&w&bLOMBARD\n&cŁódź A&&B\t" };
            yield return new object[] { new Login("Jan", "3", true), "login\tnaJan\tnk3\tdr1\t" };
            yield return new object[] { new Logout("Jan", "3"), "logout\tnaJan\tnk3\t" };
            yield return new object[] { new Dailyrep(), $"dailyrep\tda{Today}\t" };
            yield return new object[] { new Periodicrepbydates(new DateTime(2025, 1, 1), new DateTime(2025, 1, 31), false), "periodicrepbydates\tfd2025-01-01\ttd2025-01-31\tsu0\t" };
            yield return new object[] { new Monthlyrep(new DateTime(2025, 2, 1), true), "monthlyrep\tda2025-02-01\tsu1\t" };
            yield return new object[] { new Cashstaterep(), "cashstaterep\t" };
            yield return new object[] { new Cash(12.34m, true), "cash\tkw1234\twp1\t" };
            yield return new object[] { new Cash(5m, false), "cash\tkw500\twp0\t" };
            yield return new object[] { new Trinit(false), "trinit\tbm0\t" };
            yield return new object[] { new Dbchkplu(0, item.GetName(40)), "dbchkplu\tvt0\tnaPierścionek złoty\t" };
            yield return new object[] { new Trline(item, 0), "trline\tnaPierścionek złoty\tvt0\tpr1001\til1.5\twa1502\tjmszt.\t" };
            yield return new object[] { new Trend(15.02m, true), "trend\tto1502\tfe1\t" };
            yield return new object[] { new Trend(15.02m, false), "trend\tto1502\tfe0\t" };
            yield return new object[] { new Trftrln(25, "UM/12/2025"), "trftrln\tid25\tnaUM/12/2025\t" };
            yield return new object[] { new Trftrend(), "trftrend\t" };
            yield return new object[] { new Trcancel(), "trcancel\t" };
            yield return new object[] { new Scnt(), "scnt\t" };
        }

        [Theory]
        [MemberData(nameof(Requests))]
        public void FrameRequestCarriesCommandParametersAndCrc(PosnetFrame frame, string body)
        {
            // The whole byte arrays are compared, so field order, the tab after every field and
            // the checksum must all match.
            Assert.Equal(Cp1250.GetBytes(Frame(body)), frame.GetRequest());
        }

        [Fact]
        public void RequestCrcIsWrittenWithFourHexDigits()
        {
            // 0.30 is sent as kw30, with no leading zero, while its checksum keeps four digits as
            // 00A0. The next line checks that a reply whose checksum starts with 0 is accepted.
            Assert.Equal("\u0002cash\tkw30\twp1\t#00A0\u0003", Cp1250.GetString(new Cash(0.30m, true).GetRequest()));
            Assert.Equal("0", Reply(new Scnt(), "scnt\tbn0\t", "09ED").ReceiptNo);
        }

        [Fact]
        public void StatusIsReadFromScomm()
        {
            // fs1 sets FiscalMode and ts16 gives TransactionMode 16. The tz field is not checked.
            var scomm = Reply(new Scomm(), "scomm\tfs1\tts16\ttz0\t");

            Assert.True(scomm.FiscalMode);
            Assert.Equal(16, scomm.TransactionMode);
        }

        [Fact]
        public void VatRatesReadAndSetRoundTrip()
        {
            var rates = Rates();

            Assert.Equal(new decimal?[] { 23, 8, 5, 0, 0, null, -1 }, rates.ToList());
            // Writing back what was read gives vf101 for the null rate and vg100 for -1, so a
            // vatget result can be sent again unchanged.
            Assert.Contains("vatset\tva23\tvb8\tvc5\tvd0\tve0\tvf101\tvg100\tda", Cp1250.GetString(new Vatset(rates).GetRequest()));

            // The same comma-decimal reply must give the same rates under en-US, so parsing does
            // not depend on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal(rates.ToList(), Rates().ToList());
        }

        [Fact]
        public void DateTimeNameAndHeadersAreRead()
        {
            // The device sends date and time in one da field split by ';', in the same form Rtcset
            // writes.
            Assert.Equal(new DateTime(2025, 1, 31, 12, 5, 0), Reply(new Rtcget(), "rtcget\tda2025-01-31;12:05\t").Date);
            Assert.Equal("POSNET THERMAL HS", Reply(new Sid(), "sid\tnmPOSNET THERMAL HS\tvr1.01\t").Name);

            // hdrget replies use the same encoding as hdrset. Parsing splits lines on \n, turns
            // the marks into flags and turns && back into &.
            var headers = Reply(new Hdrget(), "hdrget\ttx&w&bLOMBARD\n&cŁódź A&&B\t").Header;

            Assert.Equal(new[] { "LOMBARD", "Łódź A&B" }, headers.Select(x => x.Description));
            Assert.True(headers[0].Wide && headers[0].Bold && !headers[0].Center && headers[1].Center);
        }

        [Theory]
        [InlineData("dbchkplu\tvv101,00\tbl0\t", false, "101,00")]
        [InlineData("dbchkplu\tvv8,00\tbl1\t", true, "8,00")]
        public void ArticleLockIsReadFromDbchkplu(string reply, bool blocked, string vatDesc)
        {
            // vv is kept as the raw text ("101,00", "8,00") and bl0/bl1 gives the Blocked flag.
            var plu = Reply(new Dbchkplu(0, "Pierścionek"), reply);

            Assert.Equal(blocked, plu.Blocked);
            Assert.Equal(vatDesc, plu.VatDesc);
        }

        [Fact]
        public void ReceiptNumberIsReadFromScntAndPartialReplyWaits()
        {
            // Only bn is taken as the receipt number; the other fields of the reply are skipped.
            Assert.Equal("124", Reply(new Scnt(), "scnt\trd10\tbn124\tbt130\t").ReceiptNo);

            var bytes = Cp1250.GetBytes(Frame("trline\t"));
            // Dropping the final ETX byte leaves the frame incomplete. SetResponse then returns
            // false to wait for more bytes instead of throwing.
            Assert.False(new Trline(new ReceiptItem { Name = "X", Price = 1, Quantity = 1 }, 0).SetResponse(bytes.Take(bytes.Length - 1)));
        }

        [Theory]
        [InlineData("ERR\t?2060\t", null, "Błędny stan transakcji (numer błędu: 2060)")]
        [InlineData("trend\t?2106\t", null, "Błąd wykonania operacji: Towar zablokowany (numer błędu: 2106)")]
        [InlineData("trend\t?9999\t", null, "Błąd wykonania operacji: Błąd wykonania operacji (numer błędu: 9999)")]
        [InlineData("trend\t", "0000", "Błąd sumy kontrolnej")]
        [InlineData("trline\t", null, "Nieprawidłowy typ odpowiedzi: trline, trend")]
        public void ErrorRepliesAreRaisedWithDescription(string reply, string crc, string message)
        {
            // A "?code" field becomes an Exception with a Polish description and the number. An
            // ERR reply gets its own message, and an unknown code falls back to the generic text.
            // A checksum of 0000 fails the check, and a reply for another command names both
            // commands. StartsWith allows the message to continue.
            var e = Assert.Throws<Exception>(() => Reply(new Trend(1, true), reply, crc));

            Assert.StartsWith(message, e.Message);
        }

        [Theory]
        [InlineData(23, null, "A")]
        [InlineData(0, null, "D")]
        [InlineData(0, "D", "E")]
        [InlineData(0, "E", "D")]
        [InlineData(-1, null, "G")]
        [InlineData(7, null, null)]
        public void VatRatesGetPtu(int vat, string technicalZero, string ptu)
        {
            // The letter is chosen by rate: 23 gives A and 0 gives D. When a technical-zero letter
            // is passed, the other zero-rate letter is returned, so D gives E and E gives D. -1
            // gives G, and 7, which no letter carries, gives null.
            Assert.Equal(ptu, Rates().GetPtu(vat, technicalZero));
        }

        [Theory]
        [InlineData("A", 0, 23)]
        [InlineData("E", 4, 0)]
        [InlineData("F", 5, null)]
        [InlineData("G", 6, -1)]
        public void VatRatesIndexAndRateOfPtu(string ptu, int index, int? rate)
        {
            var rates = Rates();

            // GetPtuIdx gives the 0-based position A=0 to G=6. GetVatRate gives the rate, or null
            // both for F (no rate) and for an unknown letter such as X.
            Assert.Equal(index, rates.GetPtuIdx(ptu));
            Assert.Equal((decimal?)rate, rates.GetVatRate(ptu));
            Assert.Null(rates.GetVatRate("X"));
        }

        [Theory]
        [InlineData(ReportType.PeriodicalFiscal, ReportType.PeriodicalState, 0)]
        [InlineData(ReportType.PeriodicalSummary, ReportType.PeriodicalSummary, 1)]
        [InlineData(ReportType.MonthlyFiscal, ReportType.MonthlyState, 2)]
        [InlineData(ReportType.MonthlySummary, ReportType.MonthlySummary, 3)]
        public void ReportTypeFiscalMeansPosnetState(ReportType vmType, ReportType posnetType, int thermalNo)
        {
            // Each pair is the same enum value under two names, so a view-model fiscal report is
            // the Posnet state report. Its integer value 0 to 3 is the thermal report number.
            Assert.Equal(posnetType, vmType);
            Assert.Equal(thermalNo, (int)vmType);
        }

        [Fact]
        public void ThermalCashierCodeCarriesPointNumber()
        {
            // port szeregowy nie działa pod Mono: kod kasjera z polecenia zakończenia paragonu ($e) bez urządzenia
            var printer = (ThermalPrinter)FormatterServices.GetUninitializedObject(typeof(ThermalPrinter));
            var loginCode = typeof(ThermalPrinter).GetMethod("LoginCode", BindingFlags.NonPublic | BindingFlags.Instance);

            // With point number 3 and login "JKowalski" the cashier code is "3JK".
            Assert.Equal("3JK", loginCode.Invoke(printer, new object[] { 3, "JKowalski" }));
        }

        [Fact]
        public void ThermalVatRateIsReadWithDotOutsidePolishCulture()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            var printer = (ThermalPrinter)FormatterServices.GetUninitializedObject(typeof(ThermalPrinter));
            var parseDecimal = typeof(ThermalPrinter).GetMethod("ParseDecimal", BindingFlags.NonPublic | BindingFlags.Instance);

            // Under en-US, "23.50" with a dot must still parse as 23.5.
            Assert.Equal(23.5m, parseDecimal.Invoke(printer, new object[] { "23.50" }));
        }

        [Theory]
        [InlineData("ąćęłńóśźż", "86 8D 91 92 A4 A2 9E A6 A7")]
        [InlineData("ĄĆĘŁŃÓŚŹŻ", "8F 95 90 9C A5 A3 98 A0 A1")]
        [InlineData("Zł 1#s", "5A 92 20 31 23 73")]
        [InlineData("\u000E\u001B\u00A0", "0E 1B FF")]
        public void MazoviaRoundTrip(string text, string hex)
        {
            var encoding = new MazoviaEncoding();
            var bytes = hex.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();

            // Both directions are checked: each string encodes to exactly the listed bytes and
            // decodes back to the same string.
            Assert.Equal(bytes, encoding.GetBytes(text));
            Assert.Equal(text, encoding.GetString(bytes));
            // A leading 0x20 byte is placed at index 0 so the offset/count overload must start at
            // index 1 and read only the listed bytes.
            Assert.Equal(text, encoding.GetString(new byte[] { 0x20 }.Concat(bytes).ToArray(), 1, bytes.Length));
        }
    }
}
