using ControlLibrary;

namespace MViewVLC.Tests;

public class CurrentAppTests
{
    static string NewKey() => "MViewVLC.Tests." + Guid.NewGuid().ToString("N");

    [Fact]
    public void FirstCopyHoldsTheKeyUntilClose()
    {
        string key = NewKey();
        var first = new CurrentApp();
        Assert.True(first.CheckCurrent(key, ""));

        // A later copy is refused, and its refused check must not keep the key busy.
        Assert.False(new CurrentApp().CheckCurrent(key, "a.mp4>0:01:00"));

        first.Close();
        var next = new CurrentApp();
        Assert.True(next.CheckCurrent(key, ""));
        next.Close();
    }
}
