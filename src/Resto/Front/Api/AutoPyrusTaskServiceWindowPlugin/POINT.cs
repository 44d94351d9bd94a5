using System.Runtime.InteropServices;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// The Win32 POINT struct, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
