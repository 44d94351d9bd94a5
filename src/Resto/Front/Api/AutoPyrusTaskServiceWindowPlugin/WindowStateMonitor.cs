using System;
using System.Threading;
using System.Windows;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// Polls a window's state on a timer thread between Run and Stop and reports each change. The
    /// first poll after Run always reports, so a state reached before Run is not missed.
    /// </summary>
    public class WindowStateMonitor : IDisposable
    {
        private readonly IntPtr _window;
        private readonly int _intervalMs;
        private readonly Timer _timer;
        private readonly object _sync = new object();
        private bool _seen;
        private WindowState? _lastState;

        public event Action<IntPtr, WindowState?> WindowStateChanged;

        public WindowStateMonitor(IntPtr window, int intervalMs)
        {
            _window = window;
            _intervalMs = intervalMs;
            _timer = new Timer(Poll);
        }

        public void Run()
        {
            lock (_sync)
            {
                _seen = false;
            }
            _timer.Change(0, _intervalMs);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void Poll(object state)
        {
            WindowState? current = NativeMethods.GetWindowState(_window);
            // The handler runs outside the lock: it may wait for the dispatcher, which may call Run.
            lock (_sync)
            {
                if (_seen && current == _lastState)
                    return;
                _seen = true;
                _lastState = current;
            }
            WindowStateChanged?.Invoke(_window, current);
        }
    }
}
