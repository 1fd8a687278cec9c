/*
 * Builds the activation window around a WndLicenceActivationViewModel. The token box writes Token
 * both ways, the red line shows Message, and Activate calls the view model's Activate. The window
 * does not close itself on success; the view model raises Activated instead.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Once.VideoAnalyser.UI.Windows.LicenceActivation;

/// <summary>
/// Asks for a licence token and shows the licence server's answer; DataContext is a
/// WndLicenceActivationViewModel.
/// </summary>
public class WndLicenceActivation : Window
{
    public WndLicenceActivation()
    {
        Title = "Licence activation";
        Width = 460;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var token = new TextBox
        {
            Watermark = "Licence token",
            [!TextBox.TextProperty] = new Binding(nameof(WndLicenceActivationViewModel.Token)) { Mode = BindingMode.TwoWay },
        };
        var message = new TextBlock
        {
            Foreground = Brushes.IndianRed,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding(nameof(WndLicenceActivationViewModel.Message)),
        };
        // The button's IsEnabled binding is IsBusy negated, so it stays disabled while a request
        // runs. Activate also returns at once when it is already busy.
        var activate = new Button
        {
            Content = "Activate",
            HorizontalAlignment = HorizontalAlignment.Right,
            MinWidth = 80,
            [!IsEnabledProperty] = new Binding(nameof(WndLicenceActivationViewModel.IsBusy)) { Converter = Avalonia.Data.Converters.BoolConverters.Not },
        };
        activate.Click += async (_, _) =>
        {
            // The handler awaits the request, and a click does nothing when the DataContext is not
            // the view model.
            if (DataContext is WndLicenceActivationViewModel vm) await vm.Activate();
        };

        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Spacing = 12,
            Children =
            {
                new TextBlock { Text = "Enter your licence token to activate the program.", TextWrapping = TextWrapping.Wrap },
                token,
                message,
                activate,
            },
        };
    }
}
