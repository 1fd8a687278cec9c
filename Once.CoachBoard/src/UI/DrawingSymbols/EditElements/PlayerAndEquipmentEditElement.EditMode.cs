/*
 * Opens an in-place editor over a player or equipment symbol on the drawing canvas so its label or
 * number can be typed. Both methods read the symbol's Text, FontSize, Color, FillColor and
 * PlayerNumber properties by reflection, so they work on any symbol type that exposes them, and
 * return early when there is no Text property. They then place and size EditArea, copy the
 * symbol's values and derived colors into txtEditText and txtEditNumber, and select the content.
 * The PlayerDesign string decides which box shows the number, whether the number box is visible,
 * and which box gets focus. Focus is requested last, from a callback posted to the UI thread.
 */
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SkiaSharp;
using System;
using System.Globalization;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Avalonia.Threading;
using Avalonia.Media;
using Svg.Skia;
using Avalonia.Media.Imaging;
using Avalonia;
using Avalonia.VisualTree;
using static SkiaSharp.SKPath;
using Once.CoachBoard.UI.DrawingSymbols;


namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
{
    /// <summary>
    /// Opens the editor with EditArea sized from measured text for text-bearing designs, and offset
    /// to the left by 1.3 times the symbol width. It sets isEditModeIsOn, which is shared with the
    /// rest of the class.
    /// </summary>
    private void EnterEditMode()
    {
        // Looks the property up on the runtime type. Symbol types without Text leave EditArea
        // hidden and the edit flag unchanged.
        if (DrawingSymbol.GetType().GetProperty("Text") == null)
            return;
        EditArea.IsVisible = true;
        isEditModeIsOn = true;

        if (DrawingSymbol != null && !string.IsNullOrEmpty((string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol)))
        {
            // The stored text is loaded this early because the FormattedText measurement below
            // reads it back from the text box. When the symbol's text is empty, the box keeps
            // whatever text it already holds.
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol);
        }

        SetButtonPosition();


        SKPoint DrawingSymbolPos = DrawingSymbol.AbsolutePosition;

        // PlayerWithOnlyText uses a fixed width of 54, and every other design uses the symbol's
        // absolute width. For example, with X=200 and width 40 the area's left edge is 200 - 52 =
        // 148; with Y=300 and height 30 its top is 300 - 20 = 280.
        float width = PlayerDesign == "PlayerWithOnlyText" ? 54 : DrawingSymbol.AbsoluteSize.X;


        Canvas.SetLeft(EditArea, DrawingSymbolPos.X - 1.3f * width);
        Canvas.SetTop(EditArea, DrawingSymbolPos.Y - DrawingSymbol.AbsoluteSize.Y / 1.5f);

        SKColor symbolStrokeColor;
        SKColor symbolTextFillColor;
        SKColor symbolTextColor;

        // The typeface is built from the text box's own font settings, so the measured width
        // matches how the box renders the text.
        var font = new Typeface(EditArea.FindControl<TextBox>("txtEditText").FontFamily,
                                            EditArea.FindControl<TextBox>("txtEditText").FontStyle,
                                            EditArea.FindControl<TextBox>("txtEditText").FontWeight,
                                            FontStretch.Normal);

        // A symbol width of zero or less skips measurement and copies the symbol width unchanged.
        if (DrawingSymbol.AbsoluteSize.X > 0)
        {
            if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithJerseyAndText")
            {
                // The font size is half the width times 1.4, replaced by 18 when it falls below 8
                // or above 80. Width 54 gives 37.8, width 10 gives 7 and so 18, and width 120
                // gives 84 and so 18.
                FormattedText formattedText = new FormattedText(
                                      EditArea.FindControl<TextBox>("txtEditText").Text,
                                      CultureInfo.CurrentCulture,
                                      CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                                      font,
                                      (float)width / 2 * 1.4f < 8 || (float)width / 2 * 1.4f > 80 ? 18 : (float)width / 2 * 1.4f, // Font size 
                                      null!);

                // The area is half the measured text width plus a fixed 30 units wide. For
                // example, 100 units of measured text gives a width of 80.
                EditArea.Width = (formattedText.Width / 2) + 30;
            }
            else
            {
                EditArea.Width = DrawingSymbol.AbsoluteSize.X;
            }
        }
        else
        {
            EditArea.Width = DrawingSymbol.AbsoluteSize.X;
        }

        // The height always follows the symbol, whichever width branch ran.
        EditArea.Height = DrawingSymbol.AbsoluteSize.Y;

        EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol);
        EditArea.FindControl<TextBox>("txtEditText").FontSize = (double)DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
        // Text is black only when the symbol's Color equals opaque white exactly (SKColor with
        // alpha 255); any other color gives white text.
        symbolTextColor = (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol) == new SKColor(255,255,255) ? SKColors.Black : SKColors.White;
        // Both branches yield a value equal to the view model's SymbolColor. It is used as the
        // number box background.
        symbolStrokeColor = DrawingSymbol.ViewModel.SymbolColor != (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol) ? DrawingSymbol.ViewModel.SymbolColor : (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol);
        // When the symbol type has a FillColor property, the same comparison is made against the
        // view model's SymbolFillColor. Without that property, the fill falls back to the stroke
        // color.
        symbolTextFillColor = DrawingSymbol.GetType().GetProperty("FillColor") != null ? 
                              DrawingSymbol.ViewModel.SymbolFillColor != (SKColor)DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol) ? DrawingSymbol.ViewModel.SymbolFillColor : (SKColor)DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol) 
                              : symbolStrokeColor;

        EditArea.FindControl<TextBox>("txtEditText").Foreground = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
        // The background keeps the fill's RGB but uses a fixed alpha of 120 out of 255, so the box
        // is partly transparent.
        EditArea.FindControl<TextBox>("txtEditText").Background = new SolidColorBrush(Color.FromArgb(120, symbolTextFillColor.Red, symbolTextFillColor.Green, symbolTextFillColor.Blue));
        EditArea.FindControl<TextBox>("txtEditText").CaretBrush = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
        // Invalidation follows the brush and text changes so the box is measured, arranged and
        // drawn again with them.
        EditArea.FindControl<TextBox>("txtEditText").InvalidateArrange();
        EditArea.FindControl<TextBox>("txtEditText").InvalidateMeasure();
        EditArea.FindControl<TextBox>("txtEditText").InvalidateVisual();

        // Text is kept on a single line rather than wrapped inside the narrow area.
        EditArea.FindControl<TextBox>("txtEditText").TextWrapping = TextWrapping.NoWrap;

        // Avalonia reports an unset Width or Height as NaN, so non-finite sizes give a minimum of
        // 0. A width of 80 gives a MinWidth of about 61.5, and a height of 30 gives a MinHeight of
        // 36.
        EditArea.FindControl<TextBox>("txtEditText").MinWidth = (double.IsInfinity(EditArea.Width) || double.IsNaN(EditArea.Width)) ? 0 : EditArea.Width / 1.3f;
        EditArea.FindControl<TextBox>("txtEditText").MinHeight = (double.IsInfinity(EditArea.Height) || double.IsNaN(EditArea.Height)) ? 0 : EditArea.Height * 1.2f;

        // For number-only designs and a null or empty design, the main box edits PlayerNumber,
        // replacing the Text value loaded above.
        if (PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine"
            || string.IsNullOrEmpty(PlayerDesign) || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithSleeves")
        {
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
        }


        // Designs that show both a number and a label use the second box for the number, while the
        // main box keeps the label.
        if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
        {
            // The number is copied only into an empty box, so a value already in the box is left
            // in place.
            if (string.IsNullOrEmpty(EditArea.FindControl<TextBox>("txtEditNumber").Text))
            {
                EditArea.FindControl<TextBox>("txtEditNumber").Text = (string)DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
            }
            
            EditArea.FindControl<TextBox>("txtEditNumber").FontSize = (double)DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
            EditArea.FindControl<TextBox>("txtEditNumber").Foreground = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
            // The number box background uses the stroke color, while the text box uses the fill
            // color, both at alpha 120.
            EditArea.FindControl<TextBox>("txtEditNumber").Background = new SolidColorBrush(Color.FromArgb(120, symbolStrokeColor.Red, symbolStrokeColor.Green, symbolStrokeColor.Blue));
            EditArea.FindControl<TextBox>("txtEditNumber").CaretBrush = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
            EditArea.FindControl<TextBox>("txtEditNumber").TextWrapping = TextWrapping.NoWrap;
            EditArea.FindControl<TextBox>("txtEditText").CornerRadius = new CornerRadius(5);
            EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateArrange();
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateMeasure();
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateVisual();
        }
       
        if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
        {
            EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
        }


        // This list compares against an empty string rather than using IsNullOrEmpty, so a null
        // PlayerDesign does not select the main box's text here.
        if (PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine"
            || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "" || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithSleeves")
        {
            EditArea.FindControl<TextBox>("txtEditText").SelectAll();
        }

        // The number box is visible only for the three number-and-text designs, and hidden for all
        // others, including null or empty.
        if (!string.IsNullOrEmpty(PlayerDesign))
        {
            if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = true;
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
            }
        }
        else
        {
            EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
        }    

        // Focus is requested from a posted callback after a 10 ms delay, not synchronously while
        // EditArea is being made visible and laid out.
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);

            // The main box gets focus for the listed single-field designs, or when it already has
            // focus. Otherwise focus goes to the number box, as it does for the number-and-text
            // designs.
            if (PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "" || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithSleeves" || EditArea.FindControl<TextBox>("txtEditText").IsFocused)
            {
                EditArea.FindControl<TextBox>("txtEditText").Focus(NavigationMethod.Unspecified);
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").Focus(NavigationMethod.Unspecified);
            }
            
        });
    }

    /// <summary>
    /// Opens the same editor as EnterEditMode, but centers it horizontally on the symbol and sizes
    /// it to the symbol's own size, with no text measurement and no SetButtonPosition call. The
    /// colors, the choice of number or label, selection, visibility and delayed focus follow the
    /// same rules.
    /// </summary>
    private void EnterEditModeNoSelect()
    {
        if (DrawingSymbol.GetType().GetProperty("Text") == null)
            return;
        EditArea.IsVisible = true;
        isEditModeIsOn = true;

        if (DrawingSymbol != null && !string.IsNullOrEmpty((string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol)))
        {
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol);
        }

        SKPoint DrawingSymbolPos = DrawingSymbol.AbsolutePosition;

        // The area is centered on the symbol's X. For example, with X=200 and width 40 the left
        // edge is 180; the top uses the same Y offset as EnterEditMode.
        Canvas.SetLeft(EditArea, DrawingSymbolPos.X - DrawingSymbol.AbsoluteSize.X / 2);
        Canvas.SetTop(EditArea, DrawingSymbolPos.Y - DrawingSymbol.AbsoluteSize.Y / 1.5f);

        // The width comes straight from the symbol, so long text is not measured or given extra
        // room here.
        EditArea.Width = DrawingSymbol.AbsoluteSize.X;
        EditArea.Height = DrawingSymbol.AbsoluteSize.Y;

        EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol);
        EditArea.FindControl<TextBox>("txtEditText").FontSize = (double)DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
        // The text color, stroke and fill are derived exactly as in EnterEditMode: black text only
        // on opaque white, and the fill falls back to the stroke color when there is no FillColor
        // property.
        SKColor symbolTextColor = (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol) == new SKColor(255, 255, 255) ? SKColors.Black : SKColors.White;
        SKColor symbolStrokeColor = DrawingSymbol.ViewModel.SymbolColor != (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol) ? DrawingSymbol.ViewModel.SymbolColor : (SKColor)DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol);
        SKColor symbolTextFillColor = DrawingSymbol.GetType().GetProperty("FillColor") != null
                              ? DrawingSymbol.ViewModel.SymbolFillColor != (SKColor)DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol) ? DrawingSymbol.ViewModel.SymbolFillColor : (SKColor)DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol)
                              : symbolStrokeColor;

        EditArea.FindControl<TextBox>("txtEditText").Foreground = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
        EditArea.FindControl<TextBox>("txtEditText").Background = new SolidColorBrush(Color.FromArgb(120, symbolTextFillColor.Red, symbolTextFillColor.Green, symbolTextFillColor.Blue));
        EditArea.FindControl<TextBox>("txtEditText").CaretBrush = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
        EditArea.FindControl<TextBox>("txtEditText").InvalidateArrange();
        EditArea.FindControl<TextBox>("txtEditText").InvalidateMeasure();
        EditArea.FindControl<TextBox>("txtEditText").InvalidateVisual();

        // The same NaN and infinity guard applies; here the inputs are the symbol size itself, so
        // width 40 gives a MinWidth of about 30.8.
        EditArea.FindControl<TextBox>("txtEditText").MinWidth = (double.IsInfinity(EditArea.Width) || double.IsNaN(EditArea.Width)) ? 0 : EditArea.Width / 1.3f;
        EditArea.FindControl<TextBox>("txtEditText").MinHeight = (double.IsInfinity(EditArea.Height) || double.IsNaN(EditArea.Height)) ? 0 : EditArea.Height * 1.2f;

        // The main box shows PlayerNumber for number-only designs and for a null or empty design.
        if (PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine"
            || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithSleeves" || string.IsNullOrEmpty(PlayerDesign))
        {
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
        }

        if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
        {
            // As in EnterEditMode, an existing number in the box is not overwritten by the
            // symbol's PlayerNumber.
            if (string.IsNullOrEmpty(EditArea.FindControl<TextBox>("txtEditNumber").Text))
            {
                EditArea.FindControl<TextBox>("txtEditNumber").Text = (string)DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
            }
            
            EditArea.FindControl<TextBox>("txtEditNumber").FontSize = (double)DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
            EditArea.FindControl<TextBox>("txtEditNumber").Foreground = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
            EditArea.FindControl<TextBox>("txtEditNumber").Background = new SolidColorBrush(Color.FromArgb(120, symbolStrokeColor.Red, symbolStrokeColor.Green, symbolStrokeColor.Blue));
            EditArea.FindControl<TextBox>("txtEditNumber").CaretBrush = new SolidColorBrush(Color.FromArgb(symbolTextColor.Alpha, symbolTextColor.Red, symbolTextColor.Green, symbolTextColor.Blue));
            EditArea.FindControl<TextBox>("txtEditNumber").TextWrapping = TextWrapping.NoWrap;
            EditArea.FindControl<TextBox>("txtEditText").CornerRadius = new CornerRadius(5);
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateArrange();
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateMeasure();
            EditArea.FindControl<TextBox>("txtEditNumber").InvalidateVisual();
        }
        
        if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
        {
            // The number text is selected for the number-and-text designs even though this
            // method's name suggests no selection.
            EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
        }

        // The main box's content is selected for the single-field designs; a null PlayerDesign is
        // not in this list.
        if (PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine"
            || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "PlayerWithSleeves" || PlayerDesign == "" || PlayerDesign == "PlayerCircleAnimation")
        {
            EditArea.FindControl<TextBox>("txtEditText").SelectAll();
        }

        // The number box is shown only for the designs that edit both a number and a label.
        if (!string.IsNullOrEmpty(PlayerDesign))
        {
            if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithJerseyAndText")
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = true;
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
            }
        }
        else
        {
            EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
        }
       
        // Focus is deferred the same way as in EnterEditMode, with a 10 ms delay inside a callback
        // posted to the UI thread.
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);

            // The same focus rule applies: the main box for single-field designs or when it
            // already has focus, and the number box otherwise.
            if (PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "PlayerWithSleeves" || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == ""
                || EditArea.FindControl<TextBox>("txtEditText").IsFocused)
            {
                EditArea.FindControl<TextBox>("txtEditText").Focus(NavigationMethod.Unspecified);
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").Focus(NavigationMethod.Unspecified);
            }
            
        });
    }
}
