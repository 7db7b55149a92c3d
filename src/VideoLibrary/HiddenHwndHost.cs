/*
 * Hosts a native child window of the "static" class inside WPF without the WS_VISIBLE style, so
 * the window has a real handle but never appears. WPF calls BuildWindowCore to create it under the
 * parent handle it supplies, and DestroyWindowCore to destroy it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace VideoLibrary;

public class HiddenHwndHost : HwndHost
{
    /// <summary>
    /// Only this style bit is passed to CreateWindowEx.
    /// </summary>
    private const int WS_CHILD = 0x40000000;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateWindowEx(int exStyle, string className, string? windowName, int style,
        int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyWindow(IntPtr hwnd);

    protected override HandleRef BuildWindowCore(HandleRef hwndParent)
    {
        // A child without WS_VISIBLE: it gives a window handle but never shows.
        IntPtr hwnd = CreateWindowEx(0, "static", null, WS_CHILD, 0, 0, 0, 0,
            hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        // CreateWindowEx returns a zero handle on failure, and WPF could not host that.
        if (hwnd == IntPtr.Zero)
            throw new InvalidOperationException("Could not create the hidden window");
        // HandleRef keeps this host reachable while the handle is in use.
        return new HandleRef(this, hwnd);
    }

    protected override void DestroyWindowCore(HandleRef hwnd)
    {
        DestroyWindow(hwnd.Handle);
    }
}
