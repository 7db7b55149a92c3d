using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using FileThumbnail;

namespace ControlLibrary;

/// <summary>
/// The preview shown above the position slider: the scene nearest to the mouse and its time.
/// </summary>
public class ScenePopup : Popup
{
    // Gap between the popup and the top of the slider.
    const double Gap = 4;

    readonly Image _image = new() { Width = 160, Stretch = Stretch.Uniform };
    readonly TextBlock _time = new() { HorizontalAlignment = HorizontalAlignment.Center, Foreground = Brushes.White };

    public List<THUMB>? ImageList { get; set; }

    public ScenePopup()
    {
        var panel = new StackPanel();
        panel.Children.Add(_image);
        panel.Children.Add(_time);

        Child = new Border
        {
            Background = Brushes.Black,
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(2),
            Child = panel,
        };
        Placement = PlacementMode.Relative;
    }

    /// <summary>
    /// Shows the preview nearest to the time under p (p.X / width of totalMs) and places the popup
    /// above the slider at p.X. dpi is the system scale, which the DIP offsets do not need.
    /// </summary>
    public void SetScene(Point p, double width, double totalMs, double dpi)
    {
        double ms = (0 < width) ? Math.Clamp(p.X / width, 0, 1) * totalMs : 0;

        THUMB? nearest = ImageList?.MinBy(t => Math.Abs(t.time.TotalMilliseconds - ms));
        if (nearest?.bitmap != null)
        {
            _image.Source = nearest.bitmap;
            _image.Visibility = Visibility.Visible;
            _time.Text = nearest.time.ToString(@"hh\:mm\:ss");
        }
        else
        {
            _image.Source = null;
            _image.Visibility = Visibility.Collapsed;
            _time.Text = TimeSpan.FromMilliseconds(ms).ToString(@"hh\:mm\:ss");
        }

        Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Size size = Child.DesiredSize;
        HorizontalOffset = p.X - size.Width / 2;
        VerticalOffset = -size.Height - Gap;
    }
}
