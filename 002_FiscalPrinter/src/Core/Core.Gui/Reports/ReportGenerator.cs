/*
 * Fills .docx templates with code values and merges finished reports into one file. GetWordReport
 * copies the template into memory and expands table rows per data row in the body. It then
 * replaces {name} codes in every paragraph of the body, headers and footers. MergeDocuments starts
 * from the first document's bytes and appends the bodies of the others, bringing their styles and
 * embedded images with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Blip = DocumentFormat.OpenXml.Drawing.Blip;

namespace Ellenia.Core.Gui.Reports
{
    /// <summary>
    /// Generowanie raportów z szablonów .docx. Kod w szablonie to nazwa w nawiasach klamrowych, np. {firma_nazwa},
    /// {lista_tytul}; kody tworzą klasy <see cref="Codes{T}"/> ("prefiks_nazwa"). Kody tabelaryczne: każda DataTable
    /// zbioru (nazwa tabeli = prefiks kodów) wypełnia te wiersze tabel szablonu, które zawierają kod "{prefiks_...";
    /// wiersz jest powielany dla każdego wiersza danych, a sam wiersz wzorcowy usuwany.
    /// </summary>
    public static class ReportGenerator
    {
        /// <summary>
        /// Group 1 is the name without braces; \w+ allows only letters, digits and underscores, so
        /// "{a b}" or "{a-b}" is never treated as a code.
        /// </summary>
        private static readonly Regex _code = new Regex(@"\{(\w+)\}");

        /// <summary>
        /// Wypełnia szablon kodami i zwraca treść dokumentu .docx.
        /// </summary>
        /// <param name="keepUnknownCodes">Czy pozostawić w dokumencie kody bez wartości (false: są usuwane).</param>
        public static byte[] GetWordReport(string templatePath, DataSet tableCodes, Dictionary<string, object> plainCodes, bool keepUnknownCodes)
        {
            // Working in an expandable memory copy leaves the template file unchanged and lets the
            // package grow as text is added.
            using (var stream = new MemoryStream())
            {
                var template = File.ReadAllBytes(templatePath);
                stream.Write(template, 0, template.Length);
                using (var document = WordprocessingDocument.Open(stream, true))
                {
                    var main = document.MainDocumentPart;
                    // Tables go first: FillTable keeps codes it cannot resolve, so plain codes
                    // such as {firma_nazwa} inside a repeated row survive and are filled by the
                    // loop below.
                    foreach (DataTable table in tableCodes.Tables)
                        FillTable(main.Document.Body, table);

                    // Only the main body gets table expansion; headers and footers get plain codes
                    // only.
                    var parts = new OpenXmlPart[] { main }.Concat(main.HeaderParts).Concat(main.FooterParts);
                    foreach (var part in parts)
                    {
                        foreach (var paragraph in part.RootElement.Descendants<Paragraph>())
                            Replace(paragraph, plainCodes, keepUnknownCodes);
                        part.RootElement.Save();
                    }
                }
                // The document is disposed by this point, which writes the package back into the
                // stream before its bytes are read.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Scala dokumenty w jeden plik, wstawiając podział strony po dokumencie z <see cref="DocData.PageBreak"/>.
        /// </summary>
        public static void MergeDocuments(List<DocData> docs, string filePath)
        {
            // An empty list throws here. The first document is used as is and supplies the page
            // setup for the merged file.
            File.WriteAllBytes(filePath, docs[0].Bytes);
            using (var target = WordprocessingDocument.Open(filePath, true))
            {
                var main = target.MainDocumentPart;
                var body = main.Document.Body;
                // Later content goes before the body's last section properties, so that block
                // stays at the end of the body.
                var sectionProperties = body.Elements<SectionProperties>().LastOrDefault();
                for (int i = 0; i < docs.Count; i++)
                {
                    if (i > 0)
                    {
                        using (var stream = new MemoryStream(docs[i].Bytes))
                        using (var source = WordprocessingDocument.Open(stream, false))
                        {
                            CopyStyles(source.MainDocumentPart, main);
                            // Each source's own section properties are skipped, keeping one page
                            // layout from the first document.
                            foreach (var element in source.MainDocumentPart.Document.Body.Elements().Where(x => !(x is SectionProperties)))
                                body.InsertBefore(CopyImages(element.CloneNode(true), source.MainDocumentPart, main), sectionProperties);
                        }
                    }

                    // No break follows the last document: with three documents all flagged, two
                    // breaks are inserted.
                    if (docs[i].PageBreak && i < docs.Count - 1)
                        body.InsertBefore(new Paragraph(new Run(new Break { Type = BreakValues.Page })), sectionProperties);
                }
                main.Document.Save();
            }
        }

        private static void FillTable(Body body, DataTable table)
        {
            // ToList takes a snapshot before rows are inserted and removed. Example: table "kli"
            // matches every row containing "{kli_".
            var rows = body.Descendants<TableRow>().Where(x => x.InnerText.Contains("{" + table.TableName + "_")).ToList();
            foreach (var templateRow in rows)
            {
                foreach (DataRow data in table.Rows)
                {
                    // Column names already carry the prefix, matching the template codes directly.
                    var codes = table.Columns.Cast<DataColumn>().ToDictionary(x => x.ColumnName, x => data[x]);
                    var row = (TableRow)templateRow.CloneNode(true);
                    foreach (var paragraph in row.Descendants<Paragraph>())
                        Replace(paragraph, codes, true);
                    templateRow.InsertBeforeSelf(row);
                }
                // The template row is removed even when the table has no rows, leaving that part
                // of the table empty.
                templateRow.Remove();
            }
        }

        private static void Replace(Paragraph paragraph, IDictionary<string, object> codes, bool keepUnknownCodes)
        {
            // Word can split "{kli_nazwa}" across runs as "{kli_" and "nazwa}", so the paragraph
            // text is joined before matching.
            var texts = paragraph.Descendants<Text>().ToList();
            var text = string.Concat(texts.Select(x => x.Text));
            var result = _code.Replace(text, x => codes.TryGetValue(x.Groups[1].Value, out var value) ? Format(value)
                                                   : keepUnknownCodes ? x.Value : string.Empty);
            // Unchanged paragraphs keep their run formatting. A paragraph without any Text also
            // returns here, since both strings are empty, so texts[0] is never read on an empty
            // list.
            if (result == text)
                return;

            // Word dzieli tekst na przebiegi: całość trafia do pierwszego z nich.
            texts[0].Text = result;
            // Preserve stops leading and trailing spaces in the merged text from being dropped.
            texts[0].Space = SpaceProcessingModeValues.Preserve;
            foreach (var other in texts.Skip(1))
                other.Text = string.Empty;
        }

        private static string Format(object value)
        {
            // A midnight DateTime prints as a short date only; any other time uses the "g" short
            // date and time pattern of the current culture.
            if (value is DateTime date)
                return date.TimeOfDay == TimeSpan.Zero ? date.ToShortDateString() : date.ToString("g");

            return value == DBNull.Value ? string.Empty : Convert.ToString(value);
        }

        private static void CopyStyles(MainDocumentPart source, MainDocumentPart target)
        {
            // If either document lacks a styles part, nothing is copied.
            var styles = target.StyleDefinitionsPart?.Styles;
            if (styles == null || source.StyleDefinitionsPart?.Styles == null)
                return;

            // A style id already in the target keeps the target's definition; only missing ids are
            // appended.
            var ids = new HashSet<string>(styles.Elements<Style>().Select(x => x.StyleId?.Value));
            foreach (var style in source.StyleDefinitionsPart.Styles.Elements<Style>().Where(x => !ids.Contains(x.StyleId?.Value)))
                styles.Append(style.CloneNode(true));
        }

        private static OpenXmlElement CopyImages(OpenXmlElement element, MainDocumentPart source, MainDocumentPart target)
        {
            // Relationship ids belong to a single part, so each embedded image is copied into the
            // target. The element's reference is then rewritten to the new id, and an image used
            // twice is copied twice.
            foreach (var blip in element.Descendants<Blip>().Where(x => x.Embed != null))
            {
                var image = (ImagePart)source.GetPartById(blip.Embed);
                var copy = target.AddImagePart(image.ContentType);
                using (var stream = image.GetStream())
                    copy.FeedData(stream);
                blip.Embed = target.GetIdOfPart(copy);
            }
            return element;
        }
    }
}
