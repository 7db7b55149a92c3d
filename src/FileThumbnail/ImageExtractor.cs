using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileThumbnail;

public enum ThumbnailType
{
    Folder,
}

public static class ImageExtractor
{
    /// <summary>
    /// The picture of a music file: with Folder, the cover (folder.jpg) of the folder that holds it,
    /// scaled to fit width x height; null when there is none.
    /// </summary>
    public static Task<BitmapSource?> GetThumbnailAsync(string file, int width, int height, ThumbnailType type)
    {
        string cover = Path.Combine(Path.GetDirectoryName(file) ?? string.Empty, "folder.jpg");
        return Task.Run(() =>
        {
            if (!File.Exists(cover))
            {
                return null;
            }
            BitmapSource source = ThumbnailImage.LoadImage(cover);
            double scale = Math.Min((double)width / source.PixelWidth, (double)height / source.PixelHeight);
            var scaled = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            scaled.Freeze();
            return (BitmapSource?)scaled;
        });
    }
}
