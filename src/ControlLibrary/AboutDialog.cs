using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ControlLibrary;

/// <summary>
/// The version dialog: icon, title, copyright, the web page link and OK.
/// </summary>
public class AboutDialog : Window
{
    public AboutDialog(VersionInfo info)
    {
        Title = info.Title;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;

        var link = new Hyperlink(new Run(info.VectorUrl));
        link.Click += (s, e) => Process.Start(new ProcessStartInfo(info.VectorUrl) { UseShellExecute = true });

        var text = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
        text.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold });
        text.Children.Add(new TextBlock { Text = info.Copyright, Margin = new Thickness(0, 4, 0, 0) });
        text.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 4, 0, 0) });

        var top = new StackPanel { Orientation = Orientation.Horizontal };
        top.Children.Add(new Image { Source = info.IconImage, Width = 48, Height = 48, VerticalAlignment = VerticalAlignment.Top });
        top.Children.Add(text);

        var ok = new Button
        {
            Content = "OK",
            Width = 80,
            IsDefault = true,
            IsCancel = true,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
        };
        ok.Click += (s, e) => Close();

        var root = new StackPanel { Margin = new Thickness(12) };
        root.Children.Add(top);
        root.Children.Add(ok);
        Content = root;

        Loaded += (s, e) => new ColorTheme().Setup(this, info.DarkMode, info.AutoMode, true);
    }

    /// <summary>
    /// Shows the dialog modally over the window whose handle is owner.
    /// </summary>
    public void ShowDialog(nint owner)
    {
        new WindowInteropHelper(this).Owner = owner;
        ShowDialog();
    }
}
