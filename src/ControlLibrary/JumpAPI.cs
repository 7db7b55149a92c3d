using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shell;

namespace ControlLibrary;

/// <summary>The taskbar jump list of the program's app id.</summary>
public static class JumpAPI
{
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    static extern void SetCurrentProcessExplicitAppUserModelID(string appID);

    /// <summary>Gives the process the app id and a jump list showing its recent files.</summary>
    public static void CreateJumpList(string appId)
    {
        // The id must be set before the first window is shown.
        SetCurrentProcessExplicitAppUserModelID(appId);
        var jumpList = new JumpList { ShowRecentCategory = true };
        JumpList.SetJumpList(Application.Current, jumpList);
        jumpList.Apply();
    }

    /// <summary>Removes the recent files the shell keeps for the app id.</summary>
    public static void ClearJumpList(string appId)
    {
        var destinations = (IApplicationDestinations)new ApplicationDestinations();
        try
        {
            destinations.SetAppID(appId);
            // Fails when the shell holds nothing for the id yet, which is already clear.
            _ = destinations.RemoveAllDestinations();
        }
        finally
        {
            Marshal.ReleaseComObject(destinations);
        }
    }

    [ComImport]
    [Guid("86c14003-4d6b-4ef3-a7b4-0506663b2e68")]
    class ApplicationDestinations
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("12337d35-94c6-48a0-bce7-6a9c69d4d600")]
    interface IApplicationDestinations
    {
        void SetAppID([MarshalAs(UnmanagedType.LPWStr)] string pszAppID);
        void RemoveDestination([MarshalAs(UnmanagedType.IUnknown)] object punk);
        [PreserveSig]
        int RemoveAllDestinations();
    }
}
