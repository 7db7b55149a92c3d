/*
 * Locates FFmpeg, reads a file's duration and turns that duration into seek times for thumbnails.
 * CreateThumbnails chains the duration, the seek list and frame extraction, while GetThumbnailAt
 * asks for a single time.
 */
using FFmpeg.AutoGen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;



namespace VideoLibrary;

public partial class ThumbnailExtractor
{
    /// <summary>
    /// Runs before first use, pointing FFmpeg at an "ffmpeg" folder under the application
    /// directory; SetFFmpegPath can override this later.
    /// </summary>
    static ThumbnailExtractor()
    {
        ffmpeg.RootPath = Path.Combine(AppContext.BaseDirectory, "ffmpeg");
    }

    public static void SetFFmpegPath(string path)
    {
        ffmpeg.RootPath = path;
    }

    public ThumbnailFrame? GetThumbnailAt(string filePath, double seconds)
    {
        IList<ThumbnailFrame> frames = GetThumbnails(filePath, new List<double>() { seconds }, default);
        // Anything other than exactly one returned frame yields null.
        if(frames.Count != 1) return null;
        return frames[0];
    }

    public IList<ThumbnailFrame> CreateThumbnails(string filePath, int thumbnailCount, CancellationToken cancellationToken = default)
    {
        double durationSec = GetDurationSeconds(filePath);

        List<double> seekList = CreateSeekList(durationSec, thumbnailCount);
        return GetThumbnails(filePath, seekList, cancellationToken);
    }

    public static unsafe double GetDurationSeconds(string filePath)
    {
        AVFormatContext* fmt = null;
        if (ffmpeg.avformat_open_input(&fmt, filePath, null, null) != 0)
            throw new Exception("Could not open input");
        try
        {
            if (ffmpeg.avformat_find_stream_info(fmt, null) < 0)
                throw new Exception("Could not find stream info");

            long d = fmt->duration;
            if (d <= 0) return 0;

            // The duration is in AV_TIME_BASE units, so 90,000,000 becomes 90 s; an unknown or
            // non-positive duration returns 0.
            return d / (double)ffmpeg.AV_TIME_BASE;
        }
        finally
        {
            ffmpeg.avformat_close_input(&fmt);
        }
    }

    public static List<double> CreateSeekList(double durationSec, int thumbnailCount)
    {
        var list = new List<double>();
        if (durationSec <= 0 || thumbnailCount <= 0) return list;

        // start/endのマージン
        double margin = 2.0;

        double end = durationSec - margin;

        double span = end / thumbnailCount;
        double now = 0 < end ? margin : 0;
        // Example: 100 s and 26 thumbnails gives end=98 and span≈3.77; because that is under 30,
        // span becomes 49, giving times 2 and 51. For 1000 s, span≈38.4 stays, giving 26 times
        // starting at 2.
        if (end < span || span < 30)
            span = end / 2;

        // A duration of 2 s or less makes end ≤ 0, so the loop adds nothing and the list stays
        // empty.
        for (double t = now; t < end; t += span)
            list.Add(t);

        return list;
    }
}
