// Stand-in for Spire.Doc (commercial .docx library by e-iceblue), which ReportViewer.Print uses to print a .docx
// directly: new Document(path), PrintDialog, PrintDocument. It loads the document with DocumentFormat.OpenXml and
// prints its paragraphs (table rows as one line, cells separated) as plain text through System.Drawing.Printing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class Document : IDisposable
    {
        // null marks a page break
        private readonly List<string> _lines = new List<string>();
        private PrintDocument _printDocument;
        private int _next;

        /// <summary>
        /// Opens only .docx through DocumentFormat.OpenXml and keeps just body paragraphs and table
        /// rows as plain text; Spire.Doc also loads formats such as .doc and keeps formatting and
        /// images.
        /// </summary>
        public Document(string path)
        {
            using (var document = WordprocessingDocument.Open(path, false))
            {
                foreach (var element in document.MainDocumentPart.Document.Body.Elements())
                {
                    if (element is Table table)
                        _lines.AddRange(table.Descendants<TableRow>().Select(x => string.Join("  |  ", x.Elements<TableCell>().Select(c => c.InnerText))));
                    else if (element is Paragraph paragraph)
                    {
                        if (paragraph.Descendants<Break>().Any(x => x.Type?.Value == BreakValues.Page))
                            _lines.Add(null);
                        _lines.Add(paragraph.InnerText);
                    }
                }
            }
        }

        /// <summary>The dialog whose printer settings the document is printed with.</summary>
        public PrintDialog PrintDialog
        {
            set { value.Document = PrintDocument; }
        }

        public PrintDocument PrintDocument
        {
            get
            {
                if (_printDocument == null)
                {
                    _printDocument = new PrintDocument();
                    _printDocument.BeginPrint += (s, e) => _next = 0;
                    _printDocument.PrintPage += PrintPage;
                }
                return _printDocument;
            }
        }

        /// <summary>
        /// Prints the text lines in one 10-point sans-serif font, unlike Spire.Doc, which renders
        /// the document's own fonts and layout.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            using (var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10))
            {
                float y = e.MarginBounds.Top;
                for (; _next < _lines.Count; _next++)
                {
                    var line = _lines[_next];
                    if (line == null)
                    {
                        if (y > e.MarginBounds.Top)
                        {
                            _next++;
                            break;
                        }
                        continue;
                    }
                    var height = Math.Max(e.Graphics.MeasureString(line, font, e.MarginBounds.Width).Height, font.GetHeight(e.Graphics));
                    if (y + height > e.MarginBounds.Bottom && y > e.MarginBounds.Top)
                        break;
                    e.Graphics.DrawString(line, font, Brushes.Black, new RectangleF(e.MarginBounds.Left, y, e.MarginBounds.Width, height));
                    y += height;
                }
            }
            e.HasMorePages = _next < _lines.Count;
        }

        public void Dispose()
        {
            _printDocument?.Dispose();
        }
    }
}
