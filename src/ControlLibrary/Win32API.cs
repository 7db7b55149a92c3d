/*
 * Wraps the user32 calls the program's windows need. SendString packs a string into WM_COPYDATA
 * for another window, and ReceiveString unpacks it on the other side. SystemMenu spots the
 * messages that would open the system menu. GetWindowPosition saves a window's placement as one
 * comma-separated text, and SetWindowPosition reads it back.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary;

public static class Win32API
{
    public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new(-4);

    public const int WM_SYSCOMMAND = 0x0112;
    public const int WM_COPYDATA = 0x004A;

    public static readonly IntPtr SC_SIZE = new(0xF000);
    public static readonly IntPtr SC_MOVE = new(0xF010);
    public static readonly IntPtr SC_MINIMIZE = new(0xF020);
    public static readonly IntPtr SC_MAXIMIZE = new(0xF030);
    public static readonly IntPtr SC_RESTORE = new(0xF120);

    const int WM_NCRBUTTONUP = 0x00A5;
    const int HTCAPTION = 2;
    const int HTSYSMENU = 3;
    const int SC_MOUSEMENU = 0xF090;
    const int SW_SHOWNORMAL = 1;
    const int SW_SHOWMINIMIZED = 2;

    [StructLayout(LayoutKind.Sequential)]
    struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Both placement calls need length set to the struct's size before they use it, as
    /// GetWindowPosition and SetWindowPosition do.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public int minX;
        public int minY;
        public int maxX;
        public int maxY;
        public RECT normal;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetProcessDpiAwarenessContext(IntPtr value);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

    /// <summary>The string a WM_COPYDATA message carries (sent by SendString).</summary>
    public static string ReceiveString(IntPtr lParam)
    {
        var data = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
        if (data.lpData == IntPtr.Zero || data.cbData <= 0)
            return string.Empty;
        // cbData counts bytes and each UTF-16 char takes two, so the 8 bytes SendString sends for
        // "abc" read as four chars, "abc\0", and the trailing null is trimmed off.
        return Marshal.PtrToStringUni(data.lpData, data.cbData / 2).TrimEnd('\0');
    }

    /// <summary>Sends a string to another window as WM_COPYDATA.</summary>
    internal static void SendString(IntPtr hWnd, string text)
    {
        IntPtr str = Marshal.StringToHGlobalUni(text);
        IntPtr cds = Marshal.AllocHGlobal(Marshal.SizeOf<COPYDATASTRUCT>());
        try
        {
            // The size includes the terminating null: "abc" gives (3 + 1) * 2 = 8 bytes.
            Marshal.StructureToPtr(new COPYDATASTRUCT
            {
                dwData = IntPtr.Zero,
                cbData = (text.Length + 1) * 2,
                lpData = str,
            }, cds, false);
            // SendMessage waits until the receiving window has handled the message, so by the time
            // the memory below is freed it has already been read.
            SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, cds);
        }
        finally
        {
            Marshal.FreeHGlobal(cds);
            Marshal.FreeHGlobal(str);
        }
    }

    /// <summary>
    /// Shows the window's own menu where Windows would open the system menu: a right-click on
    /// the title bar or the icon, or a click on the icon.
    /// </summary>
    public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
    {
        // For WM_NCRBUTTONUP, wParam holds the hit-test code of the spot that was clicked.
        bool open = msg switch
        {
            WM_NCRBUTTONUP => (int)wParam == HTCAPTION || (int)wParam == HTSYSMENU,
            // The low four bits of the command are used by Windows itself.
            WM_SYSCOMMAND => ((int)wParam & 0xFFF0) == SC_MOUSEMENU,
            _ => false,
        };
        if (!open)
            return;
        // handled is set only when the menu was shown, so every other message keeps its default
        // handling.
        show();
        handled = true;
    }

    /// <summary>The window's state and normal place as "showCmd,left,top,right,bottom".</summary>
    public static string GetWindowPosition(Window window)
    {
        var wp = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
        // A failed read gives an empty string, which SetWindowPosition rejects, so a failed save
        // restores nothing.
        if (!GetWindowPlacement(new WindowInteropHelper(window).Handle, ref wp))
            return string.Empty;
        // A normal window at 100,50 to 900,650 gives "1,100,50,900,650". Invariant digits keep the
        // text parseable in any culture, and negative coordinates survive as "-1920".
        return string.Join(",", new[] { wp.showCmd, wp.normal.Left, wp.normal.Top, wp.normal.Right, wp.normal.Bottom }
            .Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>Restores what GetWindowPosition saved; empty or malformed text leaves the window as it is.</summary>
    public static void SetWindowPosition(string position, Window window, bool flag1, bool flag2)
    {
        var parts = position.Split(',');
        // Exactly five fields are required, and any field that fails to parse returns before the
        // window is touched.
        if (parts.Length != 5)
            return;
        var values = new int[5];
        for (int i = 0; i < 5; i++)
        {
            if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                return;
        }
        var wp = new WINDOWPLACEMENT
        {
            length = Marshal.SizeOf<WINDOWPLACEMENT>(),
            // A window closed while minimized comes back normal.
            showCmd = values[0] == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : values[0],
            minX = -1,
            minY = -1,
            maxX = -1,
            maxY = -1,
            normal = new RECT { Left = values[1], Top = values[2], Right = values[3], Bottom = values[4] },
        };
        SetWindowPlacement(new WindowInteropHelper(window).Handle, ref wp);
    }
}
