/*
 * Drives a fiscal printer through a native stdcall driver library that is loaded at most once per
 * process, preferably from a Libs folder under the application base directory. Each public
 * operation calls one or a few driver functions, treats a nonzero return as failure and turns that
 * code into text through ReadError; most then log and rewrap the error with a Polish user message.
 * Initialize opens the serial link with the port number, speed and timeout stored by the
 * constructor, and Dispose closes it. Receipt reads the device's VAT table back first and checks
 * every item against it before opening a receipt, so a rate mismatch prints nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Data;
using System.Globalization;
using log4net;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    /// <summary>
    /// Implements IFiscalPrinter on top of the static driver imports below; instance state is only
    /// the link settings and the technical-zero rate, while the loaded library handle is shared by
    /// all instances.
    /// </summary>
    public class ElzabPrinter : IFiscalPrinter, IDisposable
    {
        private ILog _logger = LogManager.GetLogger(typeof(ElzabPrinter));

        /// <summary>
        /// Driver functions report success with 0; Receipt compares against this constant, the
        /// other methods compare with the literal 0.
        /// </summary>
        private const int SUCCESS = 0;

        /// <summary>
        /// Numeric part of the port name given to the constructor, for example 3 for "COM3", passed
        /// to CommunicationInit.
        /// </summary>
        private int _portNumber;

        private int _baudRate;

        /// <summary>
        /// Set to 5 by the constructor and handed unchanged to CommunicationInit.
        /// </summary>
        private int _timeout;

        /// <summary>
        /// Name of the device rate used for items flagged TechnicalZero; when null or empty,
        /// Receipt neither validates such a rate nor forces flagged items onto it.
        /// </summary>
        private readonly string _technicalZero;

        #region DLL functions

        /// <summary>
        /// Every import here uses stdcall and returns an int status that the methods treat as 0 for
        /// success; values read back arrive through int pointers, which need unsafe callers, or
        /// through StringBuilder buffers whose capacity the caller sets.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int CommunicationInit(int PortNo, int Speed, int Timeout);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int CommunicationEnd();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ReceiptConditions();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ReceiptBegin();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pReceiptItemEx(int Sprzed, string Nazwa, int Stawka, int Komunikat, int Ilosc, int MP, string Jedn, int Cena);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern unsafe static int pReceiptItem(int Sprzed, string Nazwa, int Stawka, int Komunikat, int Ilosc, int MP, string Jedn, int Cena, int* Wartosc);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ReceiptEnd(int Disc);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PrintSubtotal();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int OpenDrawer(int Number);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ReceiptCancel();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PrintControl(int BeforePrinting);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PrintResume();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int DailyReport(int Unconditionally);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PeriodReport(int Fiscal, int yy1, int mm1, int dd1, int yy2, int mm2, int dd2);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int LockedArticlesReport();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int MonthlyReport(int Fiscal, int Year, int Month);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int NumberReport(int Fiscal, int FirstNumber, int LastNumber);

        /// <summary>
        /// Writes the current receipt number through the pointer; Receipt calls it after ReceiptEnd
        /// to obtain the value it returns.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int ReceiptNumber(int* Number);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int DailyReportNumber(int* Number);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int WriteLineFeed(int Number);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PrinterStatusReport();

        /// <summary>
        /// Takes the seven rates A to G in the encoded form built by SetVatRates and returns a
        /// count through the first pointer.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int SetVAT(int* Ile, int A, int B, int C, int D, int E, int F, int G);

        /// <summary>
        /// Fills the seven pointed-to ints with the encoded rates; GetVatRates decodes them.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int ReadVAT(int* Ile, int* A, int* B, int* C, int* D, int* E, int* F, int* G);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ErasePayments();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int EraseLines();

        /// <summary>
        /// Writes the device name into the buffer; Initialize gives it a 255-character
        /// StringBuilder.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pDeviceName(StringBuilder Name);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pFillPayment(int Number, string Name, int Total, int Rest);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int pFillLines(int Number, string Line, int* FreeLines);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pDllVersion(StringBuilder Ver);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pDllAuthor(StringBuilder Auth);

        /// <summary>
        /// Converts a driver error code into message text; used only by ReadError.
        /// </summary>
        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pErrMessage(int Number, StringBuilder Message);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pCharsInArticleName(string Name);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pReadClock(StringBuilder Time);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pReadUniqueNumber(StringBuilder Number);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pReadTotal(StringBuilder Total);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pReadSelTotal(string Rate, StringBuilder Total);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public unsafe extern static int pDisplayFP600(int Number, char* Caption);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ChangeTime(int Hour, int Minute);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int PackageItem(int Param, int Number, int Quantity, int Price);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pControlPrintout(int Oper, string Name, int TaxRate);

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int SetDebugMode();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ClearDebugMode();

        [DllImport("elzabdr.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int pWriteECRCashierCode(int ECRCode, string CashierCode);

        #endregion

        #region WIN32 DLL functions

        /// <summary>
        /// Preloading the driver with this Win32 call lets the later DllImport calls, which name
        /// the same file, bind to the module that is already in the process.
        /// </summary>
        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary( string librayName);

        [DllImport("kernel32")]
        public static extern bool FreeLibrary( IntPtr hModule);

        /// <summary>
        /// Static so the driver is loaded at most once per process; zero means it is not loaded yet
        /// or the last load failed, and the next constructed instance tries again.
        /// </summary>
        private static IntPtr _elzabdr_dll;

        #endregion

        /// <summary>
        /// Only keeps the settings and loads the library; no communication starts until Initialize.
        /// </summary>
        public ElzabPrinter(string portName, int baudRate, int dataBits, System.IO.Ports.StopBits stopBits, System.IO.Ports.Parity parity, System.IO.Ports.Handshake handshake, string technicalZero)
        {
            _technicalZero = technicalZero;
            // Removes "COM" and parses the rest, so "COM3" gives 3; any name that leaves
            // non-digits behind makes int.Parse throw a FormatException from the constructor.
            _portNumber = int.Parse(portName.Replace("COM", ""));
            _baudRate = baudRate;
            _timeout = 5;

            // Loads the native driver before any DllImport call can run on this instance.
            LoadLibrary();
        }

        /// <summary>
        /// Closes the link opened by Initialize; the driver's return code is ignored, so disposing
        /// never throws for a device error, and the library stays loaded for later instances.
        /// </summary>
        public void Dispose()
        {
            CommunicationEnd();

            _logger.Info("Device disposed");
        }

        /// <summary>
        /// A bare file name passed to LoadLibrary is searched for in the process current directory,
        /// so the method switches that directory to Libs for the duration of the load.
        /// </summary>
        private void LoadLibrary()
        {
            if (_elzabdr_dll != IntPtr.Zero)
                return;

            // Saved so the finally block can restore the process-wide current directory even if
            // the load throws.
            String currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                // inject current directory
                String libDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libs");
                // Without a Libs folder the current directory is left as is and the normal Windows
                // search order decides where the driver comes from.
                if (Directory.Exists(libDirectory))
                {
                    Directory.SetCurrentDirectory(libDirectory);
                }
                // A failed load returns IntPtr.Zero without an exception; nothing here checks it.
                _elzabdr_dll = LoadLibrary("elzabdr.dll");
            }
            finally
            {
                // restore current directory
                Directory.SetCurrentDirectory(currentDirectory);                
            }
        }


        /// <summary>
        /// Must run before the device operations because it opens the link; a failure throws the
        /// driver's message unlogged and unwrapped, and the name is returned only if pDeviceName
        /// succeeds, otherwise null.
        /// </summary>
        public string Initialize()
        {
            int result = CommunicationInit(_portNumber, _baudRate, _timeout);
            if (result != 0)
            {
                throw new Exception(ReadError("CommunicationInit", result));
            }

            StringBuilder name = new StringBuilder(255);
            if (pDeviceName(name) == 0)
                return name.ToString();

            return null;
        }

        public DateTime GetCurrentTime()
        {
            try
            {
                var dt = new StringBuilder(255);
                var result = pReadClock(dt);
                if (result == 0)
                {
                    // The clock text holds a two-digit year and is parsed with the exact pattern
                    // shown, so any other layout raises a FormatException.
                    return DateTime.ParseExact(dt.ToString(), "yy.MM.dd;HH:mm:ss", CultureInfo.CurrentCulture);
                }
                else
                {
                    throw new Exception(ReadError("pReadClock", result));
                }
            }
            catch (System.Exception ex)
            {
                // Catches both the driver failure thrown above and parse errors, logs them, and
                // rethrows with the original kept as inner exception.
                _logger.Error("GetCurrentTime method error", ex);

                throw new Exception("Wystąpił błąd podczas pobierania bieżącej daty", ex);
            }
        }

        public void SetCurrentDateTime(DateTime now)
        {
            try
            {
                // Only the hour and minute of now are sent to the device; its date and seconds are
                // not.
                var result = ChangeTime(now.Hour, now.Minute);
                if (result != 0)
                {
                    throw new Exception(ReadError("ChangeTime", result));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("SetCurrentDateTime method error", ex);

                throw new Exception("Wystąpił błąd podczas ustawiania bieżącej daty", ex);
            }
        }


        public void LoginUser(string name, string pointNo, bool print)
        {
            // pointNo is parsed as the numeric ECR code and name is sent as the cashier code; a
            // non-numeric pointNo throws a FormatException that is not wrapped.
            var result = pWriteECRCashierCode(int.Parse(pointNo), name);
            if (result != 0)
            {
                throw new Exception(ReadError("pWriteECRCashierCode", result));
            }
        }

        public void LogoutUser(string name, string pointNo)
        {
            // Writes ECR code 0 and an empty cashier code whatever arguments are passed.
            var result = pWriteECRCashierCode(0, "");
            if (result != 0)
            {
                throw new Exception(ReadError("pWriteECRCashierCode", result));
            }
        }

        public IList<Header> GetHeaders()
        {
            throw new NotImplementedException();
        }

        public void SetHeaders(IList<Header> headers)
        {
            throw new NotImplementedException();
        }

        public PrinterStatus GetStatus()
        {
            return new PrinterStatus();
        }

        public unsafe void SetVatRates(VatRates rates)
        {
            try
            {
                // Encodes a rate for SetVAT: -1 becomes 10000, null becomes 25500, otherwise the
                // percent times 100 truncated, so 23 gives 2300, 8.5 gives 850 and 0 gives 0;
                // GetVatRates decodes the same mapping back.
                Func<decimal?, int> convert = delegate(decimal? x) { return x == -1 ? 10000 : (x == null ? 25500 : (int)(100 * x)); };
                int count = 0;
                // Rates are passed in slot order A to G.
                var result = SetVAT(&count, convert(rates.Vat_A), convert(rates.Vat_B), convert(rates.Vat_C), convert(rates.Vat_D),
                    convert(rates.Vat_E), convert(rates.Vat_F), convert(rates.Vat_G));

                if (result != 0)
                {
                    throw new Exception(ReadError("SetVAT", result));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("SetVatRate method error", ex);

                throw new Exception("Wystąpił błąd podczas ustawiania stawek VAT", ex);
            }
        }

        public unsafe VatRates GetVatRates()
        {
            try
            {
                int count = 0;
                // Each slot starts as the null code 25500, so a slot the driver does not write
                // decodes as null.
                int vat_a = 25500, vat_b = 25500, vat_c = 25500, vat_d = 25500, vat_e = 25500, vat_f = 25500, vat_g = 25500;
                var result = ReadVAT(&count, &vat_a, &vat_b, &vat_c, &vat_d, &vat_e, &vat_f, &vat_g);
                if (result != 0)
                {
                    throw new Exception(ReadError("ReadVAT", result));
                }

                // Inverse of the SetVatRates mapping: 25500 gives null, 10000 gives -1, and any
                // other value is divided by 100, so 2300 gives 23.00 and 0 gives 0.
                Func<int, decimal?> convert = delegate(int v) { return v == 25500 ? (decimal?)null : (v == 10000 ? -1 : (v / (decimal)100)); };

                return new VatRates
                {
                    Vat_A = convert(vat_a),
                    Vat_B = convert(vat_b),
                    Vat_C = convert(vat_c),
                    Vat_D = convert(vat_d),
                    Vat_E = convert(vat_e),
                    Vat_F = convert(vat_f),
                    Vat_G = convert(vat_g)
                };
            }
            catch (System.Exception ex)
            {
                _logger.Error("GetVatRates method error", ex);

                throw new Exception("Wystąpił błąd podczas odczytu stawek VAT", ex);
            }
        }

        public void CashDailyReport()
        {
            try
            {
                // Passes 1 for the driver's Unconditionally parameter.
                var result = DailyReport(1);
                if (result != 0)
                {
                    throw new Exception(ReadError("DailyReport", result));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("CashDailyReport method error", ex);

                throw new Exception("Wystąpił błąd podczas wysłania żądania dziennego raportu kasowego", ex);
            }
        }

        public void CashPeriodicalReport(DateTime from, DateTime to, ReportType type)
        {
            try
            {
                // Starts as -1 so a ReportType not handled by the switch fails with an error
                // instead of silently succeeding.
                int result = -1;

                switch (type)
                {
                    // Years go to the driver as an offset from 2000, so year Y is sent as Y -
                    // 2000; month and day pass through unchanged.
                    case ReportType.PeriodicalFiscal: result = PeriodReport(1, from.Year - 2000, from.Month, from.Day, to.Year - 2000, to.Month, to.Day); break;
                    case ReportType.PeriodicalSummary: result = PeriodReport(0, from.Year - 2000, from.Month, from.Day, to.Year - 2000, to.Month, to.Day); break;
                    // Monthly reports use only the year and month of from; to is ignored for these
                    // types.
                    case ReportType.MonthlyFiscal: result = MonthlyReport(1, from.Year - 2000, from.Month); break;
                    case ReportType.MonthlySummary: result = MonthlyReport(0, from.Year - 2000, from.Month); break;
                }

                // Any failure, including one from the monthly calls, is reported under the name
                // PeriodReport.
                if (result != 0)
                {
                    throw new Exception(ReadError("PeriodReport", result));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("CashPeriodicalReport method error", ex);

                throw new Exception("Wystąpił błąd podczas wysłania żądania raportu okresowego", ex);
            }
        }

        public void CashStateReport()
        {
            try
            {
                var result = PrinterStatusReport();
                if (result != 0)
                {
                    throw new Exception(ReadError("PrinterStatusReport", result));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error("CashStateReport method error", ex);

                throw new Exception("Wystąpił błąd podczas wysłania żądania raportu stanu", ex);
            }
        }

        public void AddCash(decimal amount)
        {
        }

        public void RemoveCash(decimal amount)
        {
        }

        /// <summary>
        /// Runs the whole sale: validates rates, opens a receipt, prints each item, opens the
        /// drawer, closes the receipt and returns its number as text; once ReceiptBegin has
        /// succeeded, a later failure cancels the receipt before throwing.
        /// </summary>
        public unsafe string Receipt(Receipt receipt)
        {
            int result = -1;

            try
            {
                // The contract number goes to pFillLines with line number 12 before ReceiptBegin,
                // so it is set up ahead of the receipt itself.
                if (!String.IsNullOrEmpty(receipt.ContractNo))
                {
                    int freeLines = 0;
                    pFillLines(12, receipt.ContractNo, &freeLines);
                }

                // Reads the rates from the device on every receipt, so the checks below use what
                // the printer holds now; a read failure arrives already wrapped by GetVatRates.
                var vatRates = GetVatRates();

                // Every distinct VAT percent must map to a device rate name; a missing one throws
                // before ReceiptBegin, so nothing is printed.
                foreach (decimal v in receipt.Items.Select(x => x.VAT).Distinct())
                {
                    if (String.IsNullOrEmpty(vatRates.GetPtu(v,null)))
                        throw new Exception(String.Format("Brak zdefiniowanej stawki VAT {0}% w urządzeniu fiskalnym", v));
                }

                // Checked only when a technical-zero rate is configured and at least one item uses
                // it: that rate must exist on the device and its value must be exactly zero.
                if (!String.IsNullOrEmpty(_technicalZero))
                {
                    if (receipt.Items.Any(x => x.TechnicalZero))
                    {
                        var v = vatRates.GetVatRate(_technicalZero);
                        if (!v.HasValue)
                        {
                            throw new Exception(String.Format("Brak zdefiniowanej stawki '{0}' w urządzeniu fiskalnym (zero techniczne)", _technicalZero));
                        }
                        if (v.Value != decimal.Zero)
                        {
                            throw new Exception(String.Format("Niepoprawna wartość stawki '{0}' w urządzeniu fiskalnym (zero techniczne)", _technicalZero));
                        }
                    }
                }

                // From here on a receipt is open on the device.
                result = ReceiptBegin();
                if (result != SUCCESS)
                {
                    throw new Exception(ReadError("ReceiptBegin", result));
                }
                try
                {
                    foreach (var item in receipt.Items)
                    {
                        // Technical-zero items are forced onto the configured rate; other items
                        // look up the rate name by their VAT percent.
                        var ptu = (item.TechnicalZero && !String.IsNullOrEmpty(_technicalZero) ? _technicalZero : vatRates.GetPtu(item.VAT, _technicalZero)) ;
                        // Adds one to the index from GetPtuIdx before passing it as the item's
                        // rate number, so an index of 0 is sent as 1.
                        int ptuidx = vatRates.GetPtuIdx(ptu) + 1;

                        // The name is cut to 40 characters; for technical-zero items GetName keeps
                        // 39 and appends a dot.
                        var name = item.GetName(40);
                        var desc = item.GetDesc(40, 35);

                        // Bits 16 to 23 of the decimal's flags word hold its scale, and byte 2 of
                        // that word is the scale itself, so 1.250m gives 3 and 2m gives 0.
                        var umiejscowienie_przecinka = BitConverter.GetBytes(decimal.GetBits(item.Quantity)[3])[2];
                        // Scales the quantity to an integer with the decimal places sent
                        // separately: 1.250m becomes 1250 with 3 places, while 1.5m becomes 15
                        // with 1, because trailing zeros are kept in the scale.
                        var ilosc = (int)(item.Quantity * (decimal)Math.Pow(10.0f, umiejscowienie_przecinka));

                        // The price is sent in hundredths and truncated, so 12.345 becomes 1234.
                        result = pReceiptItemEx(1, name, ptuidx, 0, ilosc, umiejscowienie_przecinka, item.Unit, (int)(100 * item.Price));
                        if (result != SUCCESS)
                        {
                            throw new Exception("Nieprawidłowy wydruk linii paragonu!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancels the open receipt; the rethrown message is the driver's text when
                    // pReceiptItemEx failed, otherwise the original message, for example from a
                    // rate lookup or a null name.
                    ReceiptCancel();
                    throw new Exception(result != SUCCESS ? ReadError("pReceiptItemEx", result) : ex.Message, ex);
                }

                // The drawer is opened before the receipt is closed, and a drawer failure cancels
                // the whole receipt.
                result = OpenDrawer(1);
                if (result != SUCCESS)
                {
                    ReceiptCancel();
                    throw new Exception(ReadError("OpenDrawer", result));
                }

                // Closes the receipt with 0 for the driver's Disc parameter; a failure still
                // cancels it.
                result = ReceiptEnd(0);
                if (result != SUCCESS)
                {
                    ReceiptCancel();
                    throw new Exception(ReadError("ReceiptEnd", result));
                }

                var number = 0;
                // The return code is not examined; if the driver writes nothing, "0" is returned.
                ReceiptNumber(&number);

                return number.ToString();
            }
            catch (System.Exception ex)
            {
                // Every failure above, including already wrapped ones, is logged and wrapped once
                // more, so callers see this message with the details in the inner exceptions.
                _logger.Error("Receipt method error", ex);

                throw new Exception("Wystąpił błąd podczas operacji drukowania paragonu", ex);
            }
        }

        /// <summary>
        /// Asks the driver to describe the code; if it cannot, falls back to text naming the call,
        /// for example "Method: ReceiptBegin returns 5".
        /// </summary>
        private string ReadError(string methodName, int errorCode)
        {
            StringBuilder buffer = new StringBuilder(255);
            if (pErrMessage(errorCode, buffer) == 0)
            {
                return buffer.ToString();
            }
            return String.Format("Method: {0} returns {1}", methodName, errorCode);
        }
    }
}
