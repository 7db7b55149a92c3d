/*
 * Reads the target path out of a Windows shortcut file through the shell's COM link object.
 * GetLinkFile creates that object, loads the .lnk into it through its IPersistFile side and asks
 * IShellLinkW for the path. It always releases the object afterwards. The declarations below only
 * describe the COM class and interface to the runtime.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace ControlLibrary;

public static class ShortCut
{
    /// <summary>The file a .lnk points to; empty when it cannot be read.</summary>
    public static string GetLinkFile(string lnk)
    {
        var link = (IShellLinkW)new ShellLink();
        // Read errors from COM, I/O or access give an empty string. Any other exception still
        // propagates, after the finally block has released the object.
        try
        {
            ((IPersistFile)link).Load(lnk, 0);
            var path = new StringBuilder(MaxPath);
            link.GetPath(path, path.Capacity, IntPtr.Zero, 0);
            return path.ToString();
        }
        catch (Exception e) when (e is COMException or IOException or UnauthorizedAccessException)
        {
            return string.Empty;
        }
        finally
        {
            Marshal.ReleaseComObject(link);
        }
    }

    internal const int MaxPath = 32767;
}

[ComImport]
[Guid("00021401-0000-0000-C000-000000000046")]
internal class ShellLink
{
}

/// <summary>
/// The methods must stay declared in the interface's own slot order, including those never called,
/// because calls go by position in the COM method table. Removing or reordering one makes GetPath
/// call a different method.
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("000214F9-0000-0000-C000-000000000046")]
internal interface IShellLinkW
{
    void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
    void GetIDList(out IntPtr ppidl);
    void SetIDList(IntPtr pidl);
    void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
    void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
    void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
    void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
    void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
    void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
    void GetHotkey(out short pwHotkey);
    void SetHotkey(short wHotkey);
    void GetShowCmd(out int piShowCmd);
    void SetShowCmd(int iShowCmd);
    void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
    void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
    void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
    void Resolve(IntPtr hwnd, uint fFlags);
    void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
}
