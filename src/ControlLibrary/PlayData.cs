namespace ControlLibrary;

/// <summary>
/// What is kept for one media file: its path, the position reached and its marked scenes.
/// </summary>
public class PlayData
{
    public string strPath { get; set; } = string.Empty;
    // Ticks of the position reached.
    public long Position { get; set; }
    // Ticks of the marked scenes.
    public List<long> Marks { get; private set; } = new();

    public void Copy(PlayData from)
    {
        strPath = from.strPath;
        Position = from.Position;
        Marks = new List<long>(from.Marks);
    }
}
