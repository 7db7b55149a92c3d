using System.Runtime.InteropServices;
using System.Windows;

namespace ControlLibrary;

/// <summary>Keeps the screen saver and sleep away while playing.</summary>
public static class Suppresses
{
    const uint ES_SYSTEM_REQUIRED = 0x00000001;
    const uint ES_DISPLAY_REQUIRED = 0x00000002;
    const uint ES_CONTINUOUS = 0x80000000;

    [DllImport("kernel32.dll")]
    static extern uint SetThreadExecutionState(uint esFlags);

    /// <summary>on: keep the system (and with display, the screen) awake; off: let them rest again.</summary>
    public static void Saver(bool on, bool display)
    {
        uint flags = ES_CONTINUOUS;
        if (on)
            flags |= ES_SYSTEM_REQUIRED | (display ? ES_DISPLAY_REQUIRED : 0);
        // The state belongs to the thread that sets it, and callers are LibVLC's threads:
        // set it on the UI thread so that off clears what on set.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
            SetThreadExecutionState(flags);
        else
            dispatcher.BeginInvoke(() => SetThreadExecutionState(flags));
    }
}
