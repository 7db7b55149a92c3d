/*
 * Pairs a thumbnail bitmap with the position, in seconds, it targets.
 */
using System.Windows.Media.Imaging;


namespace VideoLibrary;

public class ThumbnailFrame
{
    public double TargetSeconds { get; init; }
    public BitmapSource Bgra32 { get; init; } = default!;
}
