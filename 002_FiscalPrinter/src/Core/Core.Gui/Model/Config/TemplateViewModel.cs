/*
 * Copies a Template's print settings into its own settable properties; editing them later does not
 * change the Template it came from.
 */
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// Szablon wydruku na liście szablonów schematu
    /// </summary>
    public class TemplateViewModel
    {
        public TemplateViewModel(Template template)
        {
            Name = template.Name;
            Copies = template.Copies;
            IsChecked = template.IsChecked;
            CopyPageBreak = template.CopyPageBreak;
            Save = template.Save;
        }

        public string Name { get; set; }

        public int Copies { get; set; }

        public bool IsChecked { get; set; }

        public bool CopyPageBreak { get; set; }

        public bool Save { get; set; }
    }
}
