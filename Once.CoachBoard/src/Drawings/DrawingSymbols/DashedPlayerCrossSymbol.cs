/*
 * Draws a dashed X marker centred on a player position. A wider, darker dashed shadow sits beneath
 * it, and an optional ring is drawn when Pulsate is non-empty. Color, FontSize, Pulsate and
 * Rotation are written through to the view model. Each Draw caches two inverse canvas matrices and
 * the fill outline of the dashed strokes, and ContainsPoint tests against that cached outline, so
 * it returns false before the first Draw. UpdatePosition writes the new position to the property
 * list, the view model and Position, then notifies any parent symbol.
 */
using System;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedPlayerCrossSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "DashedPlayerCrossSymbol";
    private DashedPlayerCrossSymbolViewModel? GetViewModel() => ViewModel as DashedPlayerCrossSymbolViewModel;

    public SKColor Color
    {
        get
        {
            return (SKColor)GetProperty(nameof(Color)).Value;
        }
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
            {
                GetViewModel().Color = value;
            }
        }
    }

    public double FontSize
    {
        get => ViewModel != null ? GetViewModel().FontSize : fontSize;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().FontSize = value;
            }
            fontSize = value;
        }
    }

    public String Pulsate
    {
        get => ViewModel != null ? GetViewModel().Pulsate : pulsate;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().Pulsate = value;
            }
            pulsate = value;
        }
    }

    public double Rotation
    {
        get => ViewModel != null ? GetViewModel().Rotation : rotation;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().Rotation = value;
            }
            rotation = value;
        }
    }
    private double fontSize;
    private string pulsate;
    private SKPath OutlinePath { get; set; }
    private float maxPulseRadius = 25f;
    private double rotation;
    private float halfWidth;
    private SKMatrix TransformationHitboxMatrix;
    /// <summary>
    /// Gives the centre in the local coordinates of the last Draw, so that geometry drawn there
    /// lands on the absolute position.
    /// </summary>
    public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

    public DashedPlayerCrossSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        IsPlayerSymbol = true;
        RequiresMatrixTransform = false;
        // FontSize may still be 0 here, leaving halfWidth at 0. DrawPulsatingRing recomputes it on
        // first use in that case.
        halfWidth = (float)(FontSize * 1.28f);

        viewModel ??= CreateDrawingElementViewModel(new DBDrawingElement
        {
            Type = Stringdef,
        });
        SetViewModel(viewModel);
        
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255, 255)));

        Position = GetViewModel().Position;
        Layer = GetViewModel().Layer;
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        // A stored FontSize of 0 counts as unset and becomes 18, which gives a ring halfWidth of
        // 18 * 1.28 = 23.04.
        FontSize = GetViewModel().FontSize == 0 ? 18 : GetViewModel().FontSize;
        // A missing Pulsate becomes empty, which keeps the ring off.
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBox = false)
    {
        // This matrix includes any rotation applied in Draw, so the point is tested in the cross's
        // own rotated frame.
        var matrix = TransformationHitboxMatrix;
        SKPoint newPoint = matrix.MapPoint(ConvertToAbsolutePoint(point));

        SKPaint paint = new SKPaint()
        {
            Color = Color,
            Style = SKPaintStyle.Fill,
            StrokeWidth = Size.X / 10
        };
        SKPath outlinePath = new SKPath();

        if (OutlinePath == null)
        {
            return false;
        }

        paint.GetFillPath(OutlinePath, outlinePath);
        outlinePath.FillType = SKPathFillType.Winding;

        // Tests against the stroke outline from the last Draw. Points in the gaps between dashes,
        // or in the open corners of the X, count as misses.
        return OutlinePath.Contains(newPoint.X, newPoint.Y);
    }

    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);
        GetViewModel().Position = position;
        Position = position;
        // The parent is notified last, so it reads the already updated Position.
        ParentSymbol?.OnChildUpdated(this);
    }

    public override void Draw(SKCanvas canvas)
    {
        var drawMatrix = canvas.TotalMatrix;
        TransformationMatrix = drawMatrix.Invert(); // inverts the matrix to allow for faster calculation later

        // Rotation is applied only when positive. Restore drops the most recent saved canvas state
        // before rotating around the absolute position.
        if (Rotation > 0)
        {
            canvas.Restore();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        }

        // Taken after any rotation, so it differs from TransformationMatrix only for rotated
        // markers.
        TransformationHitboxMatrix = canvas.TotalMatrix.Invert();

        // Each arm ends two lengths inside half the size. For example, a 60×60 absolute size gives
        // length 4 and arms from (−22, −22) to (22, 22), with a main stroke of 8.4 and a shadow
        // stroke of 13.6.
        var length = AbsoluteSize.X / 15;
        var cross1 = AbsoluteSize.X / 2 - length * 2;
        var cross2 = AbsoluteSize.Y / 2 - (length * 2);
        // The ring is drawn first so the cross covers it.
        if (!string.IsNullOrEmpty(Pulsate))
        {
            DrawPulsatingRing(canvas);
        }

        SKPath cross = new SKPath();
        cross.MoveTo(-cross1, -cross2);
        cross.LineTo(cross1, cross2);
        cross.MoveTo(cross1, -cross2);
        cross.LineTo(-cross1, cross2);
        // The cross is built around the origin and then moved to the local centre.
        var offsetMatrix = SKMatrix.CreateTranslation(TransformationPosition.X, TransformationPosition.Y);
        cross.Transform(offsetMatrix);

        // The shadow is half as bright and keeps Color's alpha; a transparent Color gets a
        // translucent dark grey shadow instead.
        Color shadowColor = new Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

        using SKPaint shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color == SKColors.Transparent ? new SKColor(39, 40, 41, 80) : new SKColor(shadowColor.R, shadowColor.G, shadowColor.B, Color.Alpha),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = length * 3.4f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { 18, 12 }, 0)
        };
        using SKPaint paintLine = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = length * 2.1f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { 18, 12 }, 0)
        };

        // The wider shadow is drawn first, so it shows as a rim around the main strokes. The 18/12
        // dash pattern is fixed and does not scale with size.
        canvas.DrawPath(cross, shadowPaint);
        canvas.DrawPath(cross, paintLine);
        OutlinePath = new SKPath();
        paintLine.GetFillPath(cross, OutlinePath);
    }

    /// <summary>
    /// Ring radius is halfWidth * 0.78 plus PulseRadius. With FontSize 18 the base radius is about
    /// 17.97.
    /// </summary>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        double pulseRadius = PulseRadius;
        // Alpha fades as 255 − 245 * PulseRadius / 25, so radius 0 gives 255, 12.5 gives 132 and
        // 25 gives 10. The two listed blues are drawn as pure blue.
        SKPaint pulsePaint = new SKPaint
        {
            IsAntialias = true,
            Color = (Color == new SKColor(31, 95, 255, 255) || Color == new SKColor(0, 112, 192, 255)) ? SKColors.Blue.WithAlpha((byte)(255 - 245 * (pulseRadius / maxPulseRadius))) : Color.WithAlpha((byte)(255 - 245 * (pulseRadius / maxPulseRadius))),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
        };

        if (halfWidth == 0)
        {
            halfWidth = (float)FontSize * 1.28f;
        }

        canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, halfWidth * 0.78f + (float)pulseRadius, pulsePaint);
    }
}
