/*
 * Builds the first-run language window. Its list and selection bind to a
 * WndLanguageSelectionViewModel's Languages and SelectedLanguage. OK only closes the window, so
 * the caller reads the choice afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace Once.VideoAnalyser.UI.Windows.LanguageSelection;

/// <summary>
/// First-run language choice. The window only closes; the caller reads the choice from the view
/// model (SelectedLanguage) in its Closing handler.
/// </summary>
public class WndLanguageSelection : Window
{
    public WndLanguageSelection()
    {
        Title = "Language";
        Width = 400;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // With no item template, each Language shows through its ToString, which is its native
        // name.
        var languages = new ListBox
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(WndLanguageSelectionViewModel.Languages)),
            [!ListBox.SelectedItemProperty] = new Binding(nameof(WndLanguageSelectionViewModel.SelectedLanguage)) { Mode = BindingMode.TwoWay },
            MaxHeight = 300,
        };
        var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
        // No dialog result is set, so closing by any other means leaves the same selection to
        // read.
        ok.Click += (_, _) => Close();

        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Spacing = 12,
            Children =
            {
                new TextBlock { Text = "Please choose your language" },
                languages,
                ok,
            },
        };
    }
}
