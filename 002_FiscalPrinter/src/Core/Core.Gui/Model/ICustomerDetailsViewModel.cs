using System.Collections.ObjectModel;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Zakładka szczegółów klienta na liście klientów.
    /// </summary>
    public interface ICustomerDetailsViewModel
    {
        void SetCustomer(int idCustomer);

        string Title { get; }

        bool Visible { get; }

        ObservableCollection<ModuleCommand> Commands { get; }
    }
}
