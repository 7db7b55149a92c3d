using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileThumbnail;

/// <summary>
/// The scene pictures of the current file: the marked scenes and the evenly spaced previews.
/// </summary>
public class ThumbnailImage
{
    public delegate void EndThumbnailHandler(object sender, bool isThumb);
    public event EndThumbnailHandler? EndThumbnail;

    private readonly int _max;
    private int _width = 200;
    // The make that is running; null when none is, or when it was cancelled.
    private object? _run;

    public ThumbnailImage(int max)
    {
        _max = max;
    }

    public bool isThumb { get; private set; }
    public string FileName { get; private set; } = string.Empty;
    // Both lists keep their identity for the object's life: callers hold on to them.
    public List<THUMB> vScene { get; } = new();
    public List<THUMB> vPreview { get; } = new();

    public void SetThumbnail(List<THUMB> list, int kind)
    {
        List<THUMB> target = (kind == 1) ? vScene : vPreview;
        target.Clear();
        target.AddRange((kind == 1) ? list.Take(_max) : list);
    }

    public async Task Thumbnail(string file, List<long> marks, int width, int count)
    {
        isThumb = false;
        vScene.Clear();
        vPreview.Clear();
        FileName = file;
        _width = width;
        object run = new();
        _run = run;

        // Decoding is slow, so the generator runs off the caller's thread.
        await Task.Run(() => ImageGenerator.Create(file, this, marks, width, count));

        if (_run != run)
        {
            return;
        }
        _run = null;
        isThumb = true;
        EndThumbnail?.Invoke(this, isThumb);
    }

    public void Cancel()
    {
        if (_run == null)
        {
            return;
        }
        _run = null;
        ImageGenerator.Cancel();
    }

    public async Task Favorite(string file, TimeSpan pos)
    {
        BitmapSource? image = await Task.Run(() => ImageGenerator.Scene(file, pos, _width));
        if (_max <= vScene.Count)
        {
            vScene.RemoveAt(0);
        }
        vScene.Add(new THUMB() { bitmap = image, time = pos });
    }

    public static string NameConvert(string path)
    {
        // Windows paths ignore case, so the same file gives the same name however it is spelled.
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(path.ToUpperInvariant()));
        return Convert.ToHexString(hash);
    }

    public static async Task SceneToFile(string file, string folder, TimeSpan pos, string? copyTo, int width)
    {
        BitmapSource? image = await Task.Run(() => ImageGenerator.Scene(file, pos, width));
        if (image == null)
        {
            return;
        }
        SceneToFile(Path.Combine(folder, NameConvert(file) + ".png"), image);
        if (!string.IsNullOrEmpty(copyTo))
        {
            SceneToFile(copyTo, image);
        }
    }

    public static void SceneToFile(string path, BitmapSource image)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using FileStream fs = new FileStream(path, FileMode.Create);
        encoder.Save(fs);
    }

    public static async Task<object?> SceneTip(string file, string folder, string notFound, bool flag, int width, int height)
    {
        if (!File.Exists(file))
        {
            return notFound;
        }
        string png = Path.Combine(folder, NameConvert(file) + ".png");
        if (!File.Exists(png))
        {
            return null;
        }
        BitmapSource source = await Task.Run(() => LoadImage(png));
        return new Image() { Source = source, Width = width, Height = height, Stretch = Stretch.Uniform };
    }

    // Reads the whole file first, so the picture is not left locked while it is shown.
    internal static BitmapSource LoadImage(string path)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(File.ReadAllBytes(path));
        image.EndInit();
        image.Freeze();
        return image;
    }
}
