/*
 * Builds small .docx templates in a temporary folder, runs them through ReportGenerator, and reads
 * the resulting bytes back with the Open XML SDK to check the text. Plain codes come from a
 * dictionary of code name to value. Table codes come from a DataSet whose tables expand template
 * rows. The shipped templates are read from the Szablony folder next to the test binaries.
 * MergeDocuments is checked for whether a page-break paragraph lands between the joined documents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Ellenia.Core.Gui.Reports;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Customers;
using Xunit;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;

namespace Ellenia.Core.Gui.Tests
{
    public class ReportGeneratorTests : IDisposable
    {
        /// <summary>
        /// The "N" Guid gives each instance its own folder. xUnit creates one instance per test, so
        /// the constructor and Dispose bracket every test and runs never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ellenia-reports-" + Guid.NewGuid().ToString("N"));

        public ReportGeneratorTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete also removes every docx the test wrote into the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Each string becomes its own run, so a test can split one code across runs the way Word
        /// does.
        /// </summary>
        private static Paragraph P(params string[] runs) => new Paragraph(runs.Select(x => new Run(new Text(x))));

        private static TableRow Row(params string[] cells) => new TableRow(cells.Select(x => new TableCell(P(x))));

        /// <summary>
        /// Disposing the WordprocessingDocument at the end of the using block writes the package to
        /// disk. The path is returned only after that, so callers read a complete file.
        /// </summary>
        private string CreateDocx(string name, params OpenXmlElement[] content)
        {
            var path = Path.Combine(_dir, name);
            using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                document.AddMainDocumentPart().Document = new Document(new Body(content));
            return path;
        }

        /// <summary>
        /// Opens the bytes read-only from memory and returns the main body, so output is checked
        /// without writing it to disk.
        /// </summary>
        private static Body ReadBody(byte[] data) => WordprocessingDocument.Open(new MemoryStream(data), false).MainDocumentPart.Document.Body;

        /// <summary>
        /// CustomerView is filled through its private _name and _pesel fields by reflection. If
        /// either field is renamed, GetField returns null and the call throws a
        /// NullReferenceException.
        /// </summary>
        private static CustomerView Customer(string name, string pesel)
        {
            var customer = new CustomerView();
            typeof(CustomerView).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(customer, name);
            typeof(CustomerView).GetField("_pesel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(customer, pesel);
            return customer;
        }

        [Fact]
        public void GetWordReport_FillsPlainCodesAndExpandsTableRows()
        {
            // kod podzielony przez Word na dwa przebiegi, kod bez wartości, tabela z wierszem wzorcowym
            var template = CreateDocx("Klienci.docx",
                P("Firma: {firma_", "nazwa}"),
                P("{lista_opis}{lista_tytul}"),
                new Table(Row("Nazwisko, imię", "PESEL"), Row("{kli_nazwa}", "{kli_pesel}")));
            // The GlobalCodes entries are copied into a new dictionary so the list description can
            // be added. {lista_tytul} gets no value, and the assertion expects it to vanish from
            // the output.
            var plainCodes = new Dictionary<string, object>(new GlobalCodes().GetItemCodes(new Company { Name = "Lombard Złoty Róg" }))
            {
                { "lista_opis", "Nazwisko: Kowal*" }
            };
            var tableCodes = new DataSet();
            // Two customers, the second with a null PESEL, should yield two filled rows under the
            // header, with the null shown as an empty cell.
            tableCodes.Tables.Add(new CustomerCodes().GetTableCodes(new[] { Customer("Kowalski Jan", "80010112345"), Customer("Kowalska Ewa", null) }, false));

            var data = ReportGenerator.GetWordReport(template, tableCodes, plainCodes, false);

            var body = ReadBody(data);
            // Expects the code split over two runs to be rejoined and filled, and the second
            // paragraph to keep only the description.
            Assert.Equal(new[] { "Firma: Lombard Złoty Róg", "Nazwisko: Kowal*" }, body.Elements<Paragraph>().Select(x => x.InnerText));
            Assert.Equal(new[] { "Nazwisko, imię|PESEL", "Kowalski Jan|80010112345", "Kowalska Ewa|" },
                body.Descendants<TableRow>().Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))));
        }

        [Fact]
        public void ShippedCustomerTemplates_ListRowPerCustomer_ItemFilled()
        {
            // The templates must be copied into the output directory under Szablony for these
            // paths to resolve.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Szablony");
            var tableCodes = new DataSet();
            tableCodes.Tables.Add(new CustomerCodes().GetTableCodes(new[] { Customer("Kowalski Jan", "80010112345"), Customer("Nowak Anna", "85020254321") }, false));
            var plainCodes = new Dictionary<string, object>(new GlobalCodes().GetItemCodes(new Company { Name = "Lombard Złoty Róg" })) { { "lista_opis", "Nazwisko: Kowal*" } };

            var list = ReadBody(ReportGenerator.GetWordReport(Path.Combine(folder, ReportViewer.CUSTOMERS + ".docx"), tableCodes, plainCodes, false));
            // One header row plus one row per customer gives 1 + 2 = 3.
            Assert.Equal(3, list.Descendants<TableRow>().Count());
            Assert.Contains(list.Descendants<TableRow>(), r => r.InnerText.Contains("Nowak Anna") && r.InnerText.Contains("85020254321"));
            Assert.Contains("Nazwisko: Kowal*", list.InnerText);
            // A remaining "{" would mean a code in the shipped template was neither filled nor
            // removed.
            Assert.DoesNotContain("{", list.InnerText);

            // The item template gets an empty DataSet because it is filled only from the plain
            // codes of CustomerCodes.GetItemCodes.
            var item = ReadBody(ReportGenerator.GetWordReport(Path.Combine(folder, ReportViewer.CUSTOMERS_ITEM + ".docx"), new DataSet(),
                new Dictionary<string, object>(new CustomerCodes().GetItemCodes(Customer("Kowalski Jan", "80010112345"))), false));
            Assert.Contains("Kowalski Jan", item.InnerText);
            Assert.DoesNotContain("{", item.InnerText);
        }

        [Theory]
        [InlineData(true, "Pierwszy|<podział strony>|Drugi|dokument")]
        [InlineData(false, "Pierwszy|Drugi|dokument")]
        public void MergeDocuments_JoinsDocumentsWithPageBreak(bool pageBreak, string expected)
        {
            var merged = Path.Combine(_dir, "merged.docx");

            // The first entry's PageBreak decides whether a break separates it from the second.
            // The expected strings show no break after the last document even though its flag is
            // true.
            ReportGenerator.MergeDocuments(new List<DocData>
            {
                new DocData { Bytes = File.ReadAllBytes(CreateDocx("a.docx", P("Pierwszy"))), PageBreak = pageBreak },
                new DocData { Bytes = File.ReadAllBytes(CreateDocx("b.docx", P("Drugi"), P("dokument"))), PageBreak = true }
            }, merged);

            // Any paragraph holding a page-type Break is turned into a marker, so the joined
            // string shows where the break landed, e.g. true gives "Pierwszy|<podział
            // strony>|Drugi|dokument".
            var paragraphs = ReadBody(File.ReadAllBytes(merged)).Elements<Paragraph>()
                .Select(x => x.Descendants<Break>().Any(b => b.Type?.Value == BreakValues.Page) ? "<podział strony>" : x.InnerText);
            Assert.Equal(expected, string.Join("|", paragraphs));
        }
    }
}
