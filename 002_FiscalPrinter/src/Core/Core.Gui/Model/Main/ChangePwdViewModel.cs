/*
 * Lets a user change their password in a dialog that asks for the old password and then the new
 * one twice. Show(symbol) resolves the user and security services and loads the user before the
 * dialog opens. OnValidate and OnSaving need those services and the loaded user, so Show(symbol)
 * must be used instead of the plain Show. Validation sets an error flag and tooltip for each field
 * and checks the old password against the security service. Saving writes the new password to the
 * user record through the user service.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Model.Main
{
    public class ChangePwdViewModel : DialogModel<User>
    {
        #region Constructors

        public ChangePwdViewModel()
            : base(new ChangePwdView())
        {

        }

        public bool Show(string symbol)
        {
            _userService = ServiceLocator.GetService<IUserService>();
            _securityService = ServiceLocator.GetService<ISecurityService>();
            Item = _userService.GetUser(symbol);
            return Show();
        }

        #endregion Constructors

        #region Properties

        public string Password0
        {
            get { return _password0; }
            set { SetProperty(ref _password0, value, () => Password0); }
        }

        public string Password1
        {
            get { return _password1; }
            set { SetProperty(ref _password1, value, () => Password1); }
        }

        public string Password2
        {
            get { return _password2; }
            set { SetProperty(ref _password2, value, () => Password2); }
        }

        public string Password0ToolTip
        {
            get { return _password0ToolTip; }
            set { SetProperty(ref _password0ToolTip, value, () => Password0ToolTip); }
        }

        public string Password1ToolTip
        {
            get { return _password1ToolTip; }
            set { SetProperty(ref _password1ToolTip, value, () => Password1ToolTip); }
        }

        public string Password2ToolTip
        {
            get { return _password2ToolTip; }
            set { SetProperty(ref _password2ToolTip, value, () => Password2ToolTip); }
        }

        public bool Password0Error
        {
            get { return _password0Error; }
            set { SetProperty(ref _password0Error, value, () => Password0Error); }
        }

        public bool Password1Error
        {
            get { return _password1Error; }
            set { SetProperty(ref _password1Error, value, () => Password1Error); }
        }

        public bool Password2Error
        {
            get { return _password2Error; }
            set { SetProperty(ref _password2Error, value, () => Password2Error); }
        }

        #endregion Properties

        #region Override

        protected override bool OnValidate(int page)
        {
            // The old password is first checked for emptiness. Only a non-empty value is passed on
            // to Authenticate, so a blank field never reaches the security service.
            Password0Error = !Validate(() => Password0, x => string.IsNullOrWhiteSpace(x), "Stare hasło nie może być puste!");
            Password0ToolTip = Password0Error ? "Stare hasło nie może być puste!" : null;

            if (!Password0Error)
            {
                // Authentication combines the loaded user's symbol with the company id of the
                // currently signed-in identity.
                Password0Error = !Validate(() => Password0, x => !_securityService.Authenticate(Item.Symbol, x, PrincipalHelper.Identity.Company.Id).IsAuthenticated, "Nieprawidłowe hasło!");
                Password0ToolTip = Password0Error ? "Nieprawidłowe hasło!" : null;
            }

            // The new password is checked only for being blank. No other rule on its content is
            // applied here.
            Password1Error = !Validate(() => Password1, x => string.IsNullOrWhiteSpace(x), "Nowe hasło nie może być puste!");
            Password1ToolTip = Password1Error ? "Nowe hasło nie może być puste!" : null;

            // This is a plain string comparison, so the confirmation must match the new password
            // exactly, including case and spaces. Two null values count as equal, and a null new
            // password is caught by its own check above.
            Password2Error = !Validate(() => Password2, x => x != Password1, "Prawidłowo potwierdź hasło użytkownika!");
            Password2ToolTip = Password2Error ? "Prawidłowo potwierdź hasło użytkownika!" : null;

            // The result is whatever the base validation returns. The flags and tooltips set above
            // are exposed through the notifying properties.
            return base.OnValidate(page);
        }

        protected override bool OnSaving()
        {
            // The new password is placed on the user before UpdateUser is called, together with
            // the signed-in identity's company id and name.
            Item.Password = Password1;
            _userService.UpdateUser(Item, true, Ellenia.Core.Services.Model.PrincipalHelper.Identity.Company.Id, Ellenia.Core.Services.Model.PrincipalHelper.Identity.Name);

            return base.OnSaving();
        }

        #endregion Override

        #region Fields

        private IUserService _userService;
        private ISecurityService _securityService;

        /// <summary>
        /// Password0 is the current password, Password1 the new one and Password2 its confirmation,
        /// as OnValidate treats them.
        /// </summary>
        private string _password0;
        private string _password1;
        private string _password2;

        private string _password0ToolTip;
        private string _password1ToolTip;
        private string _password2ToolTip;

        private bool _password0Error;
        private bool _password1Error;
        private bool _password2Error;

        #endregion Fields
    }
}
