using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControlLibrary;

/// <summary>
/// A dimmed cover over the window with a running progress bar, shown while the player loads.
/// </summary>
public class LoadingOverlay : Grid
{
    readonly ProgressBar _progress = new()
    {
        Width = 200,
        Height = 16,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
    };

    public LoadingOverlay()
    {
        Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        Visibility = Visibility.Collapsed;
        Children.Add(_progress);
    }

    public void Start()
    {
        _progress.IsIndeterminate = true;
        Visibility = Visibility.Visible;
    }

    public void Stop()
    {
        Visibility = Visibility.Collapsed;
        _progress.IsIndeterminate = false;
    }
}
