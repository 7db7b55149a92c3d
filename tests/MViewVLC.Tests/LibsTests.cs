using ControlLibrary;

namespace MViewVLC.Tests;

public class LibsTests
{
    [Theory]
    [InlineData("D:\\Videos", "old", "D:\\Videos")]
    [InlineData("", "old", "old")]
    public void CheckValueString(string text, string current, string expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Theory]
    [InlineData("42", 7, 42)]
    [InlineData("", 7, 7)]
    [InlineData("4x", 7, 7)]
    public void CheckValueInt(string text, int current, int expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Theory]
    [InlineData("True", false, true)]
    [InlineData("", true, true)]
    [InlineData("yes", false, false)]
    public void CheckValueBool(string text, bool current, bool expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Theory]
    [InlineData("1.50", 1.0, 1.5)]
    [InlineData("", 2.0, 2.0)]
    // A comma is no decimal point in the invariant culture, nor a thousands separator here.
    [InlineData("1,50", 2.0, 2.0)]
    public void CheckValueDouble(string text, double current, double expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Theory]
    [InlineData("1.5.41.0", "1.0", "1.5.41.0")]
    [InlineData("", "1.0", "1.0")]
    [InlineData("1.x", "1.0", "1.0")]
    public void CheckValueVersion(string text, string current, string expected)
        => Assert.Equal(new Version(expected), Libs.CheckValue(text, new Version(current)));
}
