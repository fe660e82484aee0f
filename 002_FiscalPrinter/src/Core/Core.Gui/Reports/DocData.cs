namespace Ellenia.Core.Gui.Reports
{
    /// <summary>
    /// Dokument .docx do scalenia przez <see cref="ReportGenerator.MergeDocuments"/>.
    /// </summary>
    public class DocData
    {
        /// <summary>
        /// Raw content of one .docx file to merge.
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        /// Czy po dokumencie wstawić podział strony.
        /// </summary>
        public bool PageBreak { get; set; }
    }
}
