/*
 * Checks each Libs.CheckValue overload, which parses text into the type of the current value. Per
 * these cases, it returns the current value when the text is empty or does not parse, and it reads
 * doubles in the current culture.
 */
using System.Globalization;
using ControlLibrary;

namespace MViewVLC.Tests;

public class LibsTests
{
    [Theory]
    [InlineData("D:\\Videos", "old", "D:\\Videos")]
    [InlineData("", "old", "old")]
    public void CheckValueString(string text, string current, string expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    /// <summary>
    /// "4x" does not parse as an int, so the current 7 is kept.
    /// </summary>
    [Theory]
    [InlineData("42", 7, 42)]
    [InlineData("", 7, 7)]
    [InlineData("4x", 7, 7)]
    public void CheckValueInt(string text, int current, int expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    /// <summary>
    /// Only bool literals parse; "yes" leaves the current false.
    /// </summary>
    [Theory]
    [InlineData("True", false, true)]
    [InlineData("", true, true)]
    [InlineData("yes", false, false)]
    public void CheckValueBool(string text, bool current, bool expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Theory]
    [InlineData("1.50", 1.0, 1.5)]
    [InlineData("", 2.0, 2.0)]
    public void CheckValueDouble(string text, double current, double expected)
        => Assert.Equal(expected, Libs.CheckValue(text, current));

    [Fact]
    public void CheckValueDoubleReadsWhatSettingsWritesInTheCurrentCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // In German formatting the decimal separator is a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            float value = 1.5f;
            string text = $"{value:F2}";
            Assert.Equal("1,50", text);
            // CheckValue must read "1,50" as 1.5 here, which an invariant-culture parse would not.
            Assert.Equal(1.5, Libs.CheckValue(text, 1.0));
        }
        finally
        {
            // Restores the culture so that other tests on this thread are unaffected.
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// "1.x" is not a valid Version, so the current 1.0 is returned.
    /// </summary>
    [Theory]
    [InlineData("1.5.41.0", "1.0", "1.5.41.0")]
    [InlineData("", "1.0", "1.0")]
    [InlineData("1.x", "1.0", "1.0")]
    public void CheckValueVersion(string text, string current, string expected)
        => Assert.Equal(new Version(expected), Libs.CheckValue(text, new Version(current)));
}
