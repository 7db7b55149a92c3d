/*
 * Checks how CreateSeekList spreads seek times over a duration, and how ThumbnailImage fills its
 * preview and scene lists. Generation runs through handlers attached to ImageGenerator's static
 * events and can be cancelled midway. Also checks that NameConvert turns a path into a file name.
 */
using FileThumbnail;
using VideoLibrary;

namespace MViewVLC.Tests;

public class SeekListTests
{
    [Fact]
    public void KeepsTwoSecondMarginsAndEvenSpan()
    {
        // 602 s with 10 pictures: 600 usable seconds, one every 60 s from the 2-second margin.
        List<double> list = ThumbnailExtractor.CreateSeekList(602, 10);
        // The step is 60 s, so the last time is 2 + 9 × 60 = 542.
        Assert.Equal(new double[] { 2, 62, 122, 182, 242, 302, 362, 422, 482, 542 }, list);
    }

    [Theory]
    [InlineData(0, 10)]
    [InlineData(100, 0)]
    [InlineData(1, 10)]
    public void GivesNoTimesForUnknownOrTinyDurations(double duration, int count)
    {
        // A zero duration, zero pictures, or a duration shorter than the margins all give an empty
        // list.
        Assert.Empty(ThumbnailExtractor.CreateSeekList(duration, count));
    }

    [Fact]
    public void WidensSpansUnderThirtySeconds()
    {
        // 26 pictures over 100 s would come closer than 30 s apart, so only two times, 49 s apart,
        // are returned.
        Assert.Equal(new double[] { 2, 51 }, ThumbnailExtractor.CreateSeekList(100, 26));
    }
}

public class ThumbnailImageTests
{
    static List<THUMB> Scenes(params int[] seconds)
        => seconds.Select(s => new THUMB() { time = TimeSpan.FromSeconds(s) }).ToList();

    [Fact]
    public void SetThumbnailCopiesIntoListsThatKeepTheirIdentity()
    {
        // The constructor's count of 2 caps the scene list.
        var image = new ThumbnailImage(2);
        List<THUMB> previews = image.vPreview;
        List<THUMB> marks = image.vScene;
        var work = Scenes(1, 2, 3);

        // Per the asserts, a second argument of 2 fills vPreview and 1 fills vScene.
        image.SetThumbnail(work, 2);
        // Clearing the source after each call shows that SetThumbnail copied the items rather than
        // keeping the list.
        work.Clear();
        work.AddRange(Scenes(4, 5, 6));
        image.SetThumbnail(work, 1);
        work.Clear();

        // The lists are refilled in place, so references held earlier still see the new items.
        Assert.Same(previews, image.vPreview);
        Assert.Same(marks, image.vScene);
        Assert.Equal(new[] { 1.0, 2, 3 }, image.vPreview.Select(t => t.time.TotalSeconds));
        // The marked scenes are capped at the count given to the constructor.
        Assert.Equal(new[] { 4.0, 5 }, image.vScene.Select(t => t.time.TotalSeconds));
    }

    [Fact]
    public async Task CancelStopsTheMakeAndKeepsTheLists()
    {
        var image = new ThumbnailImage(10);
        // Keeps the fake generator running until the cancel handler releases it.
        var release = new TaskCompletionSource();
        int cancelled = 0;
        bool ended = false;
        ThumbnailHandler make = async (file, thi, marks, width, count) =>
        {
            thi.SetThumbnail(Scenes(7), 1);
            await release.Task;
        };
        Action cancel = () => { cancelled++; release.TrySetResult(); };
        image.EndThumbnail += (s, e) => ended = true;
        // The events are static, so the handlers are removed in finally to keep them out of other
        // tests.
        ImageGenerator.CreateThumbnail += make;
        ImageGenerator.CancelThumbnail += cancel;
        try
        {
            Task running = image.Thumbnail("a.mp4", new List<long>(), 200, 26);
            // Waits until the handler has put its scene in, so Cancel reaches a make that is still
            // running.
            while (image.vScene.Count == 0)
            {
                await Task.Delay(10);
            }
            image.Cancel();
            await running;
            // Nothing runs now: a second Cancel reaches no generator.
            image.Cancel();

            // Only the first Cancel reached a generator.
            Assert.Equal(1, cancelled);
            // A cancelled make raises no EndThumbnail, leaves isThumb false, and keeps the scene
            // already set.
            Assert.False(ended);
            Assert.False(image.isThumb);
            Assert.Equal(7, image.vScene.Single().time.TotalSeconds);
        }
        finally
        {
            ImageGenerator.CreateThumbnail -= make;
            ImageGenerator.CancelThumbnail -= cancel;
        }
    }

    [Fact]
    public async Task ThumbnailEndsWithPicturesForTheFile()
    {
        var image = new ThumbnailImage(10);
        bool? ended = null;
        image.EndThumbnail += (s, e) => ended = e;
        // Completes synchronously and puts one picture at count seconds into vPreview, so 26 s is
        // expected.
        ThumbnailHandler make = (file, thi, marks, width, count) =>
        {
            thi.SetThumbnail(Scenes(count), 2);
            return Task.CompletedTask;
        };
        ImageGenerator.CreateThumbnail += make;
        try
        {
            await image.Thumbnail("b.mp4", new List<long>(), 200, 26);
        }
        finally
        {
            ImageGenerator.CreateThumbnail -= make;
        }
        // EndThumbnail reports true after a make that was not cancelled.
        Assert.True(ended);
        Assert.True(image.isThumb);
        Assert.Equal("b.mp4", image.FileName);
        Assert.Equal(26, image.vPreview.Single().time.TotalSeconds);
    }

    [Fact]
    public void NameConvertIsStableDistinctAndSafe()
    {
        string a = ThumbnailImage.NameConvert(@"C:\Video\a.mp4");
        Assert.Equal(a, ThumbnailImage.NameConvert(@"C:\Video\a.mp4"));
        Assert.NotEqual(a, ThumbnailImage.NameConvert(@"C:\Video\b.mp4"));
        // Replacing the separator with "_" would make this path collide with the one above.
        Assert.NotEqual(a, ThumbnailImage.NameConvert(@"C:\Video_a.mp4"));
        // The name must hold no character that is invalid in a file name, and no separator or
        // wildcard character.
        Assert.Equal(-1, a.IndexOfAny(Path.GetInvalidFileNameChars().Concat(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray()));
    }
}
