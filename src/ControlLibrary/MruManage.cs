using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using FileThumbnail;
using Resources = ControlLibrary.Properties.Resources;

namespace ControlLibrary;

/// <summary>
/// A recent file and its tip: its scene picture, the not-found text, or null.
/// </summary>
public class MRUFile
{
    public string file { get; set; } = string.Empty;
    public object? tip { get; set; }
}

/// <summary>
/// The recent files: the list, the "Recent files" menu and the tips of the settings dialog.
/// The list keeping touches no WPF type; the menu, icons and tips are kept in their own methods.
/// </summary>
public class MruManage
{
    const int TipWidth = 200;
    const int TipHeight = 136;

    // Extension -> pack URI of its icon, shared by every list (IconImage is static).
    static readonly Dictionary<string, string> _icons = new(StringComparer.OrdinalIgnoreCase);

    // Loaded scene pictures by file; missing files and files without a picture are looked up again.
    readonly Dictionary<string, object> _tips = new(StringComparer.OrdinalIgnoreCase);
    string _folder = string.Empty;
    int _max;
    bool _flag;

    public event RoutedEventHandler? ClickEvent;
    public event RoutedEventHandler? OpenFileEvent;

    public MruManage(bool flag)
    {
        // The flag's meaning shows nowhere in the callers; it is kept for them.
    }

    public List<string> MRUList { get; } = new();
    public int Count => MRUList.Count;

    // folder holds the scene pictures, max caps the list and flag goes to SceneTip.
    public void Initialize(string folder, int max, bool flag, string[] exts)
    {
        _folder = folder;
        _max = max;
        _flag = flag;
    }

    public void AddIcon(string ext, string packUri) => _icons[ext] = packUri;

    // The list becomes list, without repeats, capped.
    public void Create(List<string> list)
    {
        MRUList.Clear();
        foreach (string file in list)
        {
            if (MRUList.Count < _max && !MRUList.Contains(file, StringComparer.OrdinalIgnoreCase))
            {
                MRUList.Add(file);
            }
        }
    }

    // The settings dialog's list replaces the list.
    public void Merge(List<string> list) => Create(list);

    // file goes to the top, the list capped.
    public void Update(string file)
    {
        MRUList.RemoveAll(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase));
        MRUList.Insert(0, file);
        if (_max < MRUList.Count)
        {
            MRUList.RemoveRange(_max, MRUList.Count - _max);
        }
    }

    // The menu's ItemCollection is taken as an IList, so callers of Update(string) need no WPF reference.
    public void SetMenu(IList items)
    {
        items.Clear();
        Update(items);
    }

    // Adds an item per file (its click raises ClickEvent with the path as sender) and an Open item.
    public void Update(IList? items)
    {
        if (items == null)
        {
            return;
        }
        foreach (string file in MRUList)
        {
            // A doubled underscore shows as one instead of marking an access key.
            var item = new MenuItem { Header = file.Replace("_", "__"), Icon = IconImage(file) };
            item.Click += (s, e) => ClickEvent?.Invoke(file, e);
            items.Add(item);
        }
        var open = new MenuItem { Header = Resources.M_Open };
        open.Click += (s, e) => OpenFileEvent?.Invoke(this, e);
        items.Add(open);
    }

    // The files with their tips, for the settings dialog.
    public async Task<List<MRUFile>> Update()
    {
        var list = new List<MRUFile>();
        // A copy: the list may change while a tip loads.
        foreach (string file in MRUList.ToList())
        {
            object? tip = (_tips.TryGetValue(file, out object? cached) && File.Exists(file)) ? cached : await LoadTip(file);
            list.Add(new MRUFile { file = file, tip = tip });
        }
        return list;
    }

    // Reloads the tip of file after its scene picture was rewritten.
    public async Task ImageUpdate(string file, bool flag)
    {
        await LoadTip(file);
    }

    // After start-up: one warning naming the recent files that are gone. They stay listed.
    public void CheckMRU(Window owner, string caption)
    {
        List<string> missing = MRUList.Where(f => !File.Exists(f)).ToList();
        if (missing.Count == 0)
        {
            return;
        }
        MsgBox.Show(owner, Resources.MR_E_NotF + "\n" + string.Join("\n", missing), caption,
            MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>
    /// A 16 x 16 icon of file: the added icon of its extension, else the shell's icon of its type.
    /// </summary>
    public static Image IconImage(string? file)
    {
        var image = new Image { Width = 16, Height = 16 };
        if (string.IsNullOrEmpty(file))
        {
            return image;
        }
        if (_icons.TryGetValue(Path.GetExtension(file), out string? uri))
        {
            image.Source = new BitmapImage(new Uri(uri));
        }
        else
        {
            image.Source = ShellIcon(file);
        }
        return image;
    }

    async Task<object?> LoadTip(string file)
    {
        object? tip = await ThumbnailImage.SceneTip(file, _folder, Resources.MR_E_NotF, _flag, TipWidth, TipHeight);
        if (tip is null or string)
        {
            _tips.Remove(file);
        }
        else
        {
            _tips[file] = tip;
        }
        return tip;
    }

    static BitmapSource? ShellIcon(string file)
    {
        // By the file's type, so a missing file gets its icon too.
        var info = new SHFILEINFO();
        IntPtr result = SHGetFileInfo(file, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf<SHFILEINFO>(),
            SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
        if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
        {
            return null;
        }
        try
        {
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
        finally
        {
            DestroyIcon(info.hIcon);
        }
    }

    const uint SHGFI_ICON = 0x100;
    const uint SHGFI_SMALLICON = 0x1;
    const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
    static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool DestroyIcon(IntPtr hIcon);
}
