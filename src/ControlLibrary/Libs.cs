using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary;

public static class Libs
{
    /// <summary>What SendToFile writes: the link's name, its batch file, and how the program is started.</summary>
    public class ShortData
    {
        public string appName = string.Empty;
        public string linkFile = string.Empty;
        public string batchFile = string.Empty;
        public string description = string.Empty;
        public string argment = string.Empty;
        public bool japan;
        public int iconNo;
    }

    const int SM_CXSIZEFRAME = 32;
    const int SM_CYSIZEFRAME = 33;
    const int SM_CYCAPTION = 4;
    const int SM_CXPADDEDBORDER = 92;
    const uint MONITOR_DEFAULTTONEAREST = 2;
    const int SW_SHOWMINNOACTIVE = 7;

    [StructLayout(LayoutKind.Sequential)]
    struct MONITORINFO
    {
        public int cbSize;
        public Win32API.RECT rcMonitor;
        public Win32API.RECT rcWork;
        public uint dwFlags;
    }

    [DllImport("user32.dll")]
    static extern uint GetDpiForSystem();

    [DllImport("user32.dll")]
    static extern uint GetDpiForWindow(IntPtr hwnd);

    [DllImport("user32.dll")]
    static extern int GetSystemMetricsForDpi(int nIndex, uint dpi);

    [DllImport("user32.dll")]
    static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    [DllImport("kernel32.dll")]
    static extern uint GetOEMCP();

    /// <summary>
    /// The text read as T (string, int, bool, double or Version); a double in the current culture,
    /// the one Settings.Save writes it with, an int in the invariant one. current when the text is
    /// empty or does not parse.
    /// </summary>
    public static T CheckValue<T>(string text, T current)
    {
        if (string.IsNullOrEmpty(text))
            return current;
        object? value;
        if (typeof(T) == typeof(string))
            value = text;
        else if (typeof(T) == typeof(int))
            value = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;
        else if (typeof(T) == typeof(bool))
            value = bool.TryParse(text, out bool b) ? b : null;
        else if (typeof(T) == typeof(double))
            value = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ? d : null;
        else if (typeof(T) == typeof(Version))
            value = Version.TryParse(text, out Version? v) ? v : null;
        else
            throw new NotSupportedException(typeof(T).Name);
        return value is T result ? result : current;
    }

    /// <summary>The system DPI as a scale (1.0 at 96 dpi).</summary>
    public static DpiScale GetPrimaryScreenScale()
    {
        double scale = GetDpiForSystem() / 96.0;
        return new DpiScale(scale, scale);
    }

    /// <summary>The scale of the monitor the window is on; the system's while it has no window.</summary>
    public static DpiScale GetDpi(IntPtr hwnd)
    {
        uint dpi = GetDpiForWindow(hwnd);
        if (dpi == 0)
            dpi = GetDpiForSystem();
        return new DpiScale(dpi / 96.0, dpi / 96.0);
    }

    /// <summary>The work area of the window's monitor, in pixels.</summary>
    public static Rect GetScreen(IntPtr hwnd)
    {
        var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
        GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info);
        var r = info.rcWork;
        return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
    }

    /// <summary>
    /// What a sizable window's frame adds to its client size at 96 dpi: the sizing border
    /// counted <paramref name="edges"/> times (2: both sides) and, for y, the caption.
    /// </summary>
    public static void BorderSize(out int x, out int y, int edges)
    {
        int padded = GetSystemMetricsForDpi(SM_CXPADDEDBORDER, 96);
        x = edges * (GetSystemMetricsForDpi(SM_CXSIZEFRAME, 96) + padded);
        y = edges * (GetSystemMetricsForDpi(SM_CYSIZEFRAME, 96) + padded) + GetSystemMetricsForDpi(SM_CYCAPTION, 96);
    }

    /// <summary>The nearest ancestor of type T in the visual tree, or null.</summary>
    // Constrained to class, not DependencyObject: a constraint is loaded with the type, and
    // CheckValue must load where WPF does not.
    public static T? FindAncestor<T>(DependencyObject? child) where T : class
    {
        var current = child == null ? null : VisualTreeHelper.GetParent(child);
        while (current != null && current is not T)
            current = VisualTreeHelper.GetParent(current);
        return current as T;
    }

    /// <summary>
    /// Writes the batch file that starts this program with data.argment and the sent files, and
    /// its shortcut in the user's SendTo folder; with del removes both. Then tells the user.
    /// </summary>
    public static void SendToFile(ShortData data, string? option, bool del, Window owner)
    {
        string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), data.linkFile);
        string text;
        MessageBoxImage image = MessageBoxImage.Information;
        try
        {
            if (del)
            {
                File.Delete(link);
                File.Delete(data.batchFile);
                text = data.japan ? "「送る」からショートカットを削除しました。" : "The shortcut was removed from Send To.";
            }
            else
            {
                WriteBatch(data);
                WriteLink(data, link);
                text = data.japan ? "「送る」にショートカットを作成しました。" : "The shortcut was created in Send To.";
            }
            text += "\n" + link;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or COMException)
        {
            text = (data.japan ? "「送る」のショートカットを更新できませんでした。" : "The Send To shortcut could not be updated.")
                + "\n" + e.Message;
            image = MessageBoxImage.Error;
        }
        MsgBox.Show(owner, text, data.appName, MessageBoxButton.OK, image);
    }

    static void WriteBatch(ShortData data)
    {
        // cmd reads a batch file in the console's code page, the OEM one.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var encoding = Encoding.GetEncoding((int)GetOEMCP());
        // start lets the console close at once instead of waiting for the program.
        File.WriteAllText(data.batchFile,
            $"@echo off\r\nstart \"\" \"{Environment.ProcessPath}\" {data.argment} %*\r\n", encoding);
    }

    static void WriteLink(ShortData data, string link)
    {
        var shell = (IShellLinkW)new ShellLink();
        try
        {
            shell.SetPath(data.batchFile);
            shell.SetDescription(data.description);
            shell.SetIconLocation(Environment.ProcessPath ?? string.Empty, data.iconNo);
            // Keeps the batch file's console out of sight.
            shell.SetShowCmd(SW_SHOWMINNOACTIVE);
            ((IPersistFile)shell).Save(link, true);
        }
        finally
        {
            Marshal.ReleaseComObject(shell);
        }
    }
}
