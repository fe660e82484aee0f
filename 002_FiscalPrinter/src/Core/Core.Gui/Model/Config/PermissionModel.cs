/*
 * Represents one node of a permission tree for a checkbox tree view, built recursively from a
 * Permission and its child Permissions. Each node's initial check state comes from whether ";id;"
 * appears in the permission string shared by the whole tree. Checking a node also checks all of
 * its ancestors and all of its descendants; unchecking clears only its descendants. Expanding a
 * node expands all its ancestors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Gui.Model.Config
{
    public class PermissionModel : ViewModel
    {
        public PermissionModel(Permission permission, string permissionsString, bool isAdmin) : this(permission, null, permissionsString, isAdmin)
        {
        }

        private readonly ReadOnlyCollection<PermissionModel> _children;
        private readonly PermissionModel _parent;
        private readonly Permission _permission;

        private bool _expanded;
        private bool _selected;
        private bool _checked;

        private PermissionModel(Permission permission, PermissionModel parent, string permissionsString, bool isAdmin)
        {
            _permission = permission;
            _parent = parent;
            _expanded = true;
            // A node is disabled only when isAdmin is true and the permission is marked read-only
            // for admins.
            CheckEnabled = !isAdmin || !permission.ReadOnlyForAdmin;
            _checked = permissionsString.Contains(";" + _permission.Id + ";");
            if (_permission != null)
            {
                _children = new ReadOnlyCollection<PermissionModel>
                    (
                     _permission.Permissions.Select(child => new PermissionModel(child, this, permissionsString, isAdmin)).ToList()
                    );
            }
            else
            {
                _children = new ReadOnlyCollection<PermissionModel>(new List<PermissionModel>());
            }
        }

        public bool CheckEnabled { get; set; }

        public PermissionModel Parent
        {
            get { return _parent; }
        }

        public ReadOnlyCollection<PermissionModel> Children
        {
            get
            {
                return _children;
            }
        }

        public string Id
        {
            get { return _permission.Id; }
        }

        public string Name
        {
            get { return _permission.Name; }
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (value != _checked)
                {
                    _checked = value;
                    OnPropertyChanged(() => Checked);

                    // Each child is switched through its own setter, so unchecking cascades
                    // through every level below this node.
                    if (!value && Children.Any())
                    {
                        foreach (var c in Children)
                        {
                            if (c.Checked)
                            {
                                c.Checked = false;
                            }
                        }
                    }
                    else if (value)
                    {
                        //jeżeli zaznaczono to zaznacz wszystkich rodziców
                        if (Parent != null)
                        {
                            // Ancestors are marked by SetCheckUp writing the backing field
                            // directly; going through their Checked setter would also check all of
                            // their other children.
                            if (Parent.Checked == false)
                            {
                                SetCheckUp(this);
                            }
                        }

                        // Children checked here find this node already checked, so their own
                        // setters skip the walk upward.
                        foreach (var c in Children)
                        {
                            if (!c.Checked)
                            {
                                c.Checked = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks from the given node to the root, marking each ancestor checked and raising its
        /// Checked change without touching siblings.
        /// </summary>
        private void SetCheckUp(PermissionModel item)
        {
            if (item.Parent != null)
            {
                item.Parent._checked = true;
                item.Parent.OnPropertyChanged(() => Checked);
                SetCheckUp(item.Parent);
            }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (value != _expanded)
                {
                    _expanded = value;
                    OnPropertyChanged(() => Expanded);
                }

                // Runs even when the value did not change, so setting Expanded true always makes
                // every ancestor expanded and the node reachable; collapsing does not affect the
                // parent.
                if (_expanded && _parent != null)
                    _parent.Expanded = true;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (value != _selected)
                {
                    _selected = value;
                    OnPropertyChanged(() => Selected);
                }
            }
        }
    }
}
