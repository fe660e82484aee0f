/*
 * Drives the dialog that creates or edits a user account, loading the user by symbol or starting a
 * new one with every permission joined in. Show copies the user into bindable fields (login,
 * password, sales point, permission tree), OnValidate checks them, and OnSaving writes them back
 * to the User and sends it to IUserService.UpdateUser. Permissions move between the stored User,
 * named profiles and the tree as semicolon-joined identifier strings. The three profile commands
 * save the tree's current state under a name, load a profile into a fresh tree, or delete a
 * profile, each refreshing the profile list afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Ellenia.Core.Gui.Converters;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Config;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Security;
using PermissionProfile = Ellenia.Core.Services.Model.PermissionProfile;

namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// edycja modelu
    /// </summary>
    public class CompanyUserUpdateViewModel : DialogModel<User>
    {
        private IUserService _userService;
        private ICompanyService _companyService;
        /// <summary>
        /// Holds the password text placed in both password boxes when the dialog opens, so OnSaving
        /// can tell whether the user typed a new one.
        /// </summary>
        private string _originPassword;
        private IList<Permission> _allPermissions;
        public CompanyUserUpdateViewModel(IList<Permission> allPermissions)
            : base(new CompanyUserUpdateView())
        {
            _allPermissions = allPermissions;
            _userService = ServiceLocator.GetService<IUserService>();
            _companyService = ServiceLocator.GetService<ICompanyService>();
            PermissionProfileSave = new DelegateCommand(OnPermissionProfileSave);
            PermissionProfileLoad = new DelegateCommand(OnPermissionProfileLoad);
            PermissionProfileDelete = new DelegateCommand(OnPermissionProfileDelete);
        }
        public bool Show(string userSymbol)
        {
            // A non-empty symbol edits an existing user; otherwise a new user is built with
            // IdCompany 0 and every permission from _allPermissions.
            if (!string.IsNullOrEmpty(userSymbol))
            {
                Item = _userService.GetUser(userSymbol);
                Login = Item.Symbol;
                // Both password boxes and the remembered original get the same first five
                // characters of the stored value, so leaving them untouched keeps Password1 equal
                // to _originPassword.
                Password1 = Password2 = _originPassword = Item.Password.Substring(0, 5);
                IsCurrentUser = Item.Symbol == PrincipalHelper.Identity.Name;
            }
            else
            {
                Item = new User();
                Item.IdCompany = 0;
                Item.Permissions = CorePermissions.JoinPermissions(_allPermissions);
            }

            // The two fixed keys come first, so the list starts with the two "all points" choices,
            // followed by one entry per company keyed by its Id; Add throws if a company Id is
            // already a key.
            var points = _companyService.GetCompanies().ToDictionary(x => x.Id, x => x.Symbol + " - " + x.Address);
            Points = new Dictionary<int, string> { { -1, "wszystkich punktów z możliwością przełączania" }, { 0, "wszystkich punktów zgodnie z lokalizacją" } };
            foreach (var item in points)
            {
                Points.Add(item.Key, item.Value);
            }

            // A null IdCompany is shown as -1, and OnSaving maps -1 back to null; 0 and real ids
            // pass through unchanged, e.g. a new user (IdCompany 0) selects the "by location"
            // entry.
            PointId = Item.IdCompany ?? -1;
            Item.Name = CharacterCasingConverter.ApplyCharacterCasing(Item.Name);
            // Wrapping in semicolons lets each identifier be found as ";id;", including the first
            // and last; e.g. "A;B" becomes ";A;B;", which contains ";A;".
            var sPermit = string.Format(";{0};", Item.Permissions);
            PermissionTreeModel = new PermissionTreeModel(_allPermissions, sPermit, Item.Internal);
            LoadProfiles();
            return Show();
        }

        public IDictionary<int, string> Points { get; set; }

        private int _pointId;
        public int PointId
        {
            get { return _pointId; }
            set
            {
                SetProperty(ref _pointId, value, () => PointId);
            }
        }

        /// <summary>
        /// True when the edited user's symbol matches the logged-in identity's name; it is left
        /// false for a new user.
        /// </summary>
        public bool IsCurrentUser { get; set; }

        public bool CanModifyPermissions
        {
            get { return !Item.Internal; }
        }

        protected override bool OnValidate(int page)
        {
            // The error flags are the negation of Validate's result and drive the matching
            // tooltips; Password2 fails whenever it differs from Password1.
            Validate(() => Login, x => string.IsNullOrWhiteSpace(x), "Symbol użytkownika nie może być pusty");
            Password1Error = !Validate(() => Password1, x => string.IsNullOrWhiteSpace(x), "Hasło nie może być puste!");
            Password1ToolTip = Password1Error ? "Hasło nie może być puste!" : null;
            Password2Error = !Validate(() => Password2, x => x != Password1, "Prawidłowo potwierdź hasło użytkownika!");
            Password2ToolTip = Password2Error ? "Prawidłowo potwierdź hasło użytkownika!" : null;
            return base.OnValidate(page);
        }

        protected override bool OnSaving()
        {
            // The flag is passed to UpdateUser, so the stored password is replaced only when the
            // text differs from the value shown at opening.
            bool updatePassword = _originPassword != Password1;
            if (updatePassword)
            {
                Item.Password = Password1;
            }

            Item.Symbol = Login;
            Item.Permissions = GetPermissionString();
            Item.IdCompany = PointId == -1 ? null : (int?)PointId;

            _userService.UpdateUser(Item, updatePassword, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);

            return base.OnSaving();
        }

        /// <summary>
        /// Joins the identifiers the tree reports as enabled with ';' and no outer semicolons; Show
        /// and profile loading add those before building a tree.
        /// </summary>
        private string GetPermissionString()
        {
            return string.Join(';'.ToString(), PermissionTreeModel.GetEnabledPermissionIdentifiers());
        }

        private string _login;
        public string Login
        {
            get { return _login; }
            set { SetProperty(ref _login, value, () => Login); }
        }

        private string _password1;
        public string Password1
        {
            get { return _password1; }
            set { SetProperty(ref _password1, value, () => Password1); }
        }

        private string _password2;
        public string Password2
        {
            get { return _password2; }
            set
            {
                SetProperty(ref _password2, value, () => Password2);
            }
        }

        private string _password1ToolTip;
        public string Password1ToolTip
        {
            get { return _password1ToolTip; }
            set
            {
                SetProperty(ref _password1ToolTip, value, () => Password1ToolTip);
            }
        }

        private string _password2ToolTip;
        public string Password2ToolTip
        {
            get { return _password2ToolTip; }
            set
            {
                SetProperty(ref _password2ToolTip, value, () => Password2ToolTip);
            }
        }

        private bool _password1Error;
        public bool Password1Error
        {
            get { return _password1Error; }
            set { SetProperty(ref _password1Error, value, () => Password1Error); }
        }

        private bool _password2Error;
        public bool Password2Error
        {
            get { return _password2Error; }
            set { SetProperty(ref _password2Error, value, () => Password2Error); }
        }

        private PermissionTreeModel _permissionTreeModel;
        public PermissionTreeModel PermissionTreeModel
        {
            get { return _permissionTreeModel; }
            set { SetProperty(ref _permissionTreeModel, value, () => PermissionTreeModel); }
        }
        public DelegateCommand PermissionProfileSave { get; private set; }
        private void OnPermissionProfileSave()
        {
            // The string is captured before the name dialog opens, so the profile stores the
            // tree's state at the moment the command ran.
            var sPermit = GetPermissionString();
            var model = new PermissionProfileViewModel();
            if (model.Show())
            {
                _userService.SavePermissionProfile(model.ProfileName, sPermit);
                LoadProfiles();
                MessageBox.ShowMessage("Bieżący profil uprawnień został zapisany!", false);
            }
        }

        public DelegateCommand PermissionProfileLoad { get; private set; }
        private void OnPermissionProfileLoad()
        {
            if (MessageBox.ShowQuestion("Czy na pewno chcesz ustawić uprawnienia zgodnie z wybranym profilem?", false))
            {
                // The command parameter is the chosen profile's name; the profile is looked up by
                // name in the currently loaded list.
                var permitName = PermissionProfileLoad.Parameter.ToString();
                var item = PermissionProfiles.FirstOrDefault(x => x.Name == permitName);
                var sPermit = string.Format(";{0};", item.Permissions);
                // A new tree replaces the old one, so every check state comes from the profile and
                // none from the previous edits.
                PermissionTreeModel = new PermissionTreeModel(_allPermissions, sPermit, Item.Internal);
            }
        }

        public DelegateCommand PermissionProfileDelete { get; private set; }
        private void OnPermissionProfileDelete()
        {
            if (MessageBox.ShowQuestion("Czy na pewno chcesz usunąć wybrany profil uprawnień?", false))
            {
                var permitName = PermissionProfileDelete.Parameter.ToString();
                var item = PermissionProfiles.FirstOrDefault(x => x.Name == permitName);
                _userService.DeletePermissionProfile(item.Name);
                LoadProfiles();
            }
        }

        /// <summary>
        /// PermissionProfiles raises no change itself, so PermissionProfileExist is announced here
        /// for bindings to re-read it after every reload.
        /// </summary>
        private void LoadProfiles()
        {
            PermissionProfiles = _userService.GetPermissionProfiles();
            OnPropertyChanged(() => PermissionProfileExist);
        }
        public IList<PermissionProfile> PermissionProfiles { get; set; }
        public bool PermissionProfileExist
        {
            get { return PermissionProfiles.Any(); }
        }
    }
}
