using System.Windows;
using Ellenia.Core.Gui.Model.Base;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno operacji na bazie danych (np. kopia zapasowa): opis operacji i przycisk jej uruchomienia.
    /// </summary>
    public class DatabaseTaskViewModel : DialogModel
    {
        private bool _operationStarted;

        public DatabaseTaskViewModel(string title, string header, string description, string description2, string actionText, Window view)
            : base(view)
        {
            Title = title;
            Header = header;
            Description = description;
            Description2 = description2;
            SaveText = actionText;
            CancelText = "Zamknij";
            View.Title = title;
        }

        public string Title { get; private set; }

        public string Header { get; private set; }

        public string Description { get; private set; }

        public string Description2 { get; private set; }

        /// <summary>
        /// Pobiera lub ustala, czy operacja trwa; w jej trakcie nie można jej uruchomić ponownie.
        /// </summary>
        public bool OperationStarted
        {
            get { return _operationStarted; }
            set
            {
                SetProperty(ref _operationStarted, value, () => OperationStarted);
                SaveEnabled = !value;
            }
        }
    }
}
