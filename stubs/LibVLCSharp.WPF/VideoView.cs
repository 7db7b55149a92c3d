// Stand-in for the LibVLCSharp.WPF package, which is not served by the registry here.
// It hosts a child window and hands its handle to the media player, which draws the video in it.
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF;

public class VideoView : ContentControl
{
    private readonly VideoHost _host = new();
    private MediaPlayer? _mediaPlayer;

    public VideoView()
    {
        _host.HandleChanged = Attach;
        Content = _host;
    }

    public MediaPlayer? MediaPlayer
    {
        get => _mediaPlayer;
        set
        {
            if (_mediaPlayer == value) return;
            if (_mediaPlayer != null) _mediaPlayer.Hwnd = IntPtr.Zero;
            _mediaPlayer = value;
            Attach(_host.Handle);
        }
    }

    // Called with the new window's handle, and with IntPtr.Zero when the window is destroyed.
    private void Attach(IntPtr hwnd)
    {
        if (_mediaPlayer != null) _mediaPlayer.Hwnd = hwnd;
    }

    private class VideoHost : HwndHost
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        public Action<IntPtr>? HandleChanged;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string? windowName, int style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hwnd);

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            IntPtr hwnd = CreateWindowEx(0, "static", null, WS_CHILD | WS_VISIBLE, 0, 0, 0, 0,
                hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (hwnd == IntPtr.Zero)
                throw new InvalidOperationException("Could not create the video window");
            HandleChanged?.Invoke(hwnd);
            return new HandleRef(this, hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            HandleChanged?.Invoke(IntPtr.Zero);
            DestroyWindow(hwnd.Handle);
        }
    }
}
