/*
 * Models a navigation module and its selectable options, filtered by the current principal's
 * roles. Option checks its permission string against PrincipalHelper.Principal. Module keeps only
 * the permitted options when it is built and preselects the first one. Choosing an option clears
 * the module's Info text and activates that option's view model.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ellenia.Core.Gui.Model
{
    public class Option
    {
        #region Constructors

        public Option(string name, string description, string permission, ModuleViewModel model)
        {
            Name = name;
            Description = description;
            Permission = permission;
            Model = model;
        }
        #endregion

        #region Properties

        public string Name { get; set; }

        public string Permission { get; set; }

        public string Description { get; set; }

        public ModuleViewModel Model { get; set; }

        public bool IsPermitted
        {
            // A null or empty Permission needs no role; otherwise the principal must hold that
            // role. The check runs on every read, so it follows whichever principal is current
            // then.
            get { return string.IsNullOrEmpty(Permission) || PrincipalHelper.Principal.IsInRole(Permission); }
        }

        #endregion
    }

    public class Module : ViewModel
    {
        #region Constants

        public const double DefaultHeight = 70;

        #endregion

        #region Fields

        private string _name;
        private Option _currentOption;

        private double _height;

        #endregion

        #region Constructors

        public Module(string name, string description, string iconName, IList<Option> options)
        {
            Name = name;
            Height = DefaultHeight;
            Description = description;
            IconName = iconName;

            // Filtering happens once, here. A null list stays null, and a list with no permitted
            // option becomes empty rather than null.
            Options = options != null ? options.Where(x => x.IsPermitted).ToList() : null;
            // Preselecting through the field skips both change notification and OnActivated while
            // the module is being built.
            _currentOption = Options != null ? Options.FirstOrDefault() : null;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public string Description { get; set; }

        public string IconName { get; set; }

        public string Info { get; set; }

        public bool Flashing
        {
            get { return !string.IsNullOrEmpty(Info); }
        }

        public IList<Option> Options { get; set; }

        public Option CurrentOption
        {
            get { return _currentOption; }
            set
            {
                SetProperty(ref _currentOption, value, () => CurrentOption);
                // Runs on every assignment, null included, so Info is cleared even when no option
                // is selected.
                OnActivated();
            }
        }

        public Visibility Visibility
        {
            get
            {
                // Only a null Name hides the module; an empty string still shows it.
                if (Name == null)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public bool IsPermitted
        {
            get
            {
                // Because the constructor already dropped unpermitted options, this is false only
                // when that filtering left an empty list, or when a list lacking permitted options
                // was assigned later. Null Options counts as permitted.
                if (Options != null)
                {
                    return Options.Any(x => x.IsPermitted);
                }
                return true;
            }
        }

        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value, () => Height); }
        }

        #endregion

        #region Methods

        public void OnActivated()
        {
            // Flashing is true only while Info is non-empty, so clearing Info also clears it.
            Info = null;
            OnPropertyChanged(() => Info);

            if (CurrentOption != null && CurrentOption.Model != null)
            {
                CurrentOption.Model.Activate();
            }
        }

        #endregion
    }
}
