using System.Windows;
using Microsoft.Win32;

namespace ControlLibrary;

public enum FolderResult
{
    OK,
    Cancel,
}

/// <summary>
/// Picks a folder with the system's folder dialog.
/// </summary>
public class FolderOpenDialog
{
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// The folder the dialog opens in; after OK, the folder picked.
    /// </summary>
    public string SelectedPath { get; set; } = string.Empty;

    public FolderResult ShowDialog(Window owner)
    {
        var dlg = new OpenFolderDialog
        {
            Title = Title,
            InitialDirectory = SelectedPath,
        };
        if (dlg.ShowDialog(owner) != true)
            return FolderResult.Cancel;

        SelectedPath = dlg.FolderName;
        return FolderResult.OK;
    }
}
