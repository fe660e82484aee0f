/*
 * Defines the device-independent printer contract the application calls, together with the data
 * objects passed through it. A printer is obtained as this interface, driven through clock,
 * cashier, VAT, report and receipt operations, and disposed when done. A Receipt bundles its items
 * with a point-of-sale number, user and optional contract number, and both receipt and item totals
 * are computed on each read from quantity and price rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public interface IFiscalPrinter : IDisposable
    {
        string Initialize();

        DateTime GetCurrentTime();

        void SetCurrentDateTime(DateTime now);

        void LoginUser(string name, string pointNo, bool print);

        void LogoutUser(string name, string pointNo);

        IList<Header> GetHeaders();

        void SetHeaders(IList<Header> headers);

        PrinterStatus GetStatus();

        void SetVatRates(VatRates rates);

        VatRates GetVatRates();

        void CashDailyReport();

        void CashPeriodicalReport(DateTime from, DateTime to, ReportType type);

        void CashStateReport();

        void AddCash(decimal amount);

        void RemoveCash(decimal amount);

        string Receipt(Receipt receipt);
    }

    public class CashInfo
    {
        public PrinterStatus Status { get; set; }

        public VatRates VatRates { get; set; }
    }

    public class Header
    {
        public bool Wide { get; set; }

        public bool Bold { get; set; }

        public bool Center { get; set; }

        public bool Underline { get; set; }

        public bool High { get; set; }

        public bool Italic { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// All properties are set once in the constructor and have private setters.
    /// </summary>
    public class Receipt
    {
        public Receipt(IEnumerable<ReceiptItem> items, int pos, string user, string contractNo)
        {
            this.Items = items;
            this.Pos = pos;
            this.User = user;
            this.ContractNo = contractNo;
        }

        public int Pos { get; private set; }

        public string User { get; private set; }

        public string ContractNo { get; private set; }

        /// <summary>
        /// Kept as the sequence passed in, so a lazy sequence is enumerated again each time Items
        /// or Total is read.
        /// </summary>
        public IEnumerable<ReceiptItem> Items { get; private set; }

        /// <summary>
        /// Sums item totals that are each already rounded to two places, so the receipt total is
        /// the sum of rounded lines, not a rounded sum.
        /// </summary>
        public decimal Total
        {
            get
            {
                return Items.Sum(x => x.Total);
            }
        }
    }

    /// <summary>
    /// Price is per unit and VAT is a percent that printer implementations match against the
    /// device's rate table.
    /// </summary>
    public class ReceiptItem
    {
        private string _name;
        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public decimal Quantity { get; set; }

        public string Unit { get; set; }

        public decimal VAT { get; set; }

        public decimal Price { get; set; }

        public bool TechnicalZero { get; set; }

        public decimal Total
        {
            get
            {
                // Rounds midpoints away from zero: quantity 1 at price 0.125 gives 0.13, where
                // banker's rounding would give 0.12.
                return Math.Round(Quantity * Price,2,MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// A technical-zero item reserves one character for a trailing dot, so with nameCount 40
        /// the result is at most 39 characters plus "."; a null Name throws a
        /// NullReferenceException.
        /// </summary>
        public string GetName(int nameCount)
        {
            if (TechnicalZero) nameCount--;
            var name = this.Name.Length > nameCount ? this.Name.Substring(0, nameCount) : this.Name;
            return (!TechnicalZero ? name : name + ".");
        }

        public string GetDesc(int nameCount, int descCount)
        {
            return null;
        }
    }

    public class PrinterStatus
    {
        public bool LastTransactionSuccess { get; set; }

        public bool LastCommandSuccess { get; set; }

        public bool FiscalMode { get; set; }

        public bool TransactionMode { get; set; }
    }
}
