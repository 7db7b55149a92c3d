/*
 * Decouples the thumbnail code from the decoder: the player subscribes handlers to these events,
 * and the internal methods forward calls to them.
 */
using System.Windows.Media.Imaging;

namespace FileThumbnail;

public delegate BitmapSource? SceneImageHandler(string file, TimeSpan pos, int width);
public delegate Task ThumbnailHandler(string file, ThumbnailImage image, List<long> marks, int width, int count);

/// <summary>
/// The player registers here the work that needs a decoder; ThumbnailImage calls it.
/// </summary>
public static class ImageGenerator
{
    public static event SceneImageHandler? SceneToImage;
    public static event ThumbnailHandler? CreateThumbnail;
    public static event Action? CancelThumbnail;

    internal static BitmapSource? Scene(string file, TimeSpan pos, int width) => SceneToImage?.Invoke(file, pos, width);

    /// <summary>
    /// With no handler a completed task is returned, so ThumbnailImage.Thumbnail finishes at once
    /// and reports ready with empty lists.
    /// </summary>
    internal static Task Create(string file, ThumbnailImage image, List<long> marks, int width, int count)
        => CreateThumbnail?.Invoke(file, image, marks, width, count) ?? Task.CompletedTask;

    internal static void Cancel() => CancelThumbnail?.Invoke();
}
