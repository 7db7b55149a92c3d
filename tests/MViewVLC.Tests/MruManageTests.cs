/*
 * Checks MruManage's recent-file list, which keeps the newest file first, drops repeats regardless
 * of case and stays within the maximum count.
 */
using ControlLibrary;

namespace MViewVLC.Tests;

public class MruManageTests
{
    static MruManage Manage(int max)
    {
        var mru = new MruManage(true);
        mru.Initialize(Path.GetTempPath(), max, true, new[] { ".wma", ".wav" });
        return mru;
    }

    [Fact]
    public void UpdateMovesTheFileToTheTopAndCaps()
    {
        MruManage mru = Manage(3);
        foreach (string file in new[] { "a", "b", "c", "d", "B" })
            mru.Update(file);

        // a, b, c and d leave d, c, b after the cap of 3; B matches b, moves to the top with its
        // new spelling, and gives B, d, c.
        Assert.Equal(new[] { "B", "d", "c" }, mru.MRUList);
    }

    [Fact]
    public void CreateDropsRepeatsAndCaps()
    {
        MruManage mru = Manage(2);
        mru.Create(new List<string> { "a", "A", "b", "c" });

        // "A" repeats "a" and is dropped with the first spelling kept; c falls beyond the cap of
        // 2.
        Assert.Equal(new[] { "a", "b" }, mru.MRUList);
        Assert.Equal(2, mru.Count);
    }
}
