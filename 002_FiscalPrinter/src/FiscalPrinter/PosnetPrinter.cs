/*
 * Implements IFiscalPrinter over one serial port. Each public operation creates a frame object for
 * one printer command and passes it to Process, which writes the request and blocks in
 * ReceiveCommand until that same frame recognises a complete reply; the operation then reads the
 * parsed values back from the frame. Initialize must run first, because it is the only method here
 * that opens the port, and Dispose closes it. Each public method logs a failure and rethrows it
 * wrapped in a new Exception with a user-facing message, keeping the original as the inner
 * exception.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Ellenia.Core.Services.Model;
using System.Linq;
using Ellenia.Core.Services;
using System.Collections.Generic;
using log4net;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class PosnetPrinter : IFiscalPrinter
    {
        private readonly SerialPort _serialPort;

        private ILog _logger = LogManager.GetLogger(typeof(PosnetPrinter));

        /// <summary>
        /// Letter of the VAT slot used for technical-zero items; when it is null or empty, Receipt
        /// skips the technical-zero handling.
        /// </summary>
        private readonly string _technicalZero;

        public PosnetPrinter(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, Handshake handshake, string technicalZero)
        {
            _technicalZero = technicalZero;
            // Reads wait up to 5 s and writes up to 3 s; a byte with a parity error is replaced by
            // 63, the question mark character.
            _serialPort = new SerialPort
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = dataBits,
                StopBits = stopBits,
                Parity = parity,
                ParityReplace = 63,
                ReadTimeout = 5000,
                WriteBufferSize = 4096,
                WriteTimeout = 3000,
                Handshake = handshake
            };
        }

        #region Interface implementation
        /// <summary>
        /// Only closes the port, so a later Initialize can open it again; it also resets the port
        /// after a failed open or initialization.
        /// </summary>
        public void Dispose()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        /// <summary>
        /// Tries up to three times (attempt 2, 1, 0), closing the port and waiting 300 ms after
        /// each failure; the third failure is rethrown to Initialize.
        /// </summary>
        private void Open()
        {
            for (int attempt = 2; attempt >= 0; attempt--)
            {
                try
                {
                    _serialPort.Open();
                    break;
                }
                catch (Exception e)
                {
                    _logger.Error($"Error opening serial port (attempt: {attempt})", e);
                    this.Dispose();
                    Thread.Sleep(300);

                    if (attempt == 0)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the port and asks the printer to identify itself, returning the name it reports;
        /// on any failure the port is closed again before the error is wrapped.
        /// </summary>
        public string Initialize()
        {
            try
            {
                _logger.Info("Printer initialization");
                this.Open();
                var response = this.Process(new Sid());
                return response.Name;
            }
            catch (Exception e)
            {
                _logger.Error("Initialize error", e);
                this.Dispose();
                throw new Exception("Wystąpił błąd podczas inicjalizacji urządzenia", e);
            }
        }

        public DateTime GetCurrentTime()
        {
            try
            {
                var response = this.Process(new Rtcget());
                return response.Date;
            }
            catch (Exception e)
            {
                _logger.Error("GetCurrentTime method error", e);
                throw new Exception("Wystąpił błąd podczas pobierania bieżącej daty", e);
            }
        }

        public void SetCurrentDateTime(DateTime now)
        {
            try
            {
                this.Process(new Rtcset(now));
            }
            catch (Exception e)
            {
                _logger.Error("SetCurrentDateTime method error", e);
                throw new Exception("Wystąpił błąd podczas ustawiania bieżącej daty", e);
            }
        }

        public void LoginUser(string name, string pointNo, bool print)
        {
            try
            {
                this.Process(new Login(name, pointNo, print));
            }
            catch (Exception e)
            {
                _logger.Error("LoginUser method error", e);
                throw new Exception("Wystąpił błąd podczas logowania kasjera", e);
            }
        }

        public void LogoutUser(string name, string pointNo)
        {
            try
            {
                this.Process(new Logout(name, pointNo));
            }
            catch (Exception e)
            {
                _logger.Error("LogoutUser method error", e);
                throw new Exception("Wystąpił błąd podczas wylogowania kasjera", e);
            }
        }

        public IList<Header> GetHeaders()
        {
            try
            {
                var response = this.Process(new Hdrget());
                return response.Header;
            }
            catch (Exception e)
            {
                _logger.Error("GetHeaders method error", e);
                throw new Exception("Wystąpił błąd podczas pobierania danych nagłówka", e);
            }
        }

        public void SetHeaders(IList<Header> headers)
        {
            try
            {
                // Allows at most six header lines, and a description of at most 20 characters on
                // wide lines or 40 otherwise. These checks throw inside the try, so they also
                // reach the caller wrapped.
                if (headers.Count > 6)
                {
                    throw new Exception("Nieprawidłowa ilość nagłówków");
                }

                if (headers.Any(x => x.Description != null && x.Description.Length > (x.Wide ? 20 : 40)))
                {
                    throw new Exception("Nieprawidłowa długość nagłówka");
                }

                this.Process(new Hdrset(headers));
            }
            catch (Exception e)
            {
                _logger.Error("SetHeaders method error", e);
                throw new Exception("Wystąpił błąd podczas ustawiania danych nagłówka", e);
            }
        }

        /// <summary>
        /// TransactionMode is reported as true only when the printer returns 0 for it.
        /// </summary>
        public PrinterStatus GetStatus()
        {
            try
            {
                var response = this.Process(new Scomm());
                return new PrinterStatus
                {
                    FiscalMode = response.FiscalMode,
                    TransactionMode = response.TransactionMode == 0
                };
            }
            catch (Exception e)
            {
                _logger.Error("GetStatus method error", e);
                throw new Exception("Wystąpił błąd podczas pobierania statusu drukarki", e);
            }
        }

        public VatRates GetVatRates()
        {
            try
            {
                var response = this.Process(new Vatget());
                return response.Rates;
            }
            catch (Exception e)
            {
                _logger.Error("GetVatRates method error", e);
                throw new Exception("Wystąpił błąd podczas pobierania stawek VAT", e);
            }
        }

        public void SetVatRates(VatRates rates)
        {
            try
            {
                this.Process(new Vatset(rates));
            }
            catch (Exception e)
            {
                _logger.Error("SetVatRate method error", e);
                throw new Exception("Wystąpił błąd podczas ustawiania stawek VAT", e);
            }
        }

        public void CashDailyReport()
        {
            try
            {
                this.Process(new Dailyrep());
            }
            catch (Exception e)
            {
                _logger.Error("CashDailyReport method error", e);
                throw new Exception("Wystąpił błąd podczas wysłania żądania dziennego raportu kasowego", e);
            }
        }

        /// <summary>
        /// Periodical types send a report for the from–to range and monthly types pass only from.
        /// The Summary variants set the frame's flag to true, and any other ReportType sends
        /// nothing.
        /// </summary>
        public void CashPeriodicalReport(DateTime from, DateTime to, ReportType type)
        {
            try
            {
                switch (type)
                {
                    case ReportType.PeriodicalState:
                    case ReportType.PeriodicalSummary:
                        this.Process(new Periodicrepbydates(from, to, type == ReportType.PeriodicalSummary));
                        break;
                    case ReportType.MonthlyState:
                    case ReportType.MonthlySummary:
                        this.Process(new Monthlyrep(from, type == ReportType.MonthlySummary));
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("CashDailyReport method error", e);
                throw new Exception("Wystąpił błąd podczas wysłania żądania dziennego raportu kasowego", e);
            }
        }

        public void CashStateReport()
        {
            try
            {
                this.Process(new Cashstaterep());
            }
            catch (Exception e)
            {
                _logger.Error("CashStateReport method error", e);
                throw new Exception("Wystąpił błąd podczas wysłania żądania raportu stanu", e);
            }
        }

        public void AddCash(decimal amount)
        {
            try
            {
                this.Process(new Cash(amount, true));
            }
            catch (Exception e)
            {
                _logger.Error("AddCash method error", e);
                throw new Exception("Wystąpił błąd podczas operacji wpłaty do kasy", e);
            }
        }

        public void RemoveCash(decimal amount)
        {
            try
            {
                this.Process(new Cash(amount, false));
            }
            catch (Exception e)
            {
                _logger.Error("RemoveCash method error", e);
                throw new Exception("Wystąpił błąd podczas operacji wypłaty kasy", e);
            }
        }

        /// <summary>
        /// Prints a sales receipt and returns its number, or null when the receipt printed but its
        /// number could not be read.
        /// </summary>
        public string Receipt(Receipt receipt)
        {
            try
            {
                // Rates are read from the device on each call, and each distinct VAT rate among
                // the items must match one of its slots before anything is printed.
                var response = this.Process(new Vatget());
                var vatrates = response.Rates;

                foreach (var item in receipt.Items.Select(x => x.VAT).Distinct())
                {
                    if (string.IsNullOrEmpty(vatrates.GetPtu(item)))
                    {
                        throw new Exception($"Brak zdefiniowanej stawki VAT {item}% w urządzeniu fiskalnym");
                    }
                }

                // When a slot is configured and some item is flagged as technical zero, that slot
                // must exist on the device and hold a rate of 0.
                if (!string.IsNullOrEmpty(_technicalZero))
                {
                    if (receipt.Items.Any(x => x.TechnicalZero))
                    {
                        var technicalZeroRate = vatrates.GetVatRate(_technicalZero);
                        if (technicalZeroRate == null)
                        {
                            throw new Exception($"Brak zdefiniowanej stawki '{_technicalZero}' w urządzeniu fiskalnym (zero techniczne)");
                        }

                        if (technicalZeroRate != 0)
                        {
                            throw new Exception($"Niepoprawna wartość stawki '{_technicalZero}' w urządzeniu fiskalnym (zero techniczne)");
                        }
                    }
                }

                // Starts the transaction; no cancel is sent if this fails, since no line has been
                // sent yet.
                try
                {
                    this.Process(new Trinit(false));
                }
                catch (Exception e)
                {
                    throw new Exception("Nieprawidłowe rozpoczęcie transakcji", e);
                }

                try
                {
                    foreach (var item in receipt.Items)
                    {
                        // A flagged item goes to the configured slot. Other items get the first
                        // slot with their rate, preferring one other than the technical-zero slot:
                        // with A at 23, E at 0 and G configured at 0, a normal 0% item uses E and
                        // a flagged item uses G.
                        var vat = item.TechnicalZero && !string.IsNullOrEmpty(_technicalZero)
                            ? _technicalZero
                            : vatrates.GetPtu(item.VAT, _technicalZero);

                        // The slot letter becomes its position, A as 0 up to G as 6, which is what
                        // Dbchkplu and Trline receive. A Blocked reply from Dbchkplu aborts the
                        // receipt, and the message names the item and the printer's VAT
                        // description.
                        var vatId = vatrates.GetPtuIdx(vat);
                        var name = item.GetName(40);
                        var plu = this.Process(new Dbchkplu(vatId, name));

                        if (plu.Blocked)
                        {
                            throw new Exception($"Blokada sprzedaży towaru! Towar o nazwie: '{name}' był już sprzedany w innej stawce VAT ({plu.VatDesc}).");
                        }

                        this.Process(new Trline(item, vatId));
                    }
                }
                catch (Exception e)
                {
                    this.Process(new Trcancel());
                    throw new Exception("Nieprawidłowy wydruk linii paragonu!", e);
                }

                // A contract number changes how the transaction ends: Trend gets false instead of
                // true, and the number is then sent as a footer line through Trftrln and closed
                // with Trftrend.
                var isContractNo = !string.IsNullOrEmpty(receipt.ContractNo);

                try
                {
                    this.Process(new Trend(receipt.Total, !isContractNo));
                }
                catch (Exception e)
                {
                    this.Process(new Trcancel());
                    throw new Exception("Nieprawidłowe zakończenie transakcji!", e);
                }

                if (isContractNo)
                {
                    this.Process(new Trftrln(25, receipt.ContractNo));
                    this.Process(new Trftrend());
                }

                // The receipt has already been printed at this point, so a failure reading its
                // number is only logged, and null is returned instead of an error.
                try
                {
                    return this.Process(new Scnt()).ReceiptNo;
                }
                catch (Exception e)
                {
                    _logger.Error("Błąd podczas pobierania numeru paragonu", e);
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Receipt method error", e);
                throw new Exception("Wystąpił błąd podczas operacji drukowania paragonu", e);
            }
        }
        #endregion

        /// <summary>
        /// Sends one frame and returns that same instance once ReceiveCommand has filled it with
        /// the reply, so callers read results from the frame they passed in. The port must already
        /// be open; a write failure is logged with the frame and rethrown unchanged.
        /// </summary>
        private T Process<T>(T frame) where T : PosnetFrame
        {
            try
            {
                _logger.Info(frame);
                var data = frame.GetRequest();
                _serialPort.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                _logger.Error(frame, e);
                throw;
            }

            ReceiveCommand(frame);
            return frame;
        }

        /// <summary>
        /// Polls the port every 100 ms, appending whatever bytes have arrived and offering the
        /// whole accumulated buffer to the frame until SetResponse reports a complete reply. The
        /// loop runs 51 times, since retry is tested at 50 down to 0, which gives about 5.1 s of
        /// sleeping before it gives up. On any failure the received bytes are logged in hex before
        /// rethrowing.
        /// </summary>
        private void ReceiveCommand<T>(T frame) where T : PosnetFrame
        {
            var bytes = new byte[0];

            try
            {
                int retry = 50;
                do
                {
                    Thread.Sleep(100);

                    // BytesToRead is sampled once per pass; bytes that arrive after this are read
                    // on the next pass.
                    var buffer = new byte[_serialPort.BytesToRead];
                    if (buffer.Length > 0)
                    {
                        // Only the n bytes actually read are appended, because Read may return
                        // fewer than requested.
                        var n = _serialPort.Read(buffer, 0, buffer.Length);
                        bytes = bytes.Concat(buffer.Take(n)).ToArray();

                        if (frame.SetResponse(bytes))
                        {
                            return;
                        }
                    }
                } while (retry-- > 0);

                throw new Exception("Błąd odpowiedzi z urządzenia.");
            }
            catch (Exception e)
            {
                _logger.Error($"ReceiveCommand error: {string.Join(" ", bytes.Select(x => $"{x:X2}"))}", e);
                throw;
            }
        }
    }
}
