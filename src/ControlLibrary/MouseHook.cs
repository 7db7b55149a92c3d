using System.Runtime.InteropServices;
using System.Windows;

namespace ControlLibrary;

/// <summary>The mouse messages MouseHook reports.</summary>
public enum MouseMessage
{
    WM_MOUSEMOVE = 0x0200,
    WM_LBUTTONDOWN = 0x0201,
    WM_LBUTTONUP = 0x0202,
    WM_RBUTTONUP = 0x0205,
    WM_MOUSEWHEEL = 0x020A,
}

/// <summary>Which way the wheel turned: Up away from the user, Down toward.</summary>
public enum WheelDirection
{
    Down = -1,
    Up = 1,
}

/// <summary>The wheel turn of a WM_MOUSEWHEEL.</summary>
public readonly struct MouseWheelData
{
    const int WHEEL_DELTA = 120;

    public MouseWheelData(int delta)
    {
        Direction = (WheelDirection)Math.Sign(delta);
        IsOneWheel = Math.Abs(delta) == WHEEL_DELTA;
    }

    public WheelDirection Direction { get; }

    /// <summary>Exactly one notch.</summary>
    public bool IsOneWheel { get; }
}

public class MouseHookedEventArgs : EventArgs
{
    public MouseHookedEventArgs(MouseMessage message, Point point, MouseWheelData wheelData)
    {
        Message = message;
        Point = point;
        WheelData = wheelData;
    }

    public MouseMessage Message { get; }

    /// <summary>Screen position in pixels.</summary>
    public Point Point { get; }

    public MouseWheelData WheelData { get; }
}

/// <summary>A low-level mouse hook on the thread that makes it; Dispose removes it.</summary>
public sealed class MouseHook : IDisposable
{
    const int WH_MOUSE_LL = 14;

    [StructLayout(LayoutKind.Sequential)]
    struct MSLLHOOKSTRUCT
    {
        public int x;
        public int y;
        public uint mouseData;
        public uint flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr GetModuleHandle(string? lpModuleName);

    // Held in a field: Windows keeps calling it, so the collector must not take it.
    readonly LowLevelMouseProc _proc;
    readonly EventHandler<MouseHookedEventArgs> _handler;
    IntPtr _hook;

    public MouseHook(EventHandler<MouseHookedEventArgs> handler)
    {
        _handler = handler;
        _proc = HookProc;
        _hook = SetWindowsHookEx(WH_MOUSE_LL, _proc, GetModuleHandle(null), 0);
    }

    IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
        var message = (MouseMessage)(int)wParam;
        if (nCode >= 0 && Enum.IsDefined(message))
        {
            var data = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
            var wheel = new MouseWheelData(message == MouseMessage.WM_MOUSEWHEEL ? (short)(data.mouseData >> 16) : 0);
            _handler(this, new MouseHookedEventArgs(message, new Point(data.x, data.y), wheel));
        }
        return CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    public void Dispose()
    {
        if (_hook == IntPtr.Zero)
            return;
        UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
    }
}
