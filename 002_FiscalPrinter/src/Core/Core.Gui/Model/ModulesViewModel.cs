/*
 * Holds the modules the shell shows and tracks which one is current, loading them from
 * IModulesProvider in one of two modes. SetStandardMode keeps only permitted standard modules and
 * selects the first one. SetEmergencyMode loads the emergency set, initializes every option model
 * and selects the last one. Assigning CurrentModule calls the module's OnActivated. ShowModule
 * finds a module with an option whose model has a given type, selects that option and module, and
 * lets the caller set up the model before it is activated.
 */
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Model
{
    public class ModulesViewModel : ViewModel, IModulesViewModel
    {
        #region Fields

        private readonly IModulesProvider _modulesProvider;
        private bool _isVisible;

        private IList<Module> _modules;
        private Module _currentModule;

        #endregion

        #region Constructors

        public ModulesViewModel(IModulesProvider modulesProvider)
        {
            // Hidden until some outside code sets it.
            IsVisible = false;

            _modulesProvider = modulesProvider;
        }

        #endregion

        #region Properties

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value, () => IsVisible); }
        }

        public IList<Module> Modules
        {
            get { return _modules; }
            set { SetProperty(ref _modules, value, () => Modules); }
        }

        public Module CurrentModule
        {
            get { return _currentModule; }
            set
            {
                SetProperty(ref _currentModule, value, () => CurrentModule);

                // OnActivated runs on every non-null assignment, even when the same module is
                // assigned again, because the result of SetProperty is not checked.
                if (_currentModule != null)
                {
                    _currentModule.OnActivated();
                }
            }
        }

        #endregion

        #region Methods       

        public T ShowModule<T>(System.Action<T> action) where T : ModuleViewModel
        {
            // Needs Modules to be loaded first. It picks the first module in list order, and
            // models of a type derived from T also match.
            var module = Modules.Where(x => x.Options != null &&
                             x.Options.Select(y => y.Model).Any(y => y is T)).FirstOrDefault();

            if (module == null)
            {
                // When no module offers such a model, the result is null and CurrentModule stays
                // unchanged.
                return null;
            }

            module.CurrentOption = module.Options.Where(x => x.Model is T).FirstOrDefault();

            // The cast cannot fail, because the option was chosen by the same is-T test.
            T item = (T)module.CurrentOption.Model;

            // The action runs before CurrentModule is assigned, so the model is set up before
            // OnActivated fires.
            if (action != null)
            {
                action(item);
            }

            CurrentModule = module;
            return item;
        }

        public void SetEmergencyMode()
        {
            // Emergency modules have each option model's Initialize called here; the standard mode
            // path does not do this.
            Modules = _modulesProvider.GetEmergencyModules();

            // initialize all
            foreach (var item in Modules)
            {
                if (item.Options != null)
                {
                    foreach (var opt in item.Options)
                    {
                        opt.Model.Initialize();
                    }
                }
            }

            // Last() and First() throw InvalidOperationException when the provider returns no
            // modules.
            CurrentModule = Modules.Last();
        }

        #endregion

        #region Public Methods

        public void SetStandardMode()
        {
            // ToList makes Modules a fixed filtered list, so modules that are not permitted are
            // never shown or selected.
            Modules = _modulesProvider.GetStandardModules().Where(x => x.IsPermitted).ToList();
            CurrentModule = Modules.First();
        }

        #endregion
    }
}
