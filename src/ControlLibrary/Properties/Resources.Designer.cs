#nullable enable

using System.Globalization;
using System.Resources;

namespace ControlLibrary.Properties;

/// <summary>
/// The library's strings (Resources.resx, Resources.ja-JP.resx), public for XAML's x:Static and the program.
/// </summary>
public class Resources
{
    static ResourceManager? resourceMan;

    public static ResourceManager ResourceManager
        => resourceMan ??= new ResourceManager("ControlLibrary.Properties.Resources", typeof(Resources).Assembly);

    // Overrides the current UI culture for these strings when set.
    public static CultureInfo? Culture { get; set; }

    // Menu text "Open file...".
    public static string M_Open => ResourceManager.GetString("M_Open", Culture)!;

    // The message for a file that is gone.
    public static string MR_E_NotF => ResourceManager.GetString("MR_E_NotF", Culture)!;
}
