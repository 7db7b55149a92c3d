using System.Windows.Media.Imaging;

namespace FileThumbnail;

/// <summary>
/// One scene: its picture and its time in the media.
/// </summary>
public class THUMB
{
    public BitmapSource? bitmap { get; set; }
    public TimeSpan time { get; set; }
}
