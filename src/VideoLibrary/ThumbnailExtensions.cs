/*
 * Converts extracted frames into WPF bitmaps. A frame can be scaled to a target width, with its
 * height following the frame's aspect ratio, and each scaled result is frozen.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoLibrary;

public static class ThumbnailExtensions
{
    public static BitmapSource ToBitmapSource(this ThumbnailFrame frame, int width = 0)
    {
        if (width == 0)
        {
            return frame.Bgra32;
        }
        // For example, a 1920×1080 frame at width 200 gives an aspect of 1.777… and a height of
        // 112.5.
        double aspect = frame.Bgra32.Width / frame.Bgra32.Height;
        return ResizeBitmapSource(frame.Bgra32, width, width / aspect);
    }
    public static BitmapSource ResizeBitmapSource(BitmapSource source, double width, double height)
    {
        // 縦横の倍率を求める
        double scaleX = width / source.PixelWidth;
        double scaleY = height / source.PixelHeight;

        // ScaleTransformを生成
        ScaleTransform scale = new ScaleTransform(scaleX, scaleY);

        // TransformedBitmapにソース画像とScaleTransformをセット
        TransformedBitmap transformedBitmap = new TransformedBitmap(source, scale);

        // 不変にする
        transformedBitmap.Freeze();

        // A frozen bitmap can be read from threads other than the one that created it.
        return transformedBitmap;
    }
}
