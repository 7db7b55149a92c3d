using System.Runtime.InteropServices;

namespace ControlLibrary;

public static class DpiHelper
{
    /// <summary>WM_DPICHANGED.</summary>
    public const uint DpiChanged = 0x02E0;

    [DllImport("user32.dll")]
    static extern uint GetDpiForWindow(IntPtr hwnd);

    /// <summary>The scale of the monitor the window is on (1.0 at 96 dpi).</summary>
    public static double GetDisplayScaleFactor(IntPtr hwnd)
        => GetDpiForWindow(hwnd) / 96.0;
}
