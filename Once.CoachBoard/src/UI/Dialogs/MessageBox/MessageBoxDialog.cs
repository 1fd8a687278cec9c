/*
 * Builds a fixed-width window showing a wrapped message above a row of buttons chosen by
 * MessageBoxButtons. Clicking a button stores its MessageBoxResult in Result and closes the
 * window. Until a click, Result holds the default set during construction, which is the last
 * button added with the default flag. Left and Right keys move focus between buttons by index, and
 * hovering a button focuses it and suspends that key handling until the pointer leaves. Looks come
 * from the app's shared resource and style files plus a local button style.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace Once.CoachBoard.UI.Dialogs.MessageBox
{
    public class MessageBoxDialog : Window
    {
        private StackPanel buttonsPanel;
        private TextBlock textBlock;
        /// <summary>
        /// Index into buttonsPanel of the button to focus; it starts at 0 so the first button is
        /// focused on open, and the key handler keeps it within the button count.
        /// </summary>
        private int focusIndex = 0;

        public enum MessageBoxButtons
        {
            Ok,
            OkCancel,
            YesNo,
            YesNoCancel
        }

        public enum MessageBoxResult
        {
            Ok,
            Cancel,
            Yes,
            No
        }

        /// <summary>
        /// Builds only the layout: no buttons, text or key handling.
        /// </summary>
        public MessageBoxDialog() : base()
        {
            this.ConstructControl();
        }

        public MessageBoxDialog(string text, string title, MessageBoxButtons buttons)
        {
            this.ConstructControl();
            KeyDown += MessageBoxDialog_KeyDown;
            Opened += MessageBoxDialog_Opened;
            this.Title = title;
            if (textBlock != null)
            {
                this.textBlock.Text = text;
            }
            // Baseline that any button added with def true overrides. For YesNoCancel, No replaces
            // Ok and then Cancel replaces No, so closing without a click yields Cancel.
            Result = MessageBoxResult.Ok;

            if ((buttons == MessageBoxButtons.Ok) || (buttons == MessageBoxButtons.OkCancel))
                this.AddButton("Ok", MessageBoxResult.Ok, "Once-OkButton", true);

            if ((buttons == MessageBoxButtons.YesNo) || (buttons == MessageBoxButtons.YesNoCancel))
            {
                this.AddButton("Yes", MessageBoxResult.Yes, "Once-OkButton", false);
                this.AddButton("No", MessageBoxResult.No, "Once-CancelButton", true);
            }

            if ((buttons == MessageBoxButtons.OkCancel) || (buttons == MessageBoxButtons.YesNoCancel))
                this.AddButton("Cancel", MessageBoxResult.Cancel, "Once-CancelButton", true);        
        }

        /// <summary>
        /// The locals share the fields' names and are copied into the fields before SetupStyles
        /// runs, because SetupStyles adds the button style only when buttonsPanel is set.
        /// </summary>
        private void ConstructControl()
        {
            this.Width = 350;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.WidthAndHeight;
            this.CanResize = false;
            // Falls back to no brush when there is no application or the resource is missing.
            this.Background = Avalonia.Application.Current?.FindResource("OnceColor-Grey") as Avalonia.Media.IBrush;
            var textBlock = new TextBlock()
            {
                Name = "Text",
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            var buttonsPanel = new StackPanel()
            {
                Name = "Buttons",
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(10)
            };
            this.textBlock = textBlock;
            this.buttonsPanel = buttonsPanel;
            var bExitLayout = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(10),
                Width = 350,
                MinHeight = 80,
            };
            bExitLayout.Children.Add(textBlock);
            bExitLayout.Children.Add(buttonsPanel);

            this.Content = bExitLayout;

            SetupStyles();
        }

        private void SetupStyles()
        {
            var resources = new ResourceDictionary();
            var merged = new ResourceDictionary();
            merged.MergedDictionaries.Add(new ResourceInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml"))
            {
                Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")
            });
            resources.MergedDictionaries.Add(merged);
            this.Resources = resources;
            this.Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard"))
            {
                Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml")
            });

            if (buttonsPanel != null)
            {
                // Scoped to buttonsPanel, so the style applies only to the message box buttons.
                var btnStyle = new Style(x => x.OfType<Button>())
                {
                    Setters =
                    {
                        new Setter(MarginProperty, new Avalonia.Thickness(5)),
                        new Setter(MinWidthProperty, 80d),
                        new Setter(HeightProperty, 25d),
                        new Setter(VerticalAlignmentProperty, VerticalAlignment.Center),
                    }
                };
                buttonsPanel.Styles.Add(btnStyle);
            }
        }

        private void MessageBoxDialog_Opened(object sender, EventArgs e)
        {
            if (buttonsPanel != null && buttonsPanel.Children.Count > 0)
            {
                buttonsPanel.Children[focusIndex].Focus();
            }
        }

        private void MessageBoxDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (buttonsPanel == null)
            {
                return;
            }
            int delta = 0;
            switch (e.Key)
            {
                case Key.Left:
                    delta = -1;
                    break;
                case Key.Right:
                    delta = 1;
                    break;
                default:
                    return;
            }
            // Stops at the ends rather than wrapping. With two buttons and focusIndex 1, Right
            // gives 2, which is not below 2, so the index stays 1 and that button is focused
            // again.
            if ((this.focusIndex + delta >= 0) && (this.focusIndex + delta < this.buttonsPanel.Children.Count))
            {
                this.focusIndex += delta;
            }
            this.buttonsPanel.Children[this.focusIndex].Focus();
        }

        private void AddButton(string caption, MessageBoxResult r, string buttonStyle, bool def = false)
        {
            if (buttonsPanel == null)
            {
                return;
            }
            Button btn = new Button
            {
                Content = caption
            };

            // The result is set before Close so the owner reads the clicked choice.
            btn.Click += (_, _) =>
            {
                Result = r;
                Close();
            };

            // Tab does not move between buttons; the arrow-key handler does that instead.
            btn.IsTabStop = false;

            btn.Classes.Add(buttonStyle);

            btn.PointerEntered += Btn_PointerEntered;
            btn.PointerExited += Btn_PointerExited;

            this.buttonsPanel.Children.Add(btn);

            // A later button passed with def true overwrites an earlier default.
            if (def) Result = r;
        }

        /// <summary>
        /// Focus returns to the button at focusIndex, not the one the pointer left, and arrow
        /// handling is subscribed again.
        /// </summary>
        private void Btn_PointerExited(object? sender, PointerEventArgs e)
        {
            if (buttonsPanel == null)
            {
                return;
            }
            this.buttonsPanel.Children[focusIndex].Focus();
            KeyDown += MessageBoxDialog_KeyDown;
        }

        private void Btn_PointerEntered(object? sender, PointerEventArgs e)
        {
            if (sender == null || sender is not Button btn)
            {
                return;
            }
            btn.Focus();
            // Arrow keys are ignored while the pointer rests on a button.
            KeyDown -= MessageBoxDialog_KeyDown;
        }

        public MessageBoxResult Result { get; set; }
    }
}
