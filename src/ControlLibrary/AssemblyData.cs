using System.IO;
using System.Reflection;

namespace ControlLibrary;

public static class AssemblyData
{
    /// <summary>
    /// The program's data folder (plus sub) under the user's local application data, created if missing.
    /// </summary>
    public static string GetFilePath(Assembly assembly, string sub)
    {
        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            assembly.GetName().Name ?? string.Empty,
            sub);
        Directory.CreateDirectory(path);
        return path;
    }
}
