/*
 * Asks for a permission profile name in a dialog. Validation requires a non-blank name. When a
 * profile with that exact name already exists, it asks whether to replace it and fails validation
 * if the user declines.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Config;
using Ellenia.Core.Services.Model;
using System;
using System.Linq;

namespace Ellenia.Core.Gui.Model.Config
{
    public class PermissionProfileViewModel : DialogModel
    {
        private IUserService _userService;

        public PermissionProfileViewModel()
            : base(new PermissionProfileView())
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The user service is fetched here after base setup; OnValidate depends on it.
            _userService = ServiceLocator.GetService<IUserService>();
        }

        protected override bool OnValidate(int page)
        {
            this.Validate(() => ProfileName, x => String.IsNullOrWhiteSpace(x), "Nazwa profilu nie może być pusta");

            var profiles = _userService.GetPermissionProfiles();
            // Names are compared with ==, so the match is ordinal and case-sensitive.
            if (profiles.Any(x => x.Name == ProfileName))
            {
                var replace = MessageBox.ShowQuestion("Profil o takiej nazwie już istnieje. Czy chcesz zastąpić istniejący profil?", false);
                if (!replace)
                {
                    return false;
                }
            }

            return base.OnValidate(page);
        }
        public string ProfileName { get; set; }
    }
}
