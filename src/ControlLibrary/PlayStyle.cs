namespace ControlLibrary;

/// <summary>
/// Where a file starts playing. All three flags together mean "as the Continue setting says".
/// </summary>
[Flags]
public enum PlayStyle
{
    Restart = 1,
    Ask = 2,
    Continue = 4,
    TOP = Restart,
    CHECK = Ask,
    LIST = Continue,
}
