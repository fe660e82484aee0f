/*
 * Raises the Idle event when no user input arrives for a set number of minutes. The single
 * instance hooks WPF's pre-notify input stage, and every mouse, keyboard, text or stylus input
 * restarts the countdown through Reset. Start creates the timer and Stop discards it; until Start
 * runs with a positive time, Reset does nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ellenia.Core.Gui.Helpers
{
    public class IdleMonitor
    {
        private static object _sync = new object();
        public static IdleMonitor Instance = new IdleMonitor();

        public event EventHandler Idle;

        private DispatcherTimer _idleTimer;

        private IdleMonitor()
        {
            InputManager.Current.PreNotifyInput += (s, e) =>
            {
                switch (e.StagingItem.Input)
                {
                    case MouseEventArgs _:
                    case KeyboardEventArgs _:
                    case TextCompositionEventArgs _:
                    case StylusEventArgs _:
                        Reset();
                        break;
                }
            };
        }

        public void Reset()
        {
            lock (_sync)
            {
                _idleTimer?.Stop();
                _idleTimer?.Start();
            }
        }

        public void Start(int time)
        {
            if (time > 0)
            {
                // The current Idle delegate is captured here, so handlers must subscribe before
                // Start; this constructor starts the timer at once.
                _idleTimer = new DispatcherTimer(TimeSpan.FromMinutes(time), DispatcherPriority.ApplicationIdle, Idle,
                    Application.Current.Dispatcher);
            }
        }

        public void Stop()
        {
            _idleTimer?.Stop();
            _idleTimer = null;
        }
    }
}
