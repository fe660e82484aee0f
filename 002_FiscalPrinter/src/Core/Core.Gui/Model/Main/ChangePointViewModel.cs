/*
 * Shows a dialog for picking one company from a virtualized list. PointsViewModel loads the
 * companies through the company service's data loader. It keeps the parent's Save button enabled
 * only while an item is selected, and its default action triggers the parent's SaveCommand. The
 * caller then reads Company, which returns the selected company stamped with the total item count.
 */
using Ellenia.Core.Gui.Collections;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using System.Linq;

namespace Ellenia.Core.Gui.Model.Main
{
    public class ChangePointViewModel : DialogModel
    {
        #region Constructors

        public ChangePointViewModel()
            : base(new ChangePointView())
        {
            SaveText = "Wybierz punkt obsługi klienta";
            // Save stays disabled until PointsViewModel reports a selection.
            SaveEnabled = false;

            Points = new PointsViewModel(this);
        }

        #endregion Constructors

        #region Properties

        public PointsViewModel Points
        {
            get { return _points; }
            set { SetProperty(ref _points, value, () => Points); }
        }

        #endregion Properties

        public Company Company
        {
            get
            {
                // Requires a selected item. Each read also writes the current number of items into
                // the company's TotalCount, so the returned object is changed in place.
                Company company = Points.SelectedItem;
                company.TotalCount = Points.Items.Count();
                return company;
            }
        }

        #region Fields

        private PointsViewModel _points;

        #endregion Fields
    }

    public class PointsViewModel : ListViewModel<Company>
    {
        public PointsViewModel(ChangePointViewModel parent)
        {
            _parent = parent;
            _configService = ServiceLocator.GetService<ICompanyService>();

            // _parent and _configService are set before Initialize because OnInitialize and
            // OnSelectedItemChanged depend on them.
            Initialize();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            IDataViewLoader dataLoader = _configService.GetDataLoader(typeof(Company));
            // Items are loaded through the data loader instead of being fetched all at once.
            Items = new VirtualizingCollection<Company>(dataLoader);
        }

        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();

            _parent.SaveEnabled = SelectedItem != null;
        }

        protected override void OnDefault()
        {
            base.OnDefault();

            if (SelectedItem != null)
            {
                // Acts only when an item is selected, which matches the SaveEnabled rule, so this
                // path never saves without a selection.
                _parent.SaveCommand.Execute(null);
            }
        }

        #region Fields

        private ICompanyService _configService;
        private ChangePointViewModel _parent;

        #endregion Fields
    }
}
