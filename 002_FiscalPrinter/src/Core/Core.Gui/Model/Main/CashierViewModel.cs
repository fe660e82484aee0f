/*
 * Asks for the cashier's name and password in a dialog, seeded from the caller's variables and
 * written back to them.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno logowania kasjera w drukarce fiskalnej
    /// </summary>
    public class CashierViewModel : DialogModel
    {
        private string _name;
        private string _password;

        public CashierViewModel()
            : base(new CashierView())
        {
        }

        public bool Show(ref string name, ref string password)
        {
            Name = name;
            Password = password;
            // On cancel the caller's name and password stay as they were; only a confirmed dialog
            // copies the edited values back.
            if (!Show())
            {
                return false;
            }

            name = Name;
            password = Password;
            return true;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, () => Password); }
        }

        protected override bool OnValidate(int page)
        {
            // Only the name is required; an empty password passes validation.
            Validate(() => Name, x => string.IsNullOrWhiteSpace(x), "Nazwa kasjera nie może być pusta");
            return base.OnValidate(page);
        }
    }
}
