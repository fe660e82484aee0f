/*
 * Runs an action repeat times, swallowing each run's exception so later runs still happen; zero or
 * negative runs nothing.
 */
using System;

namespace Ellenia.Core.Gui.Helpers
{
    public class ActionHelper
    {
        private void Run(Action doAction, int repeat = 1)
        {
            while (repeat > 0)
            {
                try
                {
                    doAction();
                }
                catch { }
                repeat--;
            }
        }
    }
}
