/*
 * Each render passes its bounds and the replaceable RenderToCanvas callback, which draws nothing
 * by default, to a CustomDrawOp.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Once.CoachBoard.UI.Controls.Color;

public class SkiaCanvas : UserControl
{
    public Action<SkiaSharp.SKCanvas> RenderToCanvas = SKCanvas => { };
    
    public override void Render(DrawingContext context)
    {
        context.Custom(new CustomDrawOp(new Rect(0, 0, Bounds.Width, Bounds.Height), RenderToCanvas));
    }
}
