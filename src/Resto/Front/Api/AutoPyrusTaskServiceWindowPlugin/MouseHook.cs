using System;
using System.Runtime.InteropServices;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// Low-level mouse hook that reports left-button presses on the target window. It is set on the
    /// thread that calls Start, which must pump messages (the dispatcher does).
    /// </summary>
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const uint GA_ROOT = 2;

        private readonly IntPtr _targetWindow;
        // Kept in a field so the collector does not free the delegate while Windows still calls it.
        private readonly NativeMethods.LowLevelMouseProc _proc;
        private IntPtr _hook = IntPtr.Zero;

        public event Action<POINT> OnTargetWindowClick;

        public MouseHook(IntPtr targetWindow)
        {
            _targetWindow = targetWindow;
            _proc = HookCallback;
        }

        public void Start()
        {
            if (_hook != IntPtr.Zero)
                return;
            _hook = NativeMethods.SetWindowsHookEx(WH_MOUSE_LL, _proc, NativeMethods.GetModuleHandle(null), 0);
        }

        public void Stop()
        {
            if (_hook == IntPtr.Zero)
                return;
            NativeMethods.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam == (IntPtr)WM_LBUTTONDOWN)
            {
                // The point is the first member of MSLLHOOKSTRUCT.
                var point = (POINT)Marshal.PtrToStructure(lParam, typeof(POINT));
                if (NativeMethods.GetAncestor(NativeMethods.WindowFromPoint(point), GA_ROOT) == _targetWindow)
                    OnTargetWindowClick?.Invoke(point);
            }
            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }
    }
}
