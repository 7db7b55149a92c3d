using System.Globalization;

namespace ControlLibrary;

public static class Lang
{
    /// <summary>
    /// Sets the UI culture to name ("ja-JP", "en-US"), or keeps the system's for "", and returns it.
    /// </summary>
    public static CultureInfo SetCultureInfo(string name)
    {
        CultureInfo culture = string.IsNullOrEmpty(name) ? CultureInfo.CurrentUICulture : new CultureInfo(name);
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        return culture;
    }
}
