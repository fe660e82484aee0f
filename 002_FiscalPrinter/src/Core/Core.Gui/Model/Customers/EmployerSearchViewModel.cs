/*
 * Dialog for picking an employer from a virtualized list loaded through the customer service's
 * data loader. Text typed into SearchText narrows the list to names starting with it, the Sort
 * command reorders the list, and saving stays disabled until a row is selected. The Default
 * command confirms the selection the way Save does.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Ellenia.Core.Gui.Collections;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Base;
using Ellenia.Core.Gui.View.Customers;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Gui.Model.Customers
{
    public class EmployersSearchViewModel : DialogModel
	{
	    private ICoreCustomerService _customerService;
	    private IDataViewLoader _dataViewLoader;

		public EmployersSearchViewModel() : base(new EmployersSearchView())
		{
		    _customerService = ServiceLocator.GetService<ICoreCustomerService>();
		    _dataViewLoader = _customerService.GetDataLoader(typeof(EmployerView));
		    Items = new VirtualizingCollection<EmployerView>(_dataViewLoader);

		    SaveText = "Wczytaj";
		    SaveEnabled = false;
		    Sort = new DelegateCommand<ListSortDescription>((e) => { Items.OrderBy(new Order(e.Property, e.Asc));});
		    Default = new DelegateCommand(OnDefault);
		    // Must come after Items is created, since ReloadData filters Items.
		    ReloadData();
		}

	    private string _searchText;
	    public string SearchText
	    {
	        get
	        {
	            return _searchText;
	        }
	        set
	        {
	            SetProperty(ref _searchText, value, () => SearchText);
                // Runs on every assignment and reapplies the filter from scratch.
                ReloadData();
	        }
	    }

	    private void ReloadData()
	    {
	        var conditions = new List<ICriterion>();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The text becomes a prefix pattern, so "Abc" matches "Abcorp"; blank or
                // whitespace text adds no condition, so all employers show.
                conditions.Add(Expression.Like(nameof(EmployerView.EmployerName), SearchText + "%"));
            }
	        Items.Where(conditions);
	    }

        public IVirtualizingCollection<EmployerView> Items { get; set; }

        private EmployerView _selectedItem;
        public virtual EmployerView SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value, () => SelectedItem);
                OnSelectedItemChanged();
            }
        }

        private void OnSelectedItemChanged()
        {
            SaveEnabled = SelectedItem != null;
        }

        public ICommand Sort { get; private set; }
        public ICommand Default { get; private set; }

        /// <summary>
        /// Lets a single gesture confirm the current selection through the same SaveCommand.
        /// </summary>
        private void OnDefault()
        {
            SaveCommand.Execute(null);
        }
    }
}
