/*
 * Drives a fiscal printer over a serial port with a text command protocol. Public operations build
 * command strings, and SendCommand wraps each one in an ESC 'P' … ESC '\' frame with an optional
 * two-hex-digit XOR checksum. ReceiveCommand then polls the port and has Result.Parse split the
 * reply text into frames of status, command code and data. Initialize must run first, since it
 * alone opens the shared SerialPort; every later call writes to and reads from that one port with
 * no locking, so calls must come one at a time. A single-byte enquiry, ControlCode, returns a
 * status bitmask that LastCommandSuccess polls after commands whose reply is not awaited, and
 * Receipt chains these into a full transaction.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    /// <summary>
    /// Holds one SerialPort for its lifetime. The constructor only configures it; Initialize opens
    /// it and Dispose merely closes it. Public methods log failures and rethrow them wrapped in an
    /// exception with a Polish message, keeping the original as the inner exception.
    /// </summary>
    public class ThermalPrinter : IFiscalPrinter, IDisposable
    {
        private readonly Encoding _encoding;
        /// <summary>
        /// PTU identifier sent for items flagged TechnicalZero. When it is null or empty, flagged
        /// items get no special handling and take their rate from GetPtu like any other item.
        /// </summary>
        private readonly string _technicalZero;
        /// <summary>
        /// A value of 0 gives six VAT slots, with Vat_G always reported as -1. A value of 1
        /// switches the status query to "23#s". Any non-zero value makes seven slots that are read
        /// and written.
        /// </summary>
        private readonly int _savePtuMethod;
        private readonly SerialPort _serialPort;
        private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ThermalPrinter));         

        /// <summary>
        /// Nothing is sent here. ReadTimeout matters for ControlCode, whose ReadByte blocks for the
        /// status byte, while ReceiveCommand reads only what BytesToRead reports.
        /// </summary>
        public ThermalPrinter(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, Handshake handshake, string technicalZero, int savePtuMethod)
        {
            _encoding = new MazoviaEncoding();
            _technicalZero = technicalZero;
            _savePtuMethod = savePtuMethod;

            _serialPort = new SerialPort();
            _serialPort.PortName = portName;
            _serialPort.BaudRate = baudRate;
            _serialPort.DataBits = dataBits;
            _serialPort.StopBits = stopBits;
            _serialPort.Parity = parity;
            _serialPort.ParityReplace = 63;
            _serialPort.ReadTimeout = 5000;
            _serialPort.WriteBufferSize = 4096;
            _serialPort.WriteTimeout = 3000;
            _serialPort.Handshake = handshake;
        }

        public void Dispose()
        {
            // Guarded because Open calls Dispose after each failed attempt, when the port may not
            // be open.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        /// <summary>
        /// Makes three attempts, with i counting 2, 1, 0, so the logged attempt number counts down.
        /// After each failure the port is closed and 300 ms pass; the third failure is rethrown to
        /// Initialize.
        /// </summary>
        private void Open()
        {
            for (int i = 2; i >= 0; i--)
            {
                try
                {
                    _serialPort.Open();
                    break;
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Error opening serial port (attempt: {0})", i), ex);
                    Dispose();
                    Thread.Sleep(300);
                    if (i == 0)
                    {
                        throw ex;
                    }
                }
            }
        }

        #region Drukarka

        /// <summary>
        /// Sends ErrorMode(1) and then reads the version, which also confirms that the device
        /// answers. Any failure closes the port, so a later Initialize starts again from a closed
        /// port.
        /// </summary>
        public string Initialize()
        {
            try
            {
                _logger.Info("Printer initialization");
                Open();
                ErrorMode(1);
                return Version();
            }
            catch (Exception ex)
            {
                _logger.Error("Initialize error", ex);
                Dispose();
                throw new Exception("Wystąpił błąd podczas inicjalizacji urządzenia", ex);
            }
        }

        public DateTime GetCurrentTime()
        {
            try
            {
                // Sent without a checksum but waiting for a reply frame. The data is read as six
                // ';'-separated numbers: two-digit year, month, day, hour, minute and second.
                var data = SendCommand("0#c", false, true).Split(';');
                return new DateTime(int.Parse("20" + data[0]), int.Parse(data[1]), int.Parse(data[2]), int.Parse(data[3]), int.Parse(data[4]), int.Parse(data[5]));
            }
            catch (Exception ex)
            {
                _logger.Error("GetCurrentTime method error", ex);
                throw new Exception("Wystąpił błąd podczas pobierania bieżącej daty", ex);
            }
        }

        public void SetCurrentDateTime(DateTime now)
        {
            try
            {
                // The year is sent as an offset from 2000 and seconds are not sent. No reply is
                // awaited, so only an error frame already present at the first poll makes this
                // fail.
                SendCommand(string.Format("{0};{1};{2};{3};{4};0$c", now.Year - 2000, now.Month, now.Day, now.Hour, now.Minute));
            }
            catch (Exception ex)
            {
                _logger.Error("SetCurrentDateTime method error", ex);
                throw new Exception("Wystąpił błąd podczas ustawiania bieżącej daty", ex);
            }
        }
        #endregion

        #region Logowanie użytkowników
        public void LoginUser(string name, string pointNo, bool print)
        {
            try
            {
                // With print false nothing reaches the printer at all.
                if (print == false)
                    return;
                // The name and point number each end with a carriage return, the text-field
                // separator used by every command in this class.
                SendCommand(string.Format("0#p{0}\r{1}\r", name, pointNo));
            }
            catch (Exception ex)
            {
                _logger.Error("LoginUser method error", ex);
                throw new Exception("Wystąpił błąd podczas logowania kasjera", ex);
            }
        }

        public void LogoutUser(string name, string pointNo)
        {
            try
            {
                SendCommand(string.Format("0#q{0}\r{1}\r", name, pointNo));
            }
            catch (Exception ex)
            {
                _logger.Error("LogoutUser method error", ex);
                throw new Exception("Wystąpił błąd podczas wylogowania kasjera", ex);
            }
        }
        #endregion
        #region Nagłówki

        public IList<Header> GetHeaders()
        {
            try
            {
                // Each reply line is one header. A leading character of byte value 0x0E marks a
                // wide line and is stripped from Description, the reverse of what SetHeaders
                // sends.
                return SendCommand("#u", true, true).Split('\r')
                    .Select((x, i) => new Header
                            {
                                    Wide = x.StartsWith(_encoding.GetString(new byte[] { 0x0E })),
                                    Description = x.StartsWith(_encoding.GetString(new byte[] { 0x0E })) ? x.Substring(1) : x
                            }).ToList();
            }
            catch (Exception ex)
            {
                _logger.Error("GetHeaders method error", ex);
                throw new Exception("Wystąpił błąd podczas pobierania danych nagłówka", ex);
            }
        }

        public void SetHeaders(IList<Header> headers)
        {
            try
            {
                // Limits are at most six lines, 20 characters for a wide line and 40 for a normal
                // one. They are checked before anything is sent, so a rejected set sends nothing
                // to the device.
                if (headers.Count > 6)
                    throw new Exception("Nieprawidłowa ilość nagłówków");

                if (headers.Any(x => x.Description != null && x.Description.Length > (x.Wide ? 20 : 40)))
                    throw new Exception("Nieprawidłowa długość nagłówka");

                // Null or empty descriptions become empty lines and lose the wide marker. A wide
                // "SHOP" followed by a normal "B" gives "0$f", the marker, "SHOP\rB\r" and the
                // closing 0xFF character.
                var h = string.Join("\r", headers.Select(x =>
                        !string.IsNullOrEmpty(x.Description)
                                ? x.Wide
                                        ? string.Format("{0}{1}", _encoding.GetString(new byte[] { 0x0E }), x.Description)
                                        : x.Description
                                : string.Empty));

                SendCommand(string.Format("0$f{0}\r{1}", h, _encoding.GetString(new byte[] { 0xFF })));
            }
            catch (Exception ex)
            {
                _logger.Error("SetHeaders method error", ex);
                throw new Exception("Wystąpił błąd podczas ustawiania danych nagłówka", ex);
            }
        }
        #endregion
        #region Stawki VAT

        public VatRates GetVatRates()
        {
            try
            {
                // Runs the full status query; the status flags are parsed as well and discarded.
                return GetCashInfo().VatRates;
            }
            catch (Exception ex)
            {
                _logger.Error("GetVatRates method error", ex);
                throw new Exception("Wystąpił błąd podczas pobierania stawek VAT", ex);
            }
        }

        public PrinterStatus GetStatus()
        {
            try
            {
                // Same query as GetVatRates, returning its first four fields as flags. ControlCode
                // gives the same four flags from a single byte without a framed reply.
                return GetCashInfo().Status;
            }
            catch (Exception ex)
            {
                _logger.Error("GetVatRates method error", ex);
                throw new Exception("Wystąpił błąd podczas pobierania stawek VAT", ex);
            }  
        }

        /// <summary>
        /// Splits the status record on both ';' and '/', so flags and rates share one index space:
        /// fields 0–3 are flags and rates start at field 9. count estimates the number of rates
        /// from the fields beyond the first 13. With 27 fields it is (27-13)/2 = 7, so Vat_A–Vat_G
        /// come from fields 9–15. With 25 fields it is 6, and Vat_G stays null unless
        /// _savePtuMethod is 0.
        /// </summary>
        private CashInfo GetCashInfo()
        {
            string message = null;
            try
            {
                // _savePtuMethod 1 prefixes the query with 23; every other value sends plain "#s".
                // The query is checksummed and waits for a reply.
                message = SendCommand(_savePtuMethod == 1 ? "23#s" : "#s", true, true);
                var fields = message.Split(';', '/');
                var count = Math.Max(0, (fields.Length - 13) / 2);

                // Maps a raw rate field: 100 becomes -1 and 101 becomes null, the inverse of
                // SetVatRates' encoding. A missing or unparsable field also gives null.
                Func<string[], int, decimal?> vatrates = (x, i) =>
                {
                    if (i >= x.Length)
                        return null;

                    var rate = ParseDecimal(x[i]);
                    if (rate == 100)
                        return -1;
                    if (rate == 101)
                        return null;
                    return rate;
                };

                // With _savePtuMethod 0, Vat_G is -1 whatever the device reports, the same value
                // that code 100 produces.
                return new CashInfo
                {
                    Status = new PrinterStatus
                    {
                        LastCommandSuccess = fields.Length != 0 && fields[0] == "0",
                        FiscalMode = fields.Length > 1 && fields[1] == "1",
                        TransactionMode = fields.Length > 2 && fields[2] == "1",
                        LastTransactionSuccess = fields.Length > 3 && fields[3] == "1"
                    },
                    VatRates = new VatRates
                    {
                        Vat_A = count > 0 ? vatrates(fields, 9) : null,
                        Vat_B = count > 1 ? vatrates(fields, 10) : null,
                        Vat_C = count > 2 ? vatrates(fields, 11) : null,
                        Vat_D = count > 3 ? vatrates(fields, 12) : null,
                        Vat_E = count > 4 ? vatrates(fields, 13) : null,
                        Vat_F = count > 5 ? vatrates(fields, 14) : null,
                        Vat_G = _savePtuMethod != 0 ? (count > 6 ? vatrates(fields, 15) : null) : (decimal?)-1
                    }
                };
            }
            catch (Exception ex)
            {
                // The raw reply is logged with the error so a malformed record can be inspected;
                // message stays null when SendCommand itself failed.
                _logger.Error(string.Format("GetCashInfo method error - result: {0}", message), ex);
                throw new Exception("Wystąpił błąd podczas pobierania informacji kasowych", ex);
            }
        }

        /// <summary>
        /// Builds a date from three consecutive fields starting at idx, the first being a two-digit
        /// year. Too few fields or a non-numeric field gives DateTime.MinValue, while numbers out
        /// of range still throw from the DateTime constructor.
        /// </summary>
        private DateTime ParseDate(string[] data, int idx)
        {
            int year, month, day;
            if (data.Length > idx + 2 && int.TryParse("20" + data[idx], out year) && int.TryParse(data[idx + 1], out month) && int.TryParse(data[idx + 2], out day))
            {
                return new DateTime(year, month, day);
            }

            return DateTime.MinValue;
        }

        private decimal? ParseDecimal(string data)
        {
            decimal dec;

            // Tries the invariant culture first after turning ',' into '.', so "8,00" and "8.00"
            // both give 8. A value that fails is retried with the current culture before null is
            // returned.
            if (decimal.TryParse(data.Replace(',', '.'), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out dec))
                return dec;

            if (decimal.TryParse(data, out dec))
                return dec;

            return null;
        }

        private int? ParseInteger(string data)
        {
            int i;

            // Parses with the current culture and returns null instead of throwing.
            if (int.TryParse(data, out i))
                return i;

            return null;
        }

        public void SetVatRates(VatRates rates)
        {
            try
            {
                // Encodes each slot the way GetCashInfo decodes it: null as "101", any negative
                // value as "100", and other values with two decimals and '.'. The count prefix is
                // the number of slots. Rates 23, 8, 5, 0, -1 and null with _savePtuMethod 0 give
                // "6$p23.00/8.00/5.00/0.00/100/101/".
                var vats = rates.ToList(_savePtuMethod == 0 ? 6 : 7).Select(x => x.HasValue ? x.Value < 0 ? "100" : x.Value.ToString("N2", NumberFormatInfo.InvariantInfo) : "101");
                SendCommand(string.Format("{0}$p{1}/", vats.Count(), string.Join("/", vats)));
            }
            catch (Exception ex)
            {
                _logger.Error("SetVatRate method error", ex);
                throw new Exception("Wystąpił błąd podczas ustawiania stawek VAT", ex);
            }
        }
        #endregion
        #region Raporty
        public void CashDailyReport()
        {
            try
            {
                // No reply is awaited and no control-byte check follows, so only an error frame
                // seen by ReceiveCommand makes this fail; CashStateReport behaves the same way.
                SendCommand("0#r");
            }
            catch (Exception ex)
            {
                _logger.Error("CashDailyReport method error", ex);
                throw new Exception("Wystąpił błąd podczas wysłania żądania dziennego raportu kasowego", ex);
            }
        }

        public void CashPeriodicalReport(DateTime from, DateTime to, ReportType type)
        {
            try
            {
                // Sends both dates as year-offset;month;day triples, followed by ReportType as its
                // integer value.
                SendCommand(string.Format("{0};{1};{2};{3};{4};{5};{6}#o", from.Year - 2000, from.Month, from.Day, to.Year - 2000, to.Month, to.Day, (int)type));
            }
            catch (Exception ex)
            {
                _logger.Error("CashPeriodicalReport method error", ex);
                throw new Exception("Wystąpił błąd podczas wysłania żądania okresowego raportu kasowego", ex);
            }
        }

        public void CashStateReport()
        {
            try
            {
                SendCommand("0#t");
            }
            catch (Exception ex)
            {
                _logger.Error("CashStateReport method error", ex);
                throw new Exception("Wystąpił błąd podczas wysłania żądania raportu stanu", ex);
            }
        }
        #endregion

        /// <summary>
        /// Every check against the device's VAT table runs before the transaction is opened, so a
        /// missing rate fails without starting a receipt. After "$h", line and closing failures
        /// send "0$e" themselves, and the outer catch sends it again only if ControlCode still
        /// shows transaction mode.
        /// </summary>
        public string Receipt(Core.Gui.FiscalPrinter.Receipt receipt)
        {
            try
            {
                var cashInfo = GetCashInfo();
                // Each distinct item VAT must have a PTU in the current table. GetPtu is given no
                // fallback here, so a null or empty answer stops the receipt.
                foreach (var vat in receipt.Items.Select(x => x.VAT).Distinct())
                {
                    if (string.IsNullOrEmpty(cashInfo.VatRates.GetPtu(vat, null)))
                        throw new Exception(string.Format("Brak zdefiniowanej stawki VAT {0}% w urządzeniu fiskalnym", vat));
                }

                // The technical-zero rate is checked only when it is configured and at least one
                // item uses it. It must exist and must not be above zero, so a -1 from code 100
                // passes.
                if (!string.IsNullOrEmpty(_technicalZero))
                {
                    if (receipt.Items.Any(x => x.TechnicalZero))
                    {
                        var rate = cashInfo.VatRates.GetVatRate(_technicalZero);
                        if (rate.HasValue == false)
                            throw new Exception(string.Format("Brak zdefiniowanej stawki '{0}' w urządzeniu fiskalnym (zero techniczne)", _technicalZero));

                        if (rate.Value > 0)
                            throw new Exception(string.Format("Niepoprawna wartość stawki '{0}' w urządzeniu fiskalnym (zero techniczne)", _technicalZero));
                    }
                }

                // The item count opens the transaction. The reply is not awaited, so success is
                // read from the control byte.
                SendCommand(string.Format("{0}$h", receipt.Items.Count()));
                if (!LastCommandSuccess()) throw new Exception("Nieprawidłowe rozpoczęcie transakcji");

                int lineNo = 1;
                foreach (var item in receipt.Items)
                {
                    // Flagged items use the configured technical-zero PTU; other items look theirs
                    // up with _technicalZero as GetPtu's second argument.
                    var ptu = item.TechnicalZero && !string.IsNullOrEmpty(_technicalZero) ? _technicalZero : cashInfo.VatRates.GetPtu(item.VAT, _technicalZero);
                    var name = item.GetName(40);
                    var desc = item.GetDesc(40, 35);
                    if (desc != null)
                        SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "{0};0;0;1$l{1}\r{2:0.00}\r{3}/{4:0.00}/{5:0.00}/0/{6}\r", lineNo++, name, item.Quantity, ptu, item.Price,
                            item.Total, desc));
                    else
                        SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "{0}$l{1}\r{2:0.00}\r{3}/{4:0.00}/{5:0.00}/", lineNo++, name, item.Quantity, ptu, item.Price, item.Total));

                    // Checked after every line, so the first rejected line ends the receipt before
                    // any later line is sent.
                    if (!LastCommandSuccess())
                    {
                        SendCommand("0$e"); //error
                        throw new Exception("Nieprawidłowy wydruk linii paragonu!");
                    }
                }

                // Closing sends the login code, the contract number as an extra field with the
                // extra ";1;0" parameters when present, a 0.00 field and the total. For example,
                // pos 3, user "AB12" and total 12.5 give "1;0$e3AB\r0.00/12.50/".
                if (string.IsNullOrEmpty(receipt.ContractNo))
                    SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "1;0$e{0}\r0.00/{1:0.00}/", LoginCode(receipt.Pos, receipt.User), receipt.Total));
                else
                    SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "1;0;1;0$e{0}\r{1}\r0.00/{2:0.00}/", LoginCode(receipt.Pos, receipt.User), receipt.ContractNo, receipt.Total));

                if (!LastCommandSuccess())
                {
                    SendCommand("0$e"); //error
                    throw new Exception("Nieprawidłowe zakończenie transakcji");
                }

                // The receipt is already closed at this point. A failure reading its number is
                // therefore logged and returns null instead of reaching the outer catch, which
                // would try to cancel it and report the receipt as failed.
                try
                {
                    var receiptNo = SendCommand("50#s", true, true);
                    // Drops the first character of the reply data; the receipt number is the text
                    // before the first '/'.
                    return receiptNo == null ? null : receiptNo.Substring(1).Split('/').FirstOrDefault();
                }
                catch(Exception ex)
                {
                    _logger.Error("Błąd podczas pobierania numeru paragonu", ex);
                    return null;
                }                
            }
            catch (Exception ex)
            {
                _logger.Error("Receipt method error", ex);
                try
                {
                    // Cancels only while the printer reports transaction mode, so a failure before
                    // "$h" succeeded does not send a cancel. Errors from the cancel itself are
                    // only logged; the original exception is the one wrapped.
                    if (ControlCode().TransactionMode)
                        SendCommand("0$e"); //error
                }
                catch (Exception cancelEx)
                {
                    _logger.Error("Receipt cancel error", cancelEx);
                }
                throw new Exception("Wystąpił błąd podczas operacji drukowania paragonu", ex);
            }
        }

        /// <summary>
        /// Builds the position number followed by the first two characters of the user: pos 3 and
        /// "AB12" give "3AB". A null user, or one shorter than two characters (Substring throws),
        /// gives "???".
        /// </summary>
        private string LoginCode(int pos, string user)
        {
            try
            {
                if (user != null)
                    return string.Format("{0}{1}", pos, user.Substring(0, 2));
                return "???";
            }
            catch (Exception ex)
            {
                _logger.Error("Error login code", ex);
                return "???";
            }
        }

        public void RemoveCash(decimal amount)
        {
            try
            {
                // The amount goes with two decimals and '.', so 150.5 becomes "0#d150.50/". As in
                // AddCash, success comes from the control byte because no reply is awaited.
                SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "0#d{0:0.00}/", amount));
                if (!LastCommandSuccess()) throw new Exception("Nieprawidłowa odpowiedź urządzenia");
            }
            catch (Exception ex)
            {
                _logger.Error("RemoveCash method error", ex);
                throw new Exception("Wystąpił błąd podczas operacji wypłaty kasy", ex);
            }
        }

        public void AddCash(decimal amount)
        {
            try
            {
                SendCommand(string.Format(NumberFormatInfo.InvariantInfo, "0#i{0:0.00}/", amount));
                if (!LastCommandSuccess()) throw new Exception("Nieprawidłowa odpowiedź urządzenia");
            }
            catch (Exception ex)
            {
                _logger.Error("AddCash method error", ex);
                throw new Exception("Wystąpił błąd podczas operacji wpłaty do kasy", ex);
            }
        }

        /// <summary>
        /// Frames the command as bytes 0x1B 0x50, the encoded command, the optional checksum and
        /// 0x1B 0x5C, the same start and end markers that Result.Parse looks for in replies. The
        /// checksum covers only the encoded command bytes, not the markers. Every command is logged
        /// at Warn level before it is written.
        /// </summary>
        private string SendCommand(string commandString, bool crc = true, bool waitForResult = false)
        {
            try
            {
                _logger.Warn(commandString);
                var sendBuffor = new List<byte>();
                sendBuffor.Add(0x1B);
                sendBuffor.Add(0x50);
                var commandBytes = _encoding.GetBytes(commandString);
                sendBuffor.AddRange(commandBytes);
                if (crc)
                    sendBuffor.AddRange(_encoding.GetBytes(Result.Crc(commandBytes)));
                sendBuffor.Add(0x1B);
                sendBuffor.Add(0x5C);
                var data = sendBuffor.ToArray();
                // Write throws a TimeoutException if the data cannot go out within the 3 s
                // WriteTimeout.
                _serialPort.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("SendCommand error - sended: {0}", commandString), ex);
                throw;
            }

            // Reading happens outside this try, so write failures and read failures are each
            // logged once, with the command text.
            return ReceiveCommand(commandString, waitForResult);
        }

        /// <summary>
        /// Waits 100 ms, then polls every 100 ms, appending whatever has arrived and reparsing the
        /// whole text. The do-while runs 51 times (repCnt checked from 50 down to 0), about 5.2 s
        /// in total, and then carries on with whatever frames the last parse found, possibly none,
        /// which returns an empty string. With waitForResult false, an empty buffer at the first
        /// poll already ends the loop.
        /// </summary>
        private string ReceiveCommand(string commandString, bool waitForResult)
        {
            string receivedString = string.Empty;
            try
            {
                Thread.Sleep(100);

                var repCnt = 50;
                var result = new List<Result>();

                do
                {
                    Thread.Sleep(100);

                    // Reads only what is already buffered, so this loop never waits on
                    // ReadTimeout.
                    var data = new byte[_serialPort.BytesToRead];
                    if (data.Length > 0)
                    {
                        var len = _serialPort.Read(data, 0, data.Length);
                        receivedString += _encoding.GetString(data, 0, len);
                        _logger.Warn(receivedString);
                    }

                    if (Result.Parse(receivedString, result, !waitForResult))
                        break;
                }
                while (repCnt-- > 0);

                var resultString = string.Empty;
                // Any failed frame throws with its status and description. Among successful
                // frames, the last one that is not #Z supplies the returned data, so a #Z
                // acknowledgement never replaces a data reply.
                foreach (var r in result)
                {
                    if (r.IsSuccessed == false)
                        throw new Exception(string.Format("Błąd wykonania operacji: {0}. Kod błędu: {1} Opis: {2}", r.Command, r.Status, r.GetErrorDescription()));

                    if (r.Command != "#Z")
                        resultString = r.Data;
                }

                return resultString;
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("ReceiveResult error - sended: {0} received: {1}", commandString, receivedString), ex);
                throw;
            }
        }

        /// <summary>
        /// Makes up to three control-byte polls and returns true on the first one with the
        /// last-command bit set. Exceptions, such as a ReadByte timeout, are logged and count as a
        /// failed poll.
        /// </summary>
        private bool LastCommandSuccess()
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (ControlCode().LastCommandSuccess)
                        return true;
                }
                catch (Exception ex)
                {
                    _logger.Error("LastCommandSuccess error", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the single byte 0x05 outside the framing and reads one status byte after 200 ms.
        /// Bit 1 means last transaction OK, 2 transaction mode, 4 last command OK and 8 fiscal
        /// mode, so 0x06 means a transaction is open and the last command was accepted. ReadByte
        /// blocks up to the 5 s ReadTimeout and throws when it expires.
        /// </summary>
        private PrinterStatus ControlCode()
        {
            var buffor = new byte[1] { 0x05 };
            _serialPort.Write(buffor, 0, buffor.Length);
            Thread.Sleep(200);
            var result = _serialPort.ReadByte();

            return new PrinterStatus
            {
                LastTransactionSuccess = (result & 1) == 1,
                TransactionMode = (result & 2) == 2,
                LastCommandSuccess = (result & 4) == 4,
                FiscalMode = (result & 8) == 8 
            };
        }

        /// <summary>
        /// Sent without a checksum and waits for a frame. An empty version means no usable answer
        /// arrived, which is what makes Initialize fail on a silent device.
        /// </summary>
        private string Version()
        {
            try
            {
                var version = SendCommand("#v", false, true);
                if (string.IsNullOrEmpty(version))
                    throw new Exception("Urządzenie nie zwróciło wersji");
                return version;
            }
            catch (Exception ex)
            {
                _logger.Error("Version error", ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the mode number before "#e"; Initialize uses mode 1.
        /// </summary>
        private void ErrorMode(int mode)
        {
            try
            {
                SendCommand(string.Format("{0}#e", mode));
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("ErrorMode error - mode: {0}", mode), ex);
                throw;
            }
        }

        /// <summary>
        /// Represents one reply frame: the text between the start and end markers, split into
        /// status (the characters before the first '#' or '$'), a two-character command, data and,
        /// for most commands, a trailing two-hex-digit checksum.
        /// </summary>
        private class Result
        {
            public Result(string source, int start, int end)
            {
                // end is the index of the closing ESC, so Source excludes both markers. The last
                // two characters are compared with Crc over everything before them. Data skips the
                // first three characters (a one-character status plus command) and, when verified,
                // the two checksum characters: "1#Sxyz" followed by two checksum characters gives
                // "xyz".
                Source = source.Substring(start, end - start);
                var idx = Source.IndexOfAny(new[] { '#', '$' });
                // A frame with no '#' or '$' cannot be split, and the exception aborts the whole
                // Parse call.
                if (idx == -1) throw new Exception("Nieprawidłowa składania odpowiedzi");

                Status = Source.Substring(0, idx);
                Command = Source.Substring(idx, 2);

                if (VerifyCrc)
                {
                    var crc = source.Substring(end - 2, 2);
                    var calcCrc = Crc(new MazoviaEncoding().GetBytes(source.Substring(start, end - start - 2)));
                    if (crc != calcCrc)
                        throw new Exception("Nieprawidłowa suma kontrolna odpowiedzi urządzenia");
                }

                Data = Source.Substring(3, Source.Length - (VerifyCrc ? 5 : 3));
            }

            public string Source { get; private set; }
            public string Status { get; private set; }
            public string Command { get; private set; }
            public string Data { get; private set; }

            private class CommandInfo
            {
                public bool Crc { get; set; }
                public char Success { get; set; }
            }

            /// <summary>
            /// XORs every byte into a start value of 0xFF and prints two uppercase hex digits. "0#"
            /// (0x30, 0x23) gives 0xFF^0x30 = 0xCF, then 0xCF^0x23 = 0xEC, so "EC". Empty input
            /// gives "FF".
            /// </summary>
            static public string Crc(byte[] data)
            {
                byte crc = 0xff;
                foreach (var b in data)
                {
                    crc ^= b;
                }

                return crc.ToString("X2");
            }

            public override string ToString()
            {
                return Source;
            }

            /// <summary>
            /// Rescans the whole buffer on every call and clears results first, so no frame is
            /// counted twice. b0 holds the previous character: 'P' after ESC starts a frame and '\'
            /// after ESC closes it. Without acceptEmpty, having no complete frame yet returns
            /// false. Otherwise the result is true unless a frame is open but not closed; end is
            /// reset right after each frame, so this depends on start alone.
            /// </summary>
            public static bool Parse(string data, IList<Result> results, bool acceptEmpty)
            {
                results.Clear();

                int start = 0;
                int end = 0;
                char b0 = '\0';
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] == 'P' && b0 == 0x1B)
                        start = i + 1;
                    else if (data[i] == '\\' && b0 == 0x1B)
                    {
                        end = i - 1;

                        results.Add(new Result(data, start, end));
                        start = end = 0;
                    }

                    b0 = data.ElementAt(i);
                }

                if (!acceptEmpty && results.Any() == false)
                    return false;

                return start <= 0 || end != 0;
            }

            /// <summary>
            /// polecenia bez sumy kontrolnej: #Z, #R, #C, #E oraz #X ze statusem 1
            /// </summary>
            public bool VerifyCrc
            {
                // Depends on both Command and Status, so the constructor can use it only after
                // setting them.
                get { return !(new[] { "#Z", "#R", "#C", "#E" }.Contains(Command) || (Command == "#X" && Status == "1")); }
            }

            /// <summary>
            /// Success codes differ by command: #Z succeeds on status "0", #X always counts as
            /// success, and every other command needs status "1".
            /// </summary>
            public bool IsSuccessed
            {
                get
                {
                    switch (Command)
                    {
                        case "#Z":
                            return Status == "0";
                        case "#X":
                            return true;
                        default:
                            return Status == "1";
                    }
                }
            }

            /// <summary>
            /// Maps failure status codes to the device's descriptions for ReceiveCommand's
            /// exception message; unknown codes give an empty string.
            /// </summary>
            public string GetErrorDescription()
            {
                switch (Status)
                {
                    case "1":
                        return "Nie zainicjalizowany zegar RTC";
                    case "2":
                        return "Błąd bajtu kontrolnego";
                    case "3":
                        return "Zła ilość parametrów";
                    case "4":
                        return "Błąd danych";
                    case "5":
                        return "Błąd wykonania (zapisu) do zegara RTC lub błąd odczytu zegara RTC";
                    case "6":
                        return "Błąd odczytu totalizerów-Błąd operacji z pamięcią fiskalną, Przekroczona liczba zmian stawek (30), Przekroczona liczba zmian waluty ewidencyjnej (400).";
                    case "7":
                        return "Data wcześniejsza od daty ostatniego zapisu w pamięci fiskalnej (wykonanie raportu dobowego lub programowanie stawek PTU niemożliwe !)";
                    case "8":
                        return "Błąd operacji - niezerowe totalizery !";
                    case "9":
                        return "Błąd operacji I/O (np. nie usunięta zwora serwisowa) -Błąd operacji I/O (nie przesłana baza towarowa z aplikacji)";
                    case "11":
                        return "Błąd programowania stawek PTU (zła liczba stawek, lub niepoprawne wartości stawek).";
                    case "12":
                        return "Błędny nagłówek, zbyt długi lub pusty (zawiera np. same spacje). -Brak nagłówka przy programowaniu stawek PTU";
                    case "13":
                        return "Próba fiskalizacji urządzenia w trybie fiskalnym";
                    case "16":
                        return "Błędna nazwa (pusta lub za długa)";
                    case "17":
                        return "Błędne oznaczenie ilości (puste lub za długie)";
                    case "18":
                        return "Błędne oznaczenie stawki PTU (lub brak), próba sprzedaży w stawce nieaktywnej lub próba sprzedaży towaru zablokowanego";
                    case "19":
                        return "Błąd wartości CENA (syntaktyka, zakres, brak lub zakończenie transakcji z rabatem/ narzutem przekraczającym sprzedaż minimalną/ maksymalną)";
                    case "20":
                        return "Błąd wartości BRUTTO lub RABAT (syntaktyka, zakres lub brak), -Błąd niespełnienia warunku ilość x cena = brutto -Przy rabacie kwotowym uwzględnienie rabatu nie może prowadzić do ujemnego wyniku, niespełnienie powyższego daje błąd #20";
                    case "21":
                        return "Sekwencja odebrana przez drukarkę przy wyłączonym trybie transakcji lub przy obrocie opakowaniami,";
                    case "22":
                        return "-Błąd operacji STORNO (w wyniku wykonania tej operacji suma w danej grupie podatkowej wychodzi ujemna) lub błąd operacji z rabatem np. wartość towaru po uwzględnieniu rabatu wychodzi ujemna. Występuje również przy storno opakowania";
                    case "23":
                        return "zakończenie transakcji bez sprzedaży";
                    case "25":
                        return "Błędny kod terminala/ kasjera (zła długość lub format) lub błędna treść dodatkowych linii";
                    case "26":
                        return "Błąd kwoty 'WPŁATA' (syntaktyka; jeżeli różnica WPŁATA-TOTAL <0 to napisy 'gotówka', 'reszta' nie będą drukowane !), 'KAUCJA_POBRANA' przesłana w LBTRXEND nie jest zgodna z sumą wartości otrzymanych w sekwencjach LBDSPDEP -Błąd pola kwota_PLN w obsłudze form płatności";
                    case "27":
                        return "Błędna suma całkowita TOTAL lub błędna kwota RABAT";
                    case "28":
                        return "Przepełnienie totalizera (max. 99 999 999,99 dla jednej grupy podatkowej)";
                    case "29":
                        return "Żądanie zakończenia (pozytywnego !) trybu transakcji, w momencie kiedy nie został on jeszcze włączony";
                    case "30":
                        return "Błąd kwoty WPŁATA lub WYPŁATA (syntaktyka)";
                    case "33":
                        return "Błąd napisu <zmiana> lub <kasjer> lub <numer> lub <kaucja> (np. za długi lub zawierający błędne znaki)";
                    case "34":
                        return "Błąd jednej z kwot lub pozostałych napisów";
                    case "35":
                        return "Zerowy stan totalizerów";
                    case "36":
                        return "Już istnieje zapis o tej dacie";
                    case "37":
                        return "Operacja przerwana z klawiatury (przed rozpoczęciem drukowania)";
                    case "38":
                        return "Błąd nazwy";
                    case "39":
                        return "Błąd oznaczenia PTU";
                    case "40":
                        return "Brak nagłówka w pamięci RAM -Ten błąd pojawia się także w przypadku wystąpienia błędu blokującego tryb fiskalny";
                    case "41":
                        return "Błąd napisu <numer_kasy> (za długi lub zawierający błędne znaki)";
                    case "42":
                        return "Błąd napisu <numer_kasjera>";
                    case "43":
                        return "Błąd napisu <numer_par>";
                    case "44":
                        return "Błąd napisu <kontrahent>";
                    case "45":
                        return "Błąd napisu <terminal>";
                    case "46":
                        return "Błąd napisu <nazwa_karty>";
                    case "47":
                        return "Błąd napisu <numer_karty>";
                    case "48":
                        return "Błąd napisu <data_m>";
                    case "49":
                        return "Błąd napisu <data_r>";
                    case "50":
                        return "Błąd napisu <kod_autoryz>";
                    case "51":
                        return "Błąd wartości <kwota>";
                    case "82":
                        return "Przekroczona liczba programowania kodów autoryzacyjnych przez RS -Niedozwolony rozkaz w bieżącym stanie urządzenia -Minął czas pracy kasy, sprzedaż zablokowana";
                    case "83":
                        return "Zła wartość kaucji przesłanej w $z";
                    case "84":
                        return "Przekroczona liczba wysłanych napisów na wyświetlacz -Przekroczony limit wystawionych faktur VAT";
                    case "85":
                        return "Nie zaprogramowano stawek VAT";
                    case "90":
                        return "Operacja tylko z kaucjami - nie można wysłać towarów";
                    case "91":
                        return "Była wysłana forma płatności - nie można wysłać towarów -Błąd w zakończeniu transakcji związany z formami płatności";
                    case "92":
                        return "Przepełnienie bazy towarowej";
                    case "93":
                        return "Błąd anulowania formy płatności";
                    case "94":
                        return "Przekroczenie maksymalnej kwoty sprzedaży";
                    case "95":
                        return "Próba ponownego rozpoczęcia transakcji (drukarka w trybie transakcji)";
                    case "96":
                        return "Przekroczony limit czasu na wydruk paragonu (20 minut)";
                    case "97":
                        return "Blokada sprzedaży z powodu słabego akumulatora";
                    case "98":
                        return "Blokada sprzedaży z powodu założonej zwory serwisowej";
                    case "99":
                        return "Niedozwolony rozkaz w trakcie wystawiania faktury lub rozkaz związany z fakturą w trybie paragonu.";
                    case "110":
                        return "Brak miejsca w pamięci podręcznej kopii elektronicznej";
                    case "111":
                        return "Dane z pamięci podręcznej kopii nieprzeniesione na nośnik";
                    case "112":
                        return "Drukarka nie jest gotowa, spróbuj ponownie";
                    case "113":
                        return "Waluta ewidencyjna była już zmieniona po ostatnim raporcie dobowym, -Blokada sprzedaży z powodu nieudanej próby automatycznej zmiany waluty,";
                    case "150":
                        return "Usługa o podanym identyfikatorze nie jest uruchomiona,";
                    case "255":
                        return "Nierozpoznana komenda";

                }
                    return string.Empty;
            }
       }
    }
}
