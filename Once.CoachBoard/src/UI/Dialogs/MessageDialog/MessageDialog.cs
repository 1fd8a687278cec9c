/*
 * Builds a fixed-size confirmation dialog in code, with a header, body text and a row of Yes, No
 * and OK buttons. The constructor merges the shared resources and styles, and every DataContext
 * change rebuilds the whole control from scratch. Header and body text are bound to the view model
 * by name, so later text changes appear without a rebuild. Commands, however, are read from the
 * view model once, at build time. Yes runs the delete-symbols command with the view model as its
 * parameter, while No, OK and the header close button run the close command.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml.Styling;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Dialogs.MessageDialog
{
    public class MessageDialog : Avalonia.Controls.UserControl
    {
        private Button _btnConfirmNo;
        /// <summary>
        /// These properties return the buttons from the most recent build, so references kept
        /// across a DataContext change point at buttons that are no longer shown.
        /// </summary>
        public Button btnConfirmOK => this._btnConfirmOK;

        public Button btnConfirmNo => this._btnConfirmNo;

        private Button _btnConfirmOK;
    private Button _btnConfirmYes;

    public Button btnConfirmYes { get { return _btnConfirmYes; } }
        public MessageDialog()
        {
            SetupStyles();
            // Content is built only from this handler, so the control stays empty until a
            // DataContext is set.
            this.DataContextChanged += MessageDialog_DataContextChanged;
        }

        private void SetupStyles()
        {
            // The resource dictionary must be merged here, before ConstructControl looks up the
            // grey brush.
            var baseUri = new Uri("avares://Once.CoachBoard/"); ;
            this.Resources.MergedDictionaries.Add(new ResourceInclude(baseUri)
            {

                Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml", UriKind.Absolute)

            });
            this.Styles.Add(new StyleInclude(baseUri) { Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml") });
        }

        private void ConstructControl()
        {
            // Drops the previous tree before a rebuild.
            Content = null;
            Width = 350;
            Height = 200;
            // Null when the new DataContext is not a MessageDialogViewModel, and then no button
            // gets a command.
            var viewModel = DataContext as MessageDialogViewModel;

            // Found through the resources merged in SetupStyles; if the key is missing or is not a
            // brush, this is null and the backgrounds stay empty.
            var headerColor = this.FindResource("OnceColor-Grey") as IBrush;

            // The header row sizes to its content, the body takes the remaining height and the
            // footer is fixed at 60.
            var rootgrid = new Grid()
            {
                RowDefinitions = new RowDefinitions("Auto,*,60")
            };

            // The close button shares the header's single cell, aligned right over the text, and
            // runs the close command.
            var headerDecorator = new Border
            {
                [Grid.RowProperty] = 0,
                CornerRadius = new CornerRadius(10, 10, 0, 0),
                Background = headerColor,

                Child = new Grid
                {
                    Children =
                    {
                        new TextBlock
                        {
                            // A binding rather than a copied value, so later HeaderText changes
                            // reach this TextBlock through PropertyChanged.
                            [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(MessageDialogViewModel.HeaderText)),
                            Foreground = Brushes.White,
                            FontSize = 16,
                            FontWeight = FontWeight.Medium,
                              Margin = new Thickness(15, 15, 5, 15),
                              VerticalAlignment = VerticalAlignment.Center,
                            TextWrapping = TextWrapping.Wrap
                        },
                        new Button
                        {
                            Classes = { "Once-CloseButton"},
                            Margin = new Thickness(0, 15, 20, 15),
HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center,
                               Command = viewModel?.CloseDialogCommand 
                        }
                    }
                }
            };

            rootgrid.Children.Add(headerDecorator);

            var bodyDecorator = new Grid
            {
                [Grid.RowProperty] = 1,
                Background = headerColor,
               
                Children =
                {
                    new TextBlock
                    {
                        // Bound the same way, to BodyText.
                        [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(MessageDialogViewModel.BodyText)),
                        Foreground = Brushes.White,
                        FontSize = 16,
                        FontWeight = FontWeight.Medium,
                        Margin = new Thickness(15, 15, 5, 15),
                        VerticalAlignment = VerticalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap
                    },
                }
            };
            rootgrid.Children.Add(bodyDecorator);
            // Centres three buttons in auto-sized columns 0 to 2. Yes passes the view model as
            // CommandParameter, which DeleteSymbolsCommand forwards to the dialog service. No and
            // OK pass none, so CloseDialog receives null.
            var footerdecorator = new Border
            {
                [Grid.RowProperty] = 2,
                Background = headerColor,
                Margin = new Thickness(0),
                CornerRadius = new CornerRadius(0, 0, 10, 10),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Child = new Grid
                {
                 HorizontalAlignment = HorizontalAlignment.Center,
                 
                    ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"), // Three columns: Button1, Button2, Button3
                    

                    Children =
            {
                (_btnConfirmYes = new Button
                {
                    Content =Labels.GetLabel("MessageBoxDialog_ResultYes"),
                    [Grid.ColumnProperty] = 0,
                    HorizontalAlignment = HorizontalAlignment.Left,
                     Padding = new Thickness(20,8),
                     BorderBrush = Brushes.Transparent,
                        Classes ={"Once-OkButton"},
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth = 80,
                    Height = 25,
                    Command = viewModel?.DeleteSymbolsCommand,
                    CommandParameter = viewModel

                }),

                (_btnConfirmNo = new Button
                {
                    Content = Labels.GetLabel("MessageBoxDialog_ResultNo"),
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(20,0,0,0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(20,8),
                    Classes ={"Once-CancelButton"},
                    BorderBrush = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth = 80,
                    Height = 25,
                     Command = viewModel?.CloseDialogCommand
                }),
                (_btnConfirmOK = new Button
                {
                    Content =Labels.GetLabel("StdButtonOkLabel"),
                    [Grid.ColumnProperty] = 2,
                   Margin = new Thickness(20,0,0,0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                     Padding = new Thickness(20,8),
                     BorderBrush = Brushes.Transparent,
                     Classes ={"Once-OkButton"},
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth = 80,
                    Height = 25,
                     Command = viewModel?.CloseDialogCommand
                })
            }}
            };

            rootgrid.Children.Add(footerdecorator);

            Content = rootgrid;
        }

        /// <summary>
        /// Runs on every DataContext change, including a change to null, and rebuilds the control
        /// each time.
        /// </summary>
        private void MessageDialog_DataContextChanged(object? sender, EventArgs e)
        {
            ConstructControl();
        }
    }
}
