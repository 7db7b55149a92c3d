/*
 * Holds the version read from an assembly, together with settable text, icon and mode fields for
 * display.
 */
using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary;

/// <summary>
/// The program's version and what the About dialog shows.
/// </summary>
public class VersionInfo
{
    public VersionInfo(Assembly assembly)
    {
        Version = assembly.GetName().Version ?? new Version(0, 0, 0, 0);
        VersionStr = Version.ToString(3);
    }

    public Version Version { get; }
    public string VersionStr { get; }
    public string Title { get; set; } = string.Empty;
    public string VectorUrl { get; set; } = string.Empty;
    public string Copyright { get; set; } = string.Empty;
    public ImageSource? IconImage { get; set; }
    public bool DarkMode { get; set; }
    public bool AutoMode { get; set; }
}
