/*
 * Lets the user edit the receipt header lines as an observable list and returns that list through
 * the ref argument when the dialog is confirmed.
 */
using Ellenia.Core.Gui.FiscalPrinter;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno edycji nagłówka paragonu
    /// </summary>
    public class HeadersViewModel : DialogModel
    {
        public HeadersViewModel()
            : base(new HeadersView())
        {
        }

        public bool Show(ref IList<Header> headers)
        {
            // A null list opens the dialog empty; on cancel the caller keeps its original list
            // reference.
            Headers = new ObservableCollection<Header>(headers ?? new List<Header>());
            if (!Show())
            {
                return false;
            }

            headers = Headers;
            return true;
        }

        public ObservableCollection<Header> Headers { get; set; }
    }
}
