/*
 * Lists company points and offers add, edit and delete commands for them, all of which are usable
 * only while the parent CompanyViewModel reports IsActive(1). Rows come from a virtualizing
 * collection fed by the company service's data loader. Add and edit open a CompanyUpdateViewModel
 * dialog, and delete asks for confirmation first. After any successful change the list is
 * reloaded, and the company for the logged-in identity is read again and passed to the principal's
 * SetPoint so session data matches what was saved. Requests to refresh command state are passed on
 * to the parent so its commands update as well.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Model.Config
{
    public class CompanyPointsViewModel : ListViewModel<Company>
    {
        private readonly ICompanyService _companyService;

        /// <summary>
        /// The owner view supplies the IsActive(1) gate for every command, is refreshed when the
        /// main point is edited, and receives command-state refreshes.
        /// </summary>
        private readonly CompanyViewModel _parentView;

        public CompanyPointsViewModel(CompanyViewModel parentView)
        {
            _companyService = ServiceLocator.GetService<ICompanyService>();
            _parentView = parentView;
            // Stays after both field assignments because BuildItems and BuildCommands read these
            // fields.
            Initialize();
        }

        /// <summary>
        /// Builds three commands in a fluent chain, with Insert, Return and Delete as their keys.
        /// Edit and delete also take IsSelectedItem as their can-execute check, so they are
        /// disabled when nothing is selected.
        /// </summary>
        protected override IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            return mcBuilder.AddNewCommand(new DelegateCommand(OnAddNewPos), 
                                           Resources.CMD_COMPANY_POS_ADD, Resources.CMD_COMPANY_POS_ADD_TOOLTIP, "515", "add.png", Key.Insert,
                                           () => _parentView.IsActive(1))
                            .AddNewCommand(new DelegateCommand(OnEditPos, IsSelectedItem),
                                           Resources.CMD_COMPANY_POS_EDIT, Resources.CMD_COMPANY_POS_EDIT_TOOLTIP, "515", "edit.png", Key.Return,
                                           () => _parentView.IsActive(1))
                            .AddNewCommand(new DelegateCommand(OnDeletePos, IsSelectedItem),
                                           Resources.CMD_COMPANY_POS_DEL, Resources.CMD_COMPANY_POS_DEL_TOOLTIP, "515", "delete.png", Key.Delete,
                                           () => _parentView.IsActive(1)).ToList();
        }

        /// <summary>
        /// Refreshes this list's commands first and then the parent's; the null check lets the
        /// model work without a parent.
        /// </summary>
        public override void RefreshCommandsState()
        {
            base.RefreshCommandsState();

            if (_parentView != null)
            {
                _parentView.RefreshCommandsState();
            }
        }

        /// <summary>
        /// Rows are loaded on demand through the service's loader for the Company type instead of
        /// being fetched in one call.
        /// </summary>
        protected override IList<Company> BuildItems()
        {
            return new Gui.Collections.VirtualizingCollection<Company>(_companyService.GetDataLoader(typeof(Company)));
        }

        public void Refresh()
        {
            RefreshItems();
            SelectedIndex = 0;
        }

        /// <summary>
        /// The new point comes from the service's current company through NewPoint; nothing is
        /// reloaded unless the dialog's Show returns true.
        /// </summary>
        private void OnAddNewPos()
        {
            var point = _companyService.GetCompany().NewPoint();
            var viewModel = new CompanyUpdateViewModel(point);

            if (viewModel.Show())
            {
                RefreshItems();

                // The point variable is reused to hold the company read again for the logged-in
                // identity's company Id, which the principal then takes as its current point.
                point = _companyService.GetCompany(PrincipalHelper.Identity.Company.Id);
                PrincipalHelper.Principal.SetPoint(point);
            }
        }

        /// <summary>
        /// Edits the selected row in place. When that row is the main point, the parent view is
        /// refreshed before the list reloads.
        /// </summary>
        private void OnEditPos()
        {
            var viewModel = new CompanyUpdateViewModel(SelectedItem);

            if (viewModel.Show())
            {
                if (SelectedItem.IsMain)
                {
                    _parentView.Refresh();
                }

                RefreshItems();

                var point = _companyService.GetCompany(PrincipalHelper.Identity.Company.Id);
                PrincipalHelper.Principal.SetPoint(point);
            }
        }

        private void OnDeletePos()
        {
            // Main and current points are refused with a message before any confirmation is asked.
            // Any exception from the service calls is shown in an error box and does not
            // propagate.
            try
            {
                if(SelectedItem.IsMain)
                {
                    MessageBox.ShowMessage("Główny punkt obsługi klienta nie może zostać usunięty.", false);

                    return;
                }

                if (SelectedItem.IsCurrent)
                {
                    MessageBox.ShowMessage("Nie można usunąć bieżącego punktu obsługi klienta.", false);

                    return;
                }

                var result = MessageBox.ShowQuestion("Czy na pewno chcesz usunąć dane wybranego punktu obsługi klienta?", false);
                if (result)
                {
                    _companyService.DeleteCompany(SelectedItem.Id, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
                    RefreshItems();

                    var point = _companyService.GetCompany(PrincipalHelper.Identity.Company.Id);
                    PrincipalHelper.Principal.SetPoint(point);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.ShowError(ex.Message, ex);
            }
        }
    }
}
