/*
 * Serves as the shared base for dialogs that edit a scheme: numbering settings, a name and a list
 * of document templates. The constructor copies the scheme's fields into bindable properties and
 * wraps each template in a TemplateViewModel, so edits stay off the Item until OnSaving. Saving
 * writes the fields back, rebuilds Item.Templates from the edited list through Item.NewTemplate,
 * sets the owning company and calls ISchemeService.UpdateScheme. Commands add a .docx template
 * from the two template folders, remove one, or open one in ReportViewer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Reports;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Microsoft.Win32;
using MessageBox = Ellenia.Core.Gui.Model.Base.MessageBox;

namespace Ellenia.Core.Gui.Model.Config
{
    public abstract class SchemeUpdateViewModel<T> : DialogModel<T>, ISchemeUpdateViewModel where T : Scheme
    {
        protected ISchemeService _schemeService;

        public SchemeUpdateViewModel(T item, Window view)
            : base(view)
        {
            _schemeService = ServiceLocator.GetService<ISchemeService>();
            Item = item;
            Name = Item.Name;
            NumberType = Item.NumberType;
            NumberPrefix = Item.NumberPrefix;
            Templates = new ObservableCollection<TemplateViewModel>(item.Templates.Select(x => new TemplateViewModel(x)));
            // An IdCompany of 0 marks a scheme shared by all companies; any other value makes it
            // local to one company.
            IsLocalScheme = item.IdCompany != 0;

            AddTemplateCommand = new DelegateCommand(OnAddTemplate);
            DeleteTemplateCommand = new DelegateCommand(OnDeleteTemplate);
            ShowDocumentCommand = new DelegateCommand(OnShowDocument);
        }

        protected override bool OnValidate(int page)
        {
            Validate(() => Name, x => string.IsNullOrEmpty(x), "Nazwa schematu umowy nie może być pusta");
            return base.OnValidate(page);
        }

        protected override bool OnSaving()
        {
            Item.Name = Name;
            Item.NumberPrefix = NumberPrefix;
            Item.NumberType = NumberType;
            // The template list is cleared and rebuilt in the on-screen order, so removals and
            // reordering in Templates carry over to the scheme.
            Item.Templates.Clear();
            foreach (TemplateViewModel model in Templates)
            {
                var template = Item.NewTemplate(model.Name, model.Copies, model.IsChecked, model.CopyPageBreak, model.Save);
                Item.Templates.Add(template);
            }
            // A local scheme is always reassigned to the logged-in company, whichever company it
            // belonged to before.
            Item.IdCompany = IsLocalScheme ? PrincipalHelper.Identity.Company.Id : 0;

            // Duplicate is passed through to the service together with the current company id and
            // user name.
            _schemeService.UpdateScheme(Item, Duplicate, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
            return true;
        }

        public bool Duplicate { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        private NumberingType? _numberType;
        public NumberingType? NumberType
        {
            get { return _numberType; }
            set { SetProperty(ref _numberType, value, () => NumberType); }
        }

        private string _numberPrefix;
        public string NumberPrefix
        {
            get { return _numberPrefix; }
            set { SetProperty(ref _numberPrefix, value, () => NumberPrefix); }
        }

        private bool _isLocalScheme;
        public bool IsLocalScheme
        {
            get { return _isLocalScheme; }
            set { SetProperty(ref _isLocalScheme, value, () => IsLocalScheme); }
        }

        public bool LocalSchemeVisible
        {
            get
            {
                // Offered only when the license id is positive and the identity's company reports
                // more than one company in total.
                return Core.Services.Model.License.Current.Id > 0 && PrincipalHelper.Identity.Company.TotalCount > 1;
            }
        }

        public ObservableCollection<TemplateViewModel> Templates { get; set; }

        public TemplateViewModel SelectedTemplate { get; set; }

        public IDictionary<NumberingType, string> NumberingTypes
        {
            get
            {
                return new Dictionary<NumberingType, string>
                {
                    { NumberingType.Yearly, "numer/rok" },
                    { NumberingType.Monthly, "numer/miesiąc/rok" },
                };
            }
        }

        #region AddTemplateCommand
        public DelegateCommand AddTemplateCommand { get; private set; }

        private void OnAddTemplate()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = Folders.TemplatesPath;
            dlg.DefaultExt = ".docx";
            dlg.Filter = "Pliki szablonów pism (*.docx)|*.docx";
            dlg.FileOk += (x, y) =>
                {
                    var fi = new FileInfo(dlg.FileName);
                    // FileInfo.Directory.FullName has no trailing separator, so one is added; the
                    // case-insensitive match then works only if the Folders paths end with a
                    // backslash.
                    var directoryPath = fi.Directory.FullName + "\\";
                    if (string.Compare(directoryPath, Folders.TemplatesPath, ignoreCase: true) != 0 && string.Compare(directoryPath, Folders.TemplatesUserPath, ignoreCase: true) != 0)
                    {
                        MessageBox.ShowError("Szablon musi znajdować się w katalogu szablonów standardowych lub w katalogu szablonów użytkownika.");
                        // Cancelling FileOk keeps the file dialog open so another file can be
                        // picked; both checks run and may each show an error.
                        y.Cancel = true;
                    }

                    // Templates are keyed by file name without extension, e.g. "Umowa.docx"
                    // becomes "Umowa", so the same name cannot be added twice.
                    if (Templates.Any(a => a.Name == fi.Name.Replace(fi.Extension, "")))
                    {
                        MessageBox.ShowError("Wybrany szablon znajduje się już na liście szablonów.");
                        y.Cancel = true;
                    }
                };
            bool? ok = dlg.ShowDialog();
            if (ok == true)
            {
                var fi = new FileInfo(dlg.FileName);
                // A new template starts with one copy, checked, with a page break between copies
                // and Save set.
                Templates.Add(new TemplateViewModel(new Template() { Name = fi.Name.Replace(fi.Extension, ""), Copies = 1, IsChecked = true, CopyPageBreak = true, Save = true }));
            }
        }
        #endregion

        #region DeleteTemplateCommand
        public DelegateCommand DeleteTemplateCommand { get; private set; }

        private void OnDeleteTemplate()
        {
            // A parameter that is not a TemplateViewModel is ignored.
            TemplateViewModel template = DeleteTemplateCommand.Parameter as TemplateViewModel;
            if (template != null)
            {
                Templates.Remove(template);
            }
        }
        #endregion

        #region ShowDocumentCommand
        public DelegateCommand ShowDocumentCommand { get; private set; }

        private void OnShowDocument()
        {
            var item = ShowDocumentCommand.Parameter as TemplateViewModel;
            if (item != null)
            {
                // Any failure in resolving the template path or opening the viewer is shown as an
                // error message instead of propagating.
                try
                {
                    var path = ReportViewer.GetTemplatePath(item.Name);
                    ReportViewer viewer = new ReportViewer();
                    viewer.Show(path, false);
                }
                catch (System.Exception e)
                {
                    MessageBox.ShowError("Błąd edycji szablonu", e);
                }
            }
        }
        #endregion
    }
}
