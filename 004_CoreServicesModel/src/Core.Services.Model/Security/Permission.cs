/*
 * Node of a permission tree with a code, a display name, child permissions and an admin read-only
 * flag; a null child list becomes an empty list, which JoinPermissions relies on when it reads the
 * children.
 */
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model.Security
{
    public class Permission
    {
        public Permission(string id, string name, IList<Permission> permissions = null, bool readOnlyForAdmin = false)
        {
            Id = id;
            Name = name;
            Permissions = permissions ?? new List<Permission>();
            ReadOnlyForAdmin = readOnlyForAdmin;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public bool ReadOnlyForAdmin { get; set; }

        public IList<Permission> Permissions { get; set; }
    }
}
