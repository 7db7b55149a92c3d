using System.Diagnostics;

namespace ControlLibrary;

/// <summary>Tells the first running copy of the program from later ones by a named mutex.</summary>
public class CurrentApp
{
    Mutex? _mutex;

    /// <summary>
    /// True for the first copy with this key, which then holds it until Close. A later copy gets
    /// false and, with send, hands data to the first copy's window as WM_COPYDATA.
    /// </summary>
    public bool CheckCurrent(string key, string data, bool send = false)
    {
        var mutex = new Mutex(true, key, out bool createdNew);
        if (createdNew)
        {
            _mutex = mutex;
            return true;
        }
        // Holding no handle, so the key is free once the first copy closes.
        mutex.Dispose();
        if (send)
        {
            IntPtr window = FirstWindow();
            if (window != IntPtr.Zero)
                Win32API.SendString(window, data);
        }
        return false;
    }

    /// <summary>Frees the key for the next copy.</summary>
    public void Close()
    {
        if (_mutex == null)
            return;
        _mutex.ReleaseMutex();
        _mutex.Dispose();
        _mutex = null;
    }

    static IntPtr FirstWindow()
    {
        using var current = Process.GetCurrentProcess();
        foreach (var process in Process.GetProcessesByName(current.ProcessName))
        {
            using (process)
            {
                if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero)
                    return process.MainWindowHandle;
            }
        }
        return IntPtr.Zero;
    }
}
