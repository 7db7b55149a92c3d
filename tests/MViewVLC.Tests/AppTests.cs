/*
 * Checks that MediaExtensions accepts only exact lowercase extensions with their dot, and that its
 * dialog filter is made of label and pattern pairs. Also checks that the registered playback
 * service hands out one shared LibVLC, and that this LibVLC can play a generated two-second silent
 * WAV file.
 */
using LibVLCSharp.Shared;
using Microsoft.Extensions.DependencyInjection;
using VLCLibHelper;

namespace MViewVLC.Tests;

public class MediaExtensionsTests
{
    [Theory]
    [InlineData(".mp4", true)]
    [InlineData(".wav", true)]
    [InlineData(".mvlc", true)]
    [InlineData(".MP4", false)]
    [InlineData("mp4", false)]
    public void SupportsExactLowerCaseExtensionsWithTheirDot(string ext, bool supported)
    {
        // Per the data, matching is case-sensitive and needs the leading dot.
        Assert.Equal(supported, MediaExtensions.isSupport(ext));
    }

    [Fact]
    public void FilterIsLabelAndPatternPairs()
    {
        string[] parts = MediaExtensions.Filter.Split('|');
        // Eight parts make four label and pattern pairs, so the patterns sit at the odd indexes.
        Assert.Equal(8, parts.Length);
        Assert.Equal("Music Files(*.mp3;*.wma;*.wav)", parts[4]);
        Assert.Equal("*.mp3;*.wma;*.wav", parts[5]);
        Assert.Equal("*.mvlc;*.mvap", parts[7]);
        // The first pattern holds every kind.
        Assert.EndsWith(";*.mp3;*.wma;*.wav;*.mvlc;*.mvap", parts[1]);
    }
}

public class PlaybackServiceTests
{
    [Fact]
    public async Task SharesOneLibVlcThatPlaysAWav()
    {
        // Loads the native LibVLC library before any LibVLC object is created.
        Core.Initialize();
        // Registered as App.OnStartup registers it.
        var services = new ServiceCollection();
        services.AddSingleton<IPlaybackService, PlaybackService>();
        await using ServiceProvider provider = services.BuildServiceProvider();

        LibVLC libVLC = await provider.GetRequiredService<IPlaybackService>().GetLibVlcAsync();
        // As a singleton, the second resolve must hand back the same LibVLC.
        Assert.Same(libVLC, await provider.GetRequiredService<IPlaybackService>().GetLibVlcAsync());

        // A unique temp name keeps parallel or repeated runs from sharing a file.
        string wav = Path.Combine(Path.GetTempPath(), $"mviewvlc-{Guid.NewGuid():N}.wav");
        // 8000 Hz for 2 s gives 32000 bytes of samples.
        WriteSilence(wav, 8000, 2);
        try
        {
            using var media = new Media(libVLC, wav, FromType.FromPath);
            using var player = new MediaPlayer(libVLC);
            // Continuations leave LibVLC's event thread: calling the player from there would deadlock.
            var length = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);
            player.LengthChanged += (s, e) => length.TrySetResult(e.Length);
            player.EncounteredError += (s, e) => length.TrySetException(new Exception("LibVLC could not play the file"));
            Assert.True(player.Play(media));

            // WhenAny returns length.Task only if the length or an error arrives within 20 s. An
            // error leaves the task faulted, so the await below throws.
            Assert.Same(length.Task, await Task.WhenAny(length.Task, Task.Delay(20000)));
            // LibVLC reports length in milliseconds, so 2 s should be about 2000, with a 100 ms
            // tolerance.
            Assert.InRange(await length.Task, 1900, 2100);
            player.Stop();
        }
        finally
        {
            File.Delete(wav);
        }
    }

    // A mono 16-bit PCM WAV of the given length in seconds.
    static void WriteSilence(string path, int rate, int seconds)
    {
        // Two bytes per 16-bit mono sample; 8000 Hz for 2 s gives 32000.
        int data = rate * 2 * seconds;
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8.ToArray());
        // The RIFF size counts everything after this field: 4 bytes for "WAVE", 24 for the fmt
        // chunk and 8 for the data header, which is 36, plus the samples.
        writer.Write(36 + data);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        // Format 1 is PCM; the next value is the channel count of 1.
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        // Byte rate and block align both follow from 2 bytes per frame.
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8.ToArray());
        writer.Write(data);
        // Zero-valued 16-bit samples are silence.
        writer.Write(new byte[data]);
    }
}
