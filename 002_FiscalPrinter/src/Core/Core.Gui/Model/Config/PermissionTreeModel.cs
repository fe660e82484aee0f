/*
 * Wraps each root Permission in a PermissionModel built with the shared permissions string and
 * admin flag, and exposes the wrapped roots read-only as FirstLevel.
 * GetEnabledPermissionIdentifiers walks each tree depth-first and collects the Id of every checked
 * node.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ellenia.Core.Gui.Model.Config
{
    public class PermissionTreeModel : ViewModel
    {
        private ReadOnlyCollection<PermissionModel> _firstLevel;
        private IList<PermissionModel> _rootPermissions;

        /// <summary>
        /// When rootPermissions is null, both fields stay null: FirstLevel returns null, and
        /// GetEnabledPermissionIdentifiers returns an empty array.
        /// </summary>
        public PermissionTreeModel(IList<Permission> rootPermissions, string permissionsString, bool isAdmin)
        {
            if (rootPermissions != null)
            {
                _rootPermissions = rootPermissions.Select(x => new PermissionModel(x, permissionsString, isAdmin)).ToList();
                // The ReadOnlyCollection wraps the same list rather than copying it.
                _firstLevel = new ReadOnlyCollection<PermissionModel>(_rootPermissions);
            }
        }

        public ReadOnlyCollection<PermissionModel> FirstLevel
        {
            get { return _firstLevel; }
        }

        /// <summary>
        /// Yields a node before its descendants. Recursion continues whatever the parent's Checked
        /// state is, so a checked child under an unchecked parent is still returned.
        /// </summary>
        private IEnumerable<PermissionModel> FindEnabled(PermissionModel permission)
        {
            if (permission.Checked)
            {
                yield return permission;
            }

            foreach (var model in permission.Children)
            {
                foreach (var child in FindEnabled(model))
                {
                    yield return child;
                }
            }
        }

        public string[] GetEnabledPermissionIdentifiers()
        {
            var ret = new List<string>();

            foreach (var rootPermission in _rootPermissions ?? new List<PermissionModel>())
            {
                var enabledPermissions = FindEnabled(rootPermission);
                ret.AddRange(enabledPermissions.Select(x => x.Id));
            }

            return ret.ToArray();
        }

    }
}
