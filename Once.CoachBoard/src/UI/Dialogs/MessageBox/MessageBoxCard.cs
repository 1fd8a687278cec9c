/*
 * Shows a modal message card inside a window's overlay layer and reports which button ended it
 * through an awaitable task. PopulateDialogContent, an override of the dialog base, builds the
 * message text and a button row for the requested button set. CreateButton wires each button to
 * Finish and records the default button and its result. ShowIn wraps the card in a full-size
 * transparent backdrop that it keeps sized to the overlay, and stores a close action. Finish runs
 * once: it stores the result, runs that close action and completes Completion.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Once.CoachBoard.UI.Dialogs.NewTrainingDialog;
using Avalonia.Input;
using Avalonia.Reactive;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Dialogs.MessageBox;

public class MessageBoxCard : DialogBase
{
    private readonly string text;
    private readonly MessageBoxDialog.MessageBoxButtons buttons;
     /// <summary>
     /// Completed once, by Finish; TrySetResult does not throw if the task is already completed.
     /// </summary>
     private readonly TaskCompletionSource<MessageBoxDialog.MessageBoxResult> completion = new();
    private StackPanel buttonStackPanel;
    /// <summary>
    /// Focused when the card loads; when several buttons are created with def set, the last one
    /// wins.
    /// </summary>
    private Button? defaultButton;
    /// <summary>
    /// Set by ShowIn; it stays null if ShowIn was never called or returned false, and Finish then
    /// only records the result.
    /// </summary>
    private Action? close;
    /// <summary>
    /// Guards Finish so the result is stored and the close action runs once, even when removing the
    /// backdrop re-enters Finish.
    /// </summary>
    private bool finished;

    public MessageBoxCard(string text, string title, MessageBoxDialog.MessageBoxButtons buttons) : base(title)
    {
        this.text = text;
        this.buttons = buttons;
        // Bindings inside the card resolve against the card itself.
        DataContext = this;
    }

    /// <summary>
    /// Starts as the default button's result, set in CreateButton, and is what Finish receives when
    /// the backdrop is detached without a button click.
    /// </summary>
    public MessageBoxDialog.MessageBoxResult Result { get; private set; }

    public Task<MessageBoxDialog.MessageBoxResult> Completion => completion.Task;

    /// <summary>
    /// Returns false without showing anything when the host has no overlay layer, and Completion
    /// then stays pending.
    /// </summary>
    public bool ShowIn(TopLevel host)
    {
        var overlay = OverlayLayer.GetOverlayLayer(host);
        if (overlay == null) return false;

        // Remembered so that focus can return to it when the card closes.
        var prevFocus = host.FocusManager?.GetFocusedElement();

        // A transparent background, unlike a null one, is hit-tested, so the backdrop takes
        // pointer input across the whole overlay instead of letting it reach controls underneath.
        var backdrop = new Grid
        {
            Background = Brushes.Transparent,
            Width = overlay.Bounds.Width,
            Height = overlay.Bounds.Height
        };

        // Keyboard tab navigation treats the backdrop's subtree with the Once mode, entering it as
        // a single stop.
        KeyboardNavigation.SetTabNavigation(backdrop, KeyboardNavigationMode.Once);

        backdrop.Children.Add(this);

        // Keeps the backdrop the same size as the overlay when the window resizes; the close
        // action disposes this subscription.
        var sizeSubscription = overlay.GetObservable(Visual.BoundsProperty).Subscribe(bounds =>
        {
            backdrop.Width = bounds.Width;
            backdrop.Height = bounds.Height;
        });

        close = () =>
        {
            sizeSubscription.Dispose();
            overlay.Children.Remove(backdrop);
            // Focus goes back only if the earlier element is still in the visual tree.
            if (prevFocus is Visual v && v.IsAttachedToVisualTree())
                prevFocus.Focus();
        };

        // Covers removal by any route. After a button click this is reached through close, when
        // finished is already set, so it returns early; removal by other code finishes with the
        // current Result.
        backdrop.DetachedFromVisualTree += (_, _) =>
        {
            Finish(Result);
        };

        Loaded += (_, _) =>
        {
            // Queued on the UI dispatcher rather than run inside the Loaded handler.
            Dispatcher.UIThread.Post(() => { defaultButton?.Focus(); });
        };
        overlay.Children.Add(backdrop);
        return true;
    }

    private void Finish(MessageBoxDialog.MessageBoxResult r)
    {
        // close removes the backdrop, which raises DetachedFromVisualTree and calls Finish again,
        // so finished must be set first for that nested call to return at once.
        if (finished) return;
        finished = true;
        Result = r;
        close?.Invoke();
        completion.TrySetResult(r);
    }

    /// <summary>
    /// Styles a button by its result and makes its click finish the card with that result; when def
    /// is true, it also marks the button as the default.
    /// </summary>
    private Button CreateButton(string caption, MessageBoxDialog.MessageBoxResult r, bool def = false)
    {
        var b = new Button
        {
            Content = caption,
            MinWidth = ButtonMinWidth,
            Height = ButtonMinHeight,
            Margin = new Thickness(5, 0)
        };

        switch (r)
        {
            case MessageBoxDialog.MessageBoxResult.Ok:
            case MessageBoxDialog.MessageBoxResult.Yes:
                b.Classes.Add("Once-ButtonGreen");
                break;
            case MessageBoxDialog.MessageBoxResult.Cancel:
            case MessageBoxDialog.MessageBoxResult.No:
                b.Classes.Add("Once-ButtonWhite");
                b.Foreground = Brushes.Black;
                break;
        }

        b.Click += (_, _) => Finish(r);

        if (def)
        {
            // Each default call overwrites the previous one, so the last default button created
            // decides both the initial focus and the result used when the card closes without a
            // click.
            defaultButton = b;
            Result = r;
        }

        return b;
    }

    protected override void PopulateDialogContent(Grid contentGrid)
    {
        contentGrid.RowDefinitions = new RowDefinitions("Auto");

        var cardDecorator = CreateCard();
        cardDecorator.SetValue(Grid.RowProperty, 0);
        contentGrid.Children.Add(cardDecorator);

        var innerGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
        cardDecorator.Child = innerGrid;

        innerGrid.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 0,
            FontSize = RegularTextFontSize,
            Foreground = HeaderTextBlockForeground,
            FontWeight = DefaultFontWeight,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 20),
            Text = text,
            TextWrapping = TextWrapping.Wrap
        });

        buttonStackPanel = new StackPanel
        {
            [Grid.RowProperty] = 1,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Background = Brushes.Transparent
        };

        innerGrid.Children.Add(buttonStackPanel);

        // Example: OkCancel creates Ok and then Cancel, both with def true, so Cancel ends up as
        // the default; YesNo makes No the default, and YesNoCancel ends with Cancel.
        if (buttons is MessageBoxDialog.MessageBoxButtons.Ok or MessageBoxDialog.MessageBoxButtons.OkCancel)
            buttonStackPanel.Children.Add(CreateButton("Ok", MessageBoxDialog.MessageBoxResult.Ok, true));

        if (buttons is MessageBoxDialog.MessageBoxButtons.YesNo or MessageBoxDialog.MessageBoxButtons.YesNoCancel)
        {
            buttonStackPanel.Children.Add(CreateButton(Labels.GetLabel("MessageBoxDialog_ResultYes"), 
                MessageBoxDialog.MessageBoxResult.Yes));
            buttonStackPanel.Children.Add(CreateButton(Labels.GetLabel("MessageBoxDialog_ResultNo"), 
                MessageBoxDialog.MessageBoxResult.No, true));
        }

        if (buttons is MessageBoxDialog.MessageBoxButtons.OkCancel or MessageBoxDialog.MessageBoxButtons.YesNoCancel)
            buttonStackPanel.Children.Add(CreateButton("Cancel", MessageBoxDialog.MessageBoxResult.Cancel, true));
    }

    /// <summary>
    /// Width stays between 300 and 800 units, and the content decides the height.
    /// </summary>
    protected override void SetDialogDimensions()
    {
        MinWidth = 300;
        MaxWidth = 800;
    }
}
