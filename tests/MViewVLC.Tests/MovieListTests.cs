/*
 * Writes a Settings XML with a Volume element before and a Position element after whatever
 * MovieList saves. It then reads that XML back with a loop shaped like the application's, to show
 * that the playlist reader takes exactly its own nodes. Other tests cover saving recent files,
 * exporting a single file, Search, and replacing entries through Rep and Upd.
 */
using System.Text;
using System.Xml;
using ControlLibrary;
using FileThumbnail;

namespace MViewVLC.Tests;

public class MovieListTests
{
    /// <summary>
    /// Places Volume before and Position after the body, so a reader that overruns the body loses
    /// Position from the read settings.
    /// </summary>
    static string Write(Action<XmlWriter> body)
    {
        var text = new StringBuilder();
        // No indenting: a reader left one node too far would skip the next setting.
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement("Settings");
            writer.WriteElementString("Volume", "30");
            body(writer);
            writer.WriteElementString("Position", "False");
            writer.WriteEndElement();
        }
        return text.ToString();
    }

    // The loops of Settings.Load and GetSettings: Volume and Position are settings of their own.
    static (MovieList list, List<string> settings) ReadSettings(string xml)
    {
        var list = new MovieList();
        var settings = new List<string>();
        using var reader = XmlReader.Create(new StringReader(xml));
        while (reader.Read())
        {
            if (reader.NodeType != XmlNodeType.Element)
                continue;
            while (reader.Read())
            {
                // Ends the inner loop at the close of Settings; elements other than these three
                // are ignored.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case "Volume":
                    case "Position":
                        // ReadString leaves the reader on the element's end, so the next Read
                        // reaches the following element.
                        settings.Add(reader.Name + "=" + reader.ReadString());
                        break;
                    case "PlayList":
                        // PlayData must stop on the end of its own element; if it went one node
                        // further, the outer Read would step past Position.
                        list.PlayData(reader);
                        break;
                }
            }
        }
        return (list, settings);
    }

    static MovieList Saved()
    {
        var list = new MovieList();
        // a.mp4 is saved at 5 s with marks at 1 s and 2 s; b.mp3 is saved at 7 s without marks.
        list.Rep(@"C:\a.mp4", TimeSpan.FromSeconds(5), new List<THUMB> { new() { time = TimeSpan.FromSeconds(1) }, new() { time = TimeSpan.FromSeconds(2) } });
        list.Rep(@"C:\b.mp3", TimeSpan.FromSeconds(7));
        return list;
    }

    [Theory]
    [InlineData(5, 3)]
    [InlineData(2, 2)]
    [InlineData(0, 0)]
    public void SettingsFileKeepsRecentFilesInOrderAndTheLoopGoesOn(int count, int expected)
    {
        // The first path differs only in case from the saved C:\a.mp4, and new.mkv has no saved
        // entry.
        var files = new List<string> { @"c:\A.MP4", @"C:\new.mkv", @"C:\b.mp3" };
        // count caps how many recent files are written: 5 keeps all 3, 2 keeps the first two, and
        // 0 keeps none.
        string xml = Write(w => Saved().Save(w, files, count));

        var (list, settings) = ReadSettings(xml);

        Assert.Equal(files.Take(expected), list.MRUList);
        Assert.Equal(new[] { "Volume=30", "Position=False" }, settings);
        var marks = new List<long>();
        // Per the asserts, the saved a.mp4 entry comes back under the recent spelling c:\A.MP4
        // only when it is among the written files. With a count of 0, nothing is found.
        Assert.Equal(0 < expected, list.Search(@"C:\a.mp4", out TimeSpan time, marks));
        if (0 < expected)
        {
            Assert.Equal(TimeSpan.FromSeconds(5), time);
            Assert.Equal(new[] { TimeSpan.FromSeconds(1).Ticks, TimeSpan.FromSeconds(2).Ticks }, marks);
            // A recent file without saved data is still found, with a zero position.
            Assert.True(list.Search(@"C:\new.mkv", out time, marks));
            Assert.Equal(TimeSpan.Zero, time);
        }
    }

    [Fact]
    public void ExportHoldsOnlyTheMediaAndLoadMvlcReadsIt()
    {
        string mvlc = Path.Combine(Path.GetTempPath(), $"mviewvlc-{Guid.NewGuid():N}.mvlc");
        // This Save overload is given a single path, and the export holds only that file's entry.
        File.WriteAllText(mvlc, Write(w => Saved().Save(w, @"C:\b.mp3")));
        var settings = new MViewVLC.Properties.Settings();
        var data = new PlayData();
        try
        {
            // LoadMvlc hands every element inside Settings to MovieList.Load without a list.
            Assert.True(settings.LoadMvlc(mvlc, data));
        }
        finally
        {
            File.Delete(mvlc);
        }

        // LoadMvlc fills data from the exported entry, including its 7 s position in ticks.
        Assert.Equal(@"C:\b.mp3", data.strPath);
        Assert.Equal(TimeSpan.FromSeconds(7).Ticks, data.Position);
        // a.mp4 was left out of the export, so the loaded playlist has one entry.
        Assert.Equal(@"C:\b.mp3", Assert.Single(settings.MovieList.PlayList).strPath);
    }

    [Fact]
    public void SearchMissesUnknownFile()
    {
        var marks = new List<long>();
        // A miss reports false and a zero time, and it adds no marks.
        Assert.False(Saved().Search(@"C:\c.mp4", out TimeSpan time, marks));
        Assert.Equal(TimeSpan.Zero, time);
        Assert.Empty(marks);
    }

    [Fact]
    public void RepWithoutMarksKeepsTheSavedOnes()
    {
        MovieList list = Saved();
        // The path differs in case from C:\a.mp4 but replaces that entry, and passing null marks
        // keeps its two saved marks.
        list.Rep(@"C:\A.mp4", TimeSpan.FromSeconds(9), null);

        var marks = new List<long>();
        list.Search(@"C:\a.mp4", out TimeSpan time, marks);
        Assert.Equal(TimeSpan.FromSeconds(9), time);
        Assert.Equal(2, marks.Count);
        Assert.Equal(2, list.PlayList.Count);
    }

    [Theory]
    [InlineData(@"C:\A.MP4", 2)]
    [InlineData(@"C:\c.mp4", 3)]
    public void UpdReplacesOrAddsTheEntry(string path, int count)
    {
        MovieList list = Saved();
        // The first row matches C:\a.mp4 regardless of case and replaces it, giving 2 entries; the
        // second row adds a new entry, giving 3.
        var data = new PlayData { strPath = path, Position = 42 };
        list.Upd(data);
        // Changing the caller's object after Upd must not alter the stored entry, which still
        // reads 42 ticks.
        data.Position = 0;

        Assert.Equal(count, list.PlayList.Count);
        Assert.True(list.Search(path, out TimeSpan time, new List<long>()));
        Assert.Equal(42, time.Ticks);
    }
}
