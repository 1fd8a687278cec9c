using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Once.VideoAnalyser.UI.Windows.Main;

/// <summary>
/// The main window: the current view fills ViewHost; in-window dialogs are laid over it in
/// DialogContainer, which is hidden while empty.
/// </summary>
public class WndMain : Window
{
    public ContentControl ViewHost { get; } = new();

    public Grid DialogContainer { get; } = new()
    {
        IsVisible = false,
        Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
    };

    public WndMain()
    {
        Width = 1280;
        Height = 800;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        var root = new Grid();
        root.Children.Add(ViewHost);
        root.Children.Add(DialogContainer);
        Content = root;
    }
}
