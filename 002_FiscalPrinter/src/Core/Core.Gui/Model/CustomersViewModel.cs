/*
 * Drives the customer list screen. Rows are filtered by CustomersFilterModel and loaded lazily
 * through a data loader. Below the list sits a set of detail pages that follow the selected row.
 * The toolbar offers add, edit, state change, delete or anonymize, print, CSV/XML export and XML
 * import. Each action that touches a customer first checks PersonalDataAccess for the selected id,
 * shows a message and stops when access is denied, and refreshes the list after a change succeeds.
 * BuildItems must run before printing the list, because OnPrint reads the loader it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Gui.Collections;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Model.Customers;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Gui.Reports;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;
using Ellenia.Core.Services.Model.Security;
using Microsoft.Win32;
using System.IO;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

namespace Ellenia.Core.Gui.Model
{
    public class CustomersViewModel : FilteredListViewModel<CustomersFilterModel, CustomerView>
    {
        private ICoreCustomerService _customerService;
        protected IDataViewLoader _customerLoader;
        /// <summary>
        /// Passed on to the customer edit dialogs so they can read settings when they need them.
        /// </summary>
        private System.Func<CoreSettings> _getSettings;

        public CustomersViewModel(bool hasLoans, System.Func<CoreSettings> getSettings)
        {
            _customerService = ServiceLocator.GetService<ICoreCustomerService>();
            _getSettings = getSettings;
            // Fixes the loan flag on the filter for the whole life of this list. It is also read
            // by the import command's condition.
            Filter.HasLoans = hasLoans;

            // Setting Details through the property also picks the first visible page as the
            // current page.
            Details = new List<ICustomerDetailsViewModel>()
				{
                    new CustomerDetailsViewModel(),
                    new CustomerSourceOfIncomeViewModel() 
                };
        }

        /// <summary>
        /// Disabled-state predicates differ by command. Edit, state change, delete, print-one and
        /// export-one require a selected row. Print-list, CSV and XML export require only that the
        /// list has items. Add and import need neither. Import is also bound to the condition
        /// !Filter.HasLoans.
        /// </summary>
        protected override IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            IList<ModuleCommand> commands = mcBuilder
                .AddNewCommand(new DelegateCommand(OnAddNewCustomer), Resources.CMD_CUSTOMERS_ADD, Resources.CMD_CUSTOMERS_ADD_TOOLTIP, "110", "add.png", Key.Insert)
                .AddNewCommand(new DelegateCommand(OnEditCustomer, IsSelectedItem), Resources.CMD_CUSTOMERS_EDIT, Resources.CMD_CUSTOMERS_EDIT_TOOLTIP, "110", "edit.png", Key.Enter)
                .AddNewCommand(new DelegateCommand(OnChangeCustomerState, IsSelectedItem), Resources.CMD_CUSTOMERS_CHANGE_STATE, Resources.CMD_CUSTOMERS_CHANGE_STATE_TOOLTIP, "125", "set.png")
                .AddNewCommand(new DelegateCommand(OnDeleteCustomer, IsSelectedItem), Resources.CMD_CUSTOMERS_DEL, Resources.CMD_CUSTOMERS_DEL_TOOLTIP, "120", "delete.png")
                .AddNewGroup(Resources.CMD_CUSTOMERS_PRINT, Resources.CMD_CUSTOMERS_PRINT_TOOLTIP, "130", "print.png",
                    new ModuleCommand(Resources.CMD_CUSTOMERS_PRINT_ITEMS, "print.png",
                                        new DelegateCommand(OnPrint, ContainsItems)),
                    new ModuleCommand(Resources.CMD_CUSTOMERS_PRINT_ITEM, "print.png",
                                        new DelegateCommand(OnPrintItem, IsSelectedItem)))
                .AddNewGroup(Resources.CMD_CUSTOMERS_EXPORT, Resources.CMD_CUSTOMERS_EXPORT_TOOLTIP, "140", "export.png",
                    new ModuleCommand(Resources.CMD_CUSTOMERS_EXPORT_CSV, "export.png",
                                        new DelegateCommand(OnExport, ContainsItems)),
                    new ModuleCommand(Resources.CMD_CUSTOMERS_EXPORT_XML, "export.png",
                                        new DelegateCommand(OnExportXml, ContainsItems)),
                    new ModuleCommand(Resources.CMD_CUSTOMERS_EXPORT_ITEM_XML, "export.png",
                                        new DelegateCommand(OnExportItemXml, IsSelectedItem)))
                .AddNewCommand(new DelegateCommand(OnImportXml), Resources.CMD_CUSTOMERS_IMPORT_XML, Resources.CMD_CUSTOMERS_IMPORT_XML_TOOLTIP, "144", "import.png", Key.F10, () => !Filter.HasLoans)
                .AddSeparator()
                .ToList();

            // Appends the commands offered by detail pages. Pages that return null, such as the
            // source-of-income page, contribute nothing.
            foreach (ModuleCommand mc in Details.Where(x => x.Commands != null).SelectMany(x => x.Commands))
            {
                commands.Add(mc);
            }
            return commands;
        }

        /// <summary>
        /// Keeps the loader in a field so OnPrint can later read all rows through the same loader.
        /// Rows are sorted by Name, ascending.
        /// </summary>
        protected override IList<CustomerView> BuildItems()
        {
            _customerLoader = _customerService.GetDataLoader(typeof(CustomerView));
            _customerLoader.SetSort(Order.Asc("Name"));
            return new VirtualizingCollection<CustomerView>(_customerLoader);
        }

        protected override void RefreshItems()
        {
            base.RefreshItems();
        }

        #region Details

        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            RefreshDetails();
        }

        /// <summary>
        /// Only the page currently shown is reloaded. The other pages catch up when CurrentPage
        /// switches to them. No selection is sent as id 0.
        /// </summary>
        private void RefreshDetails()
        {
            int idCustomer = SelectedItem != null ? SelectedItem.Id : 0;
            if (CurrentPage != null)
            {
                CurrentPage.SetCustomer(idCustomer);
            }
        }

        private IList<ICustomerDetailsViewModel> _details;

        public IList<ICustomerDetailsViewModel> Details
        {
            get { return _details; }
            set
            {
                SetProperty(ref _details, value, () => Details);
                // Writes the field directly, so the initial page choice neither reloads details
                // nor refreshes command states.
                _currentPage = value.FirstOrDefault(x => x.Visible);
            }
        }

        private ICustomerDetailsViewModel _currentPage;

        public ICustomerDetailsViewModel CurrentPage
        {
            get
            {
                return _currentPage;
            }
            // Switching pages loads the newly shown page with the current selection. It then
            // re-evaluates the command states.
            set
            {
                SetProperty(ref _currentPage, value, () => CurrentPage);
                RefreshDetails();
                RefreshCommandsState();
            }
        }

        #endregion

        #region Edycja / nowy klient
        /// <summary>
        /// The list is reloaded only when the dialog reports success.
        /// </summary>
        public void OnAddNewCustomer()
        {
            var newCustomer = new CustomerUpdateViewModel("", _getSettings);

            if (newCustomer.Show())
            {
                RefreshItems();
            }
        }

        public void OnEditCustomer()
        {
            // Guards each single-customer action. The selection guard on the command ensures
            // SelectedItem is set here.
            if (!PersonalDataAccess.IsAuthorized(SelectedItem.Id))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            // The dialog edits the full Customer entity from the service, not the CustomerView
            // row.
            var updateCustomer = new CustomerUpdateViewModel(_customerService.GetCustomer(SelectedItem.Id), _getSettings);

            if (updateCustomer.Show())
            {
                RefreshItems();
            }
        }
        #endregion

        #region Usuwanie / anonimizowanie klienta
        
        /// <summary>
        /// Customers the service refuses to delete are offered anonymization instead, after a
        /// warning that it cannot be undone. Otherwise the user is asked for plain confirmation
        /// before deletion. The list refreshes only after an operation runs.
        /// </summary>
        public void OnDeleteCustomer()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem.Id))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            if (!_customerService.CanDeleteCustomer(SelectedItem.Id))
            {
                if (MessageBox.ShowQuestion("Wybrana osoba posiada zarejestrowane umowy lub faktury sprzedaży. \nNie można usunąć jej danych, ale można je zanonimizować.\nOperacja anonimizacji jest nieodracalna, po jej wykonaniu dane klienta staną się nieczytelne. Operacja anonimizacji nie będzie miała wpływu na wystawione dokumenty (faktury i umowy), dla których wymagalność danych klienta określona jest przez przepisy prawne.\n\nCzy na pewno chcesz zanonimizować dane klienta?", true, false))
                {
                    _customerService.AnonimizeCustomer(SelectedItem.Id);
                    RefreshItems();
                }
            }
            else if (MessageBox.ShowQuestion("Czy na pewno chcesz usunąć dane wybranej osoby?", false, false))
            {
                _customerService.DeleteCustomer(SelectedItem.Id);
                RefreshItems();
            }
        }
        #endregion

        #region Zmiana stanu klienta
        /// <summary>
        /// CustomerChangeStateViewModel.Show receives the id directly and returns whether a change
        /// was made.
        /// </summary>
        public void OnChangeCustomerState()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem.Id))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            var changeState = new CustomerChangeStateViewModel();

            if (changeState.Show(SelectedItem.Id))
            {
                RefreshItems();
            }
        }

        #endregion

        #region Wydruki
        /// <summary>
        /// Wydruk z listy
        /// </summary>
        public virtual void OnPrint()
        {
            // List-level actions need no selection, so with no row selected the check receives id
            // 0.
            if (!PersonalDataAccess.IsAuthorized(SelectedItem?.Id ?? 0))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            // Prints every row the list's loader yields, together with the filter's current
            // description.
            ReportViewer.DoPrintout(
               "Czy na pewno chcesz wydrukować listę klientów?",
               viewer => viewer.AddTableCodes(new CustomerCodes().GetTableCodes(_customerLoader.GetDataItems<CustomerView>(), false), Filter.CriterionDescription).Generate("Klienci"));
        }

        /// <summary>
        /// Wydruk pojedyńczego klienta
        /// </summary>
        public virtual void OnPrintItem()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem.Id))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            ReportViewer.DoPrintout(
                "Czy na pewno chcesz wydrukować dane wybranego klienta?", 
                viewer => viewer.AddPlainCodes(new CustomerCodes().GetItemCodes(SelectedItem)).Generate("Klienci - dane klienta"));
        }
        #endregion

        #region Eksport
        /// <summary>
        /// Eksport listy klientów do pliku csv
        /// </summary>
        public void OnExport()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem?.Id ?? 0))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            DoExport("Klienci");
        }

        /// <summary>
        /// Exports full Customer entities, not list rows, using the same criteria as the current
        /// filter.
        /// </summary>
        private void OnExportXml()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem?.Id ?? 0))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }
            // Building the criteria also runs the filter's personal-data authorization step.
            var criterions = Filter.BuildCriterions();
            // Stops the export when any SimpleExpression among the criteria targets Address.
            if (criterions.OfType<SimpleExpression>().Any(x => x.PropertyName == "Address"))
            {
                MessageBox.ShowMessage("Opcja importu danych XML z użyciem filtru 'Adres' jest niedostępna.", false);
                return;
            }
            
            DoExport("Klienci", ".xml", (file, xslt) =>
            {
                // Uses a separate Customer loader so the XML holds entities, filtered the same way
                // as the list.
                IDataViewLoader loader = _customerService.GetDataLoader(typeof(Customer));
                loader.SetFilter(criterions);
            
                var customers = loader.GetDataItems<Customer>();
                var serializer = new XmlSerializer(typeof(List<Customer>));
                using (var sw = new StreamWriter(file))
                {
                    serializer.Serialize(sw, customers);
                }
            });
        }

        /// <summary>
        /// Serializes a single Customer from the service under its own root element, not a one-item
        /// list.
        /// </summary>
        private void OnExportItemXml()
        {
            if (!PersonalDataAccess.IsAuthorized(SelectedItem.Id))
            {
                MessageBox.ShowMessage(Resources.CUSTOMERS_NO_ACCESS_TO_PERSONAL_DATA, true);
                return;
            }

            DoExport("Klienci - dane klienta", ".xml", (file, xslt) =>
            {
                Customer customer = _customerService.GetCustomer(SelectedItem.Id);
                customer.Giodo = null; //xml generuje się za dlugo

                var serializer = new XmlSerializer(typeof(Customer));
                using (var sw = new StreamWriter(file))
                {
                    serializer.Serialize(sw, customer);
                }
            });
        }

        /// <summary>
        /// Reads a List&lt;Customer&gt; XML file and passes it to the service. Any failure in the
        /// dialog, read, parse or import is shown as an import error.
        /// </summary>
        private void OnImportXml()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = Folders.ExportsPath,
                    DefaultExt = ".xml",
                    Filter = "Pliki importu klientów (*.xml)|*.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    IDataViewLoader loader = _customerService.GetDataLoader(typeof(Customer));
                    // Asks for confirmation only when customers already exist. Declining returns
                    // before anything is read or refreshed.
                    if (loader.GetDataCount() > 0)
                    {
                        if (!MessageBox.ShowQuestion(Resources.CUSTOMERS_IMPORT_XML_CONFIRMATION, true, true))
                        {
                            return;
                        }
                    }

                    // Keeps the wait cursor for the duration of the read and import.
                    using (new Helpers.OverrideCursor(Cursors.Wait))
                    {
                        var serializer = new XmlSerializer(typeof(List<Customer>));
                        // The reader prohibits DTDs and has no resolver, so a document type
                        // declaration fails the read instead of being processed.
                        using (var fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            IList<Customer> customers = (List<Customer>)serializer.Deserialize(reader);
                            _customerService.ImportData(customers);
                        }
                    }

                    // Runs only after a file was chosen and imported without an exception.
                    RefreshItems();
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(Resources.CUSTOMERS_IMPORT_XML_ERROR, ex);
            }
        }
        #endregion

        /// <summary>
        /// Compares by reference with the current page.
        /// </summary>
        public bool IsActive(ICustomerDetailsViewModel page)
        {
            return CurrentPage == page;
        }

        /// <summary>
        /// The reset must come first, or it would clear the PESEL just set. Applying then runs the
        /// search, including the filter's personal-data authorization step.
        /// </summary>
        public void FilterByPesel(string pesel)
        {
            OnResetFilter();
            this.Filter.Pesel = pesel;
            this.OnApplyFilter();
        }
    }
}
