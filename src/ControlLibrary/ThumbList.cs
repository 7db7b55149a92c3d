using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using FileThumbnail;

namespace ControlLibrary;

/// <summary>
/// The scene list over the video: an element without a look of its own that opens a popup of the
/// marked and previewed scenes; picking one raises SceneSelected with its time.
/// </summary>
public class ThumbList : FrameworkElement
{
    readonly Popup _popup;
    readonly StackPanel _panel = new();
    readonly ScrollViewer _scroll;
    ThumbnailImage? _image;

    /// <summary>
    /// Returns the path of the media now open.
    /// </summary>
    public Func<string>? GetMediaPath;

    public event EventHandler<TimeSpan>? SceneSelected;

    public ThumbList()
    {
        _scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _panel,
        };
        _popup = new Popup
        {
            PlacementTarget = this,
            Placement = PlacementMode.Center,
            StaysOpen = false,
            Child = new Border
            {
                Background = Brushes.Black,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4),
                Child = _scroll,
            },
        };
    }

    /// <summary>
    /// Keeps the scene pictures the list shows.
    /// </summary>
    public void Active(ThumbnailImage image)
    {
        _image = image;
    }

    /// <summary>
    /// Opens the list of marked scenes, then previews, over the video of owner.
    /// </summary>
    public void PopupMenu(Window owner)
    {
        if (_image == null)
            return;

        _panel.Children.Clear();
        AddScenes(_image.vScene);
        AddScenes(_image.vPreview);
        if (_panel.Children.Count == 0)
            return;

        _scroll.MaxWidth = owner.ActualWidth * 0.9;
        _scroll.MaxHeight = owner.ActualHeight * 0.8;
        _popup.IsOpen = true;
    }

    /// <summary>
    /// True when the scene pictures are made for the file now open; otherwise says so on owner.
    /// </summary>
    public bool isReady(Window owner)
    {
        string path = GetMediaPath?.Invoke() ?? string.Empty;
        if (_image != null && _image.isThumb
            && string.Equals(_image.FileName, path, StringComparison.OrdinalIgnoreCase))
            return true;

        string text = (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja")
            ? "シーン画像はまだ作成されていません。"
            : "The scene pictures are not made yet.";
        MsgBox.PopupTip(owner, text, PlacementMode.Center, 2000);
        return false;
    }

    void AddScenes(List<THUMB> list)
    {
        if (list.Count == 0)
            return;

        var wrap = new WrapPanel();
        foreach (THUMB item in list)
        {
            var content = new StackPanel();
            if (item.bitmap != null)
                content.Children.Add(new Image { Source = item.bitmap, Width = 120, Stretch = Stretch.Uniform });
            content.Children.Add(new TextBlock
            {
                Text = item.time.ToString(@"hh\:mm\:ss"),
                HorizontalAlignment = HorizontalAlignment.Center,
            });

            var button = new Button { Content = content, Margin = new Thickness(2) };
            TimeSpan time = item.time;
            button.Click += (s, e) =>
            {
                _popup.IsOpen = false;
                SceneSelected?.Invoke(this, time);
            };
            wrap.Children.Add(button);
        }

        if (0 < _panel.Children.Count)
            _panel.Children.Add(new Separator());
        _panel.Children.Add(wrap);
    }
}
