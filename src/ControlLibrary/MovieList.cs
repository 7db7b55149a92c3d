using System.Globalization;
using System.Xml;
using FileThumbnail;

namespace ControlLibrary;

/// <summary>
/// The play data of media files, kept in the PlayList element of the settings and .mvlc files.
/// </summary>
public class MovieList
{
    // Each file is one Media element with attributes only, so the settings loops that read
    // around a PlayList never meet a name of their own inside it.
    const string ListName = "PlayList";
    const string ItemName = "Media";
    const string PathName = "Path";
    const string PosName = "Pos";
    const string MarksName = "Marks";

    public List<PlayData> PlayList { get; } = new();
    // The paths read from the file, in order.
    public List<string> MRUList { get; } = new();

    public void PlayData(XmlReader reader) => Load(reader, MRUList);

    /// <summary>
    /// On a PlayList element, reads its entries into PlayList (and their paths into list) and
    /// leaves the reader on the PlayList end element; on any other element does nothing.
    /// </summary>
    public void Load(XmlReader reader, List<string>? list)
    {
        if (reader.NodeType != XmlNodeType.Element || reader.Name != ListName || reader.IsEmptyElement)
        {
            return;
        }
        int depth = reader.Depth;
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
            {
                break;
            }
            if (reader.NodeType != XmlNodeType.Element || reader.Name != ItemName)
            {
                continue;
            }
            string path = reader.GetAttribute(PathName) ?? string.Empty;
            if (path.Length == 0)
            {
                continue;
            }
            var data = new PlayData { strPath = path };
            if (long.TryParse(reader.GetAttribute(PosName), NumberStyles.Integer, CultureInfo.InvariantCulture, out long pos))
            {
                data.Position = pos;
            }
            foreach (string text in (reader.GetAttribute(MarksName) ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long mark))
                {
                    data.Marks.Add(mark);
                }
            }
            PlayList.Add(data);
            list?.Add(path);
        }
    }

    // The .mvlc export: a PlayList with media's entry only.
    public void Save(XmlWriter writer, string media)
    {
        writer.WriteStartElement(ListName);
        WriteItem(writer, media);
        writer.WriteEndElement();
    }

    // The settings file: an entry for each of the first count files, in order.
    public void Save(XmlWriter writer, List<string> files, int count)
    {
        writer.WriteStartElement(ListName);
        foreach (string file in files.Take(count))
        {
            WriteItem(writer, file);
        }
        writer.WriteEndElement();
    }

    public bool Search(string file, out TimeSpan time, List<long> marks)
    {
        PlayData? data = Find(file);
        time = new TimeSpan(data?.Position ?? 0);
        if (data == null)
        {
            return false;
        }
        marks.AddRange(data.Marks);
        return true;
    }

    public void Add(string file) => PlayList.Add(new PlayData { strPath = file });

    public void Rep(string file, TimeSpan pos) => Rep(file, pos, null);

    // Stores the position, and the marks' times when marks is given; null keeps the saved marks.
    public void Rep(string file, TimeSpan pos, List<THUMB>? marks)
    {
        PlayData? data = Find(file);
        if (data == null)
        {
            data = new PlayData { strPath = file };
            PlayList.Add(data);
        }
        data.Position = pos.Ticks;
        if (marks != null)
        {
            data.Marks.Clear();
            data.Marks.AddRange(marks.Select(m => m.time.Ticks));
        }
    }

    // Replaces that file's entry with a copy of data, or adds it.
    public void Upd(PlayData data)
    {
        var copy = new PlayData();
        copy.Copy(data);
        int index = PlayList.FindIndex(d => string.Equals(d.strPath, data.strPath, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            PlayList.Add(copy);
        }
        else
        {
            PlayList[index] = copy;
        }
    }

    PlayData? Find(string file)
        => PlayList.Find(d => string.Equals(d.strPath, file, StringComparison.OrdinalIgnoreCase));

    void WriteItem(XmlWriter writer, string file)
    {
        writer.WriteStartElement(ItemName);
        writer.WriteAttributeString(PathName, file);
        PlayData? data = Find(file);
        if (data != null)
        {
            writer.WriteAttributeString(PosName, data.Position.ToString(CultureInfo.InvariantCulture));
            if (0 < data.Marks.Count)
            {
                writer.WriteAttributeString(MarksName,
                    string.Join(" ", data.Marks.Select(m => m.ToString(CultureInfo.InvariantCulture))));
            }
        }
        writer.WriteEndElement();
    }
}
