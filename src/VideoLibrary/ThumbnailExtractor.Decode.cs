/*
 * Decodes frames of a file's main video stream with FFmpeg at requested times and returns them as
 * frozen BGRA32 WPF bitmaps. For each requested second, GetThumbnails seeks back to a keyframe at
 * or before the target and flushes the decoder. DecodeUntil then decodes forward until a frame
 * reaches the target, and ToBgra32 copies that frame's pixels into a managed bitmap. Two frames,
 * frame and last, are passed by ref and swapped so that the newest frame before the target is kept
 * without allocating. Every FFmpeg object is freed in the finally block, also on error or
 * cancellation.
 */
using FFmpeg.AutoGen;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoLibrary;

public partial class ThumbnailExtractor
{
    public unsafe IList<ThumbnailFrame> GetThumbnails(string filePath, IList<double> seconds, CancellationToken ct)
    {
        var result = new List<ThumbnailFrame>();
        AVFormatContext* fmt = null;
        // Opened before the try block, so a failed open leaves nothing for the finally block to
        // close.
        if (ffmpeg.avformat_open_input(&fmt, filePath, null, null) != 0)
            throw new Exception("Could not open input");
        AVCodecContext* codec = null;
        AVPacket* packet = null;
        AVFrame* frame = null;
        AVFrame* last = null;
        try
        {
            if (ffmpeg.avformat_find_stream_info(fmt, null) < 0)
                throw new Exception("Could not find stream info");

            AVCodec* decoder = null;
            // Sets decoder to the codec matching the chosen stream and returns that stream's
            // index.
            int index = ffmpeg.av_find_best_stream(fmt, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &decoder, 0);
            // No video stream (a music file): no time yields a frame.
            if (index < 0 || decoder == null) return result;

            AVStream* stream = fmt->streams[index];
            codec = ffmpeg.avcodec_alloc_context3(decoder);
            if (codec == null || ffmpeg.avcodec_parameters_to_context(codec, stream->codecpar) < 0
                || ffmpeg.avcodec_open2(codec, decoder, null) < 0)
                throw new Exception("Could not open codec");

            packet = ffmpeg.av_packet_alloc();
            frame = ffmpeg.av_frame_alloc();
            last = ffmpeg.av_frame_alloc();

            double timeBase = ffmpeg.av_q2d(stream->time_base);
            // A missing start time counts as 0, so targets are offsets from the start of the
            // stream.
            long start = stream->start_time == ffmpeg.AV_NOPTS_VALUE ? 0 : stream->start_time;

            foreach (double t in seconds)
            {
                ct.ThrowIfCancellationRequested();

                // Converts seconds to stream time-base units. For example, with a time base of
                // 1/90000, t = 2 gives 180000 plus start.
                long target = start + (long)(t / timeBase);
                // A failed seek skips this time, so result may hold fewer entries than seconds.
                if (ffmpeg.av_seek_frame(fmt, index, target, ffmpeg.AVSEEK_FLAG_BACKWARD) < 0) continue;
                // Flushing drops frames decoded before the seek, which would otherwise come out
                // first.
                ffmpeg.avcodec_flush_buffers(codec);
                // Clears last so that the end-of-stream check in DecodeUntil cannot return a frame
                // kept from the previous time.
                ffmpeg.av_frame_unref(last);

                // frame and last may come back swapped, and found points at one of them.
                AVFrame* found = DecodeUntil(fmt, codec, packet, index, target, ref frame, ref last);
                if (found == null) continue;

                // ToBgra32 copies the pixels into a managed buffer, so both frames can be released
                // right after.
                result.Add(new ThumbnailFrame { TargetSeconds = t, Bgra32 = ToBgra32(found) });
                ffmpeg.av_frame_unref(frame);
                ffmpeg.av_frame_unref(last);
            }
            return result;
        }
        finally
        {
            // This also runs after the early return for a file with no video stream, where these
            // pointers are still null; these FFmpeg free calls accept a pointer to null.
            ffmpeg.av_frame_free(&last);
            ffmpeg.av_frame_free(&frame);
            ffmpeg.av_packet_free(&packet);
            ffmpeg.avcodec_free_context(&codec);
            ffmpeg.avformat_close_input(&fmt);
        }
    }

    // Reads and decodes from the seek point until a frame at or past target. At the end of the
    // stream the last decoded frame is returned, or null when none was decoded.
    private static unsafe AVFrame* DecodeUntil(AVFormatContext* fmt, AVCodecContext* codec, AVPacket* packet,
        int index, long target, ref AVFrame* frame, ref AVFrame* last)
    {
        // Set once the file runs out of packets; from then on the decoder only gives out frames it
        // already holds.
        bool draining = false;
        while (true)
        {
            if (!draining)
            {
                if (ffmpeg.av_read_frame(fmt, packet) < 0)
                {
                    // End of stream: a null packet makes the decoder give out its held frames.
                    draining = true;
                    ffmpeg.avcodec_send_packet(codec, null);
                }
                else
                {
                    // Packets of other streams, such as audio, are dropped without being sent to
                    // the decoder.
                    bool ours = packet->stream_index == index;
                    int sent = ours ? ffmpeg.avcodec_send_packet(codec, packet) : 0;
                    ffmpeg.av_packet_unref(packet);
                    // Skipped packets produce no new frame, so the receive loop is not needed.
                    if (!ours || sent < 0) continue;
                }
            }

            while (ffmpeg.avcodec_receive_frame(codec, frame) == 0)
            {
                // The best-effort timestamp is preferred and pts is the fallback; both are in
                // stream time-base units, like target.
                long pts = frame->best_effort_timestamp != ffmpeg.AV_NOPTS_VALUE ? frame->best_effort_timestamp : frame->pts;
                // A frame without any timestamp cannot be compared with the target, so it is taken
                // as it is.
                if (pts == ffmpeg.AV_NOPTS_VALUE || pts >= target) return frame;

                // Keep this frame as the last one; the next receive reuses the older one.
                AVFrame* swap = last;
                last = frame;
                // avcodec_receive_frame unreferences its frame before filling it, so reusing the
                // older frame is allowed.
                frame = swap;
            }

            // Reached when the drained decoder has no more frames. For example, with target 180000
            // and frames at 176000 and 178000 before the end, the frame at 178000 comes back.
            if (draining) return last->data[0] != null ? last : null;
        }
    }

    private static unsafe BitmapSource ToBgra32(AVFrame* frame)
    {
        int width = frame->width;
        int height = frame->height;
        // Four bytes per pixel with no row padding; 640x360 gives a stride of 2560 and a buffer of
        // 921600 bytes.
        int stride = width * 4;
        byte[] buffer = new byte[stride * height];

        // The source and destination sizes are the same, so only the pixel format changes.
        SwsContext* sws = ffmpeg.sws_getContext(width, height, (AVPixelFormat)frame->format,
            width, height, AVPixelFormat.AV_PIX_FMT_BGRA, ffmpeg.SWS_BILINEAR, null, null, null);
        if (sws == null)
            throw new Exception("Could not create scaler");
        try
        {
            fixed (byte* dst = buffer)
            {
                // BGRA is a single plane, so one destination pointer and one stride are passed.
                ffmpeg.sws_scale(sws, frame->data, frame->linesize, 0, height, new[] { dst }, new[] { stride });
            }
        }
        finally
        {
            ffmpeg.sws_freeContext(sws);
        }

        BitmapSource bmp = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, buffer, stride);
        // Freezing makes the bitmap read-only and lets threads other than the one that made it use
        // it.
        bmp.Freeze();
        return bmp;
    }
}
