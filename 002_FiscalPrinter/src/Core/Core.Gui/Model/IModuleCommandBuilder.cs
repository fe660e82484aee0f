/*
 * Builds a module's command bar in call order, dropping commands and groups whose role the current
 * principal lacks. Each Add method returns the builder so calls can be chained, and ToList hands
 * out a copy of the collected commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Budowniczy listy poleceń modułu.
    /// </summary>
    public interface IModuleCommandBuilder
    {
        IModuleCommandBuilder AddNewCommand(DelegateCommand command, string name, string toolTip, string permission, string icon, Key key = Key.None, Func<bool> isVisible = null);

        IModuleCommandBuilder AddNewGroup(string name, string toolTip, string permission, string icon, params ModuleCommand[] items);

        IModuleCommandBuilder AddSeparator();

        IList<ModuleCommand> ToList();
    }

    /// <summary>
    /// Budowniczy poleceń: pomija polecenia, do których zalogowany użytkownik nie ma uprawnień.
    /// </summary>
    public class ModuleCommandBuilder : IModuleCommandBuilder
    {
        private readonly List<ModuleCommand> _commands = new List<ModuleCommand>();

        public IModuleCommandBuilder AddNewCommand(DelegateCommand command, string name, string toolTip, string permission, string icon, Key key = Key.None, Func<bool> isVisible = null)
        {
            // An empty or null permission always passes; a refused command is skipped without
            // notice and the chain continues.
            if (IsPermitted(permission))
                _commands.Add(new ModuleCommand(name, icon, command) { ToolTip = toolTip, Key = key, IsVisible = isVisible });

            return this;
        }

        public IModuleCommandBuilder AddNewGroup(string name, string toolTip, string permission, string icon, params ModuleCommand[] items)
        {
            if (IsPermitted(permission))
            {
                // A group carries no action of its own; its items are added as given, with no
                // permission check of their own here.
                var group = new ModuleCommand(name, icon, null) { ToolTip = toolTip };
                foreach (ModuleCommand item in items)
                    group.Items.Add(item);

                _commands.Add(group);
            }

            return this;
        }

        public IModuleCommandBuilder AddSeparator()
        {
            // A separator is a command with no name, icon or action, and it is added regardless of
            // permissions.
            _commands.Add(new ModuleCommand(null, null, null));
            return this;
        }

        public IList<ModuleCommand> ToList()
        {
            // Returns a copy, so later calls on the builder do not change a list already handed
            // out.
            return _commands.ToList();
        }

        private static bool IsPermitted(string permission)
        {
            return string.IsNullOrEmpty(permission) || PrincipalHelper.Principal.IsInRole(permission);
        }
    }
}
