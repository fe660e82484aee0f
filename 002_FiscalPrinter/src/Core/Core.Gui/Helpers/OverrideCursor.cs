/*
 * Shows a cursor, the wait cursor by default, until disposed; disposing always clears the override
 * rather than restoring an earlier one.
 */
using System;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Helpers
{
    public class OverrideCursor : IDisposable
    {
        public OverrideCursor(Cursor changeToCursor)
        {
            Mouse.OverrideCursor = changeToCursor;
        }
        public OverrideCursor() : this(Cursors.Wait)
        { }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
