/*
 * Lists users and provides add, edit and delete commands, which are usable only while the parent
 * CompanyViewModel reports IsActive(0). Rows come from a virtualizing collection fed by the user
 * service's data loader. Add and edit open CompanyUserUpdateViewModel with the parent's
 * AllPermissions, and the list reloads when Show returns true. Editing the logged-in user also
 * shows a re-login notice and calls the parent's CurrUserModified. Requests to refresh command
 * state are passed on to the parent.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Services.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Model.Config
{
    public class CompanyUsersViewModel : ListViewModel<User>
    {
        private readonly IUserService _userService;
        private readonly CompanyViewModel _parentView;
        
        public CompanyUsersViewModel(CompanyViewModel parentView)
        {
            _userService = ServiceLocator.GetService<IUserService>();
            _parentView = parentView;
            Initialize();
        }

        protected override IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            return mcBuilder.AddNewCommand(new DelegateCommand(OnAddNewUser),
                                           Resources.CMD_USERS_ADD, Resources.CMD_USERS_ADD_TOOLTIP, "520", "add.png", Key.Insert,
                                           () => _parentView.IsActive(0))
                            .AddNewCommand(new DelegateCommand(OnEditUser, IsSelectedItem),
                                           Resources.CMD_USERS_EDIT, Resources.CMD_USERS_EDIT_TOOLTIP, "520", "edit.png", Key.Return, 
                                           () => _parentView.IsActive(0))
                            .AddNewCommand(new DelegateCommand(OnDeleteUser, IsSelectedItem),
                                           Resources.CMD_USERS_DEL, Resources.CMD_USERS_DEL_TOOLTIP, "520", "delete.png", Key.Delete,
                                           () => _parentView.IsActive(0)).ToList();
        }

        public override void RefreshCommandsState()
        {
            base.RefreshCommandsState();

            if (_parentView != null)
            {
                _parentView.RefreshCommandsState();
            }
        }

        protected override IList<User> BuildItems()
        {
            return new Gui.Collections.VirtualizingCollection<User>(_userService.GetDataLoader(typeof(User)));
        }

        public void Refresh()
        {
            RefreshItems();
            SelectedIndex = 0;
        }

        /// <summary>
        /// Show(null) opens the dialog for a new user, while edit passes the selected user's
        /// Symbol.
        /// </summary>
        public void OnAddNewUser()
        {
            var viewModel = new CompanyUserUpdateViewModel(_parentView.AllPermissions);

            if (viewModel.Show(null))
            {
                RefreshItems();
            }
        }

        public void OnEditUser()
        {
            var viewModel = new CompanyUserUpdateViewModel(_parentView.AllPermissions);

            if (viewModel.Show(SelectedItem.Symbol))
            {
                RefreshItems();

                // IsCurrentUser is read from the dialog model after Show has returned true.
                if (viewModel.IsCurrentUser)
                {
                    MessageBox.ShowMessage("Dokonano zmiany danych aktualnie zalogowanego użytkownika. \nAby zmiany odniosły skutek należy ponownie zalogować się do programu.", false);

                    _parentView.CurrUserModified();
                }
            }
        }

        public void OnDeleteUser()
        {
            // Internal users are refused with a message before any confirmation is asked.
            // Exceptions from DeleteUser are not caught here and propagate to the caller.
            if (SelectedItem.Internal)
            {
                MessageBox.ShowMessage("Administrator nie może zostać usunięty", false);

                return;
            }

            var result = MessageBox.ShowQuestion("Czy na pewno chcesz usunąć dane wybranego użytkownika?", false);
            if (result)
            {
                // Passes the logged-in identity's company Id and name along with the user's Id,
                // then reloads the list.
                _userService.DeleteUser(SelectedItem.Id, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
                RefreshItems();
            }
        }
    }
}
