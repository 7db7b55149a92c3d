using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ControlLibrary;

/// <summary>
/// Message boxes and self-closing tips on an owner window.
/// </summary>
public static class MsgBox
{
    public static MessageBoxResult Show(Window owner, string text, string caption,
        MessageBoxButton button, MessageBoxImage image)
        => MessageBox.Show(owner, text, caption, button, image);

    /// <summary>
    /// Shows text on the owner window at mode and closes it after ms milliseconds.
    /// </summary>
    public static void PopupTip(Window owner, string text, PlacementMode mode, int ms)
    {
        var popup = new Popup
        {
            PlacementTarget = owner,
            Placement = mode,
            Child = new Border
            {
                Background = Brushes.Black,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8, 4, 8, 4),
                Child = new TextBlock { Text = text, Foreground = Brushes.White },
            },
        };
        popup.IsOpen = true;

        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
        timer.Tick += (s, e) =>
        {
            timer.Stop();
            popup.IsOpen = false;
        };
        timer.Start();
    }
}
