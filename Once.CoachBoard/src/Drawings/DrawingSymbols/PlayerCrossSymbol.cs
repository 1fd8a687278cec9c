/*
 * Draws a player marker shaped as an X: four arms from the center are stroked into an outline,
 * painted over a wider darker border and optionally ringed by a pulsing circle. Color lives in the
 * base Properties list, while font size, pulse type and rotation come from the view model's
 * element, with local fields as fallback when no view model is set. Setters write to both places.
 * Each Draw rebuilds OutlinePath and TransformationHitboxMatrix, and ContainsPoint tests against
 * them, so hits fail until the first Draw.
 */
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// Represents a cross symbol that can be used to mark players in a drawing.
/// </summary>
public class PlayerCrossSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Identifier.
    /// </summary>
    public const string Stringdef = "PlayerCrossSymbol";

    private double fontSize;
    private string pulsate;
    private double rotation;
    private float halfWidth;

    /// <summary>
    /// Gets the hitbox.
    /// </summary>
    private SKPath OutlinePath { get; set; }

    /// <summary>
    /// Gets the viewmodel as <see cref="PlayerCrossSymbolViewModel"/>.
    /// </summary>
    /// <returns>Returns the viewmodel as <see cref="PlayerCrossSymbolViewModel"/> if the viewmodel is set; otherwise, null.</returns>
    private PlayerCrossSymbolViewModel GetViewModel() => ViewModel as PlayerCrossSymbolViewModel;

    /// <summary>
    /// Gets or sets the color of the symbol.
    /// </summary>
    public SKColor Color
    {
        get => (SKColor)GetProperty(nameof(Color)).Value;
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
                GetViewModel().Color = value;
        }
    }

    /// <summary>
    /// Gets or sets the font size of associated text.
    /// </summary>
    public double FontSize
    {
        get => ViewModel != null ? GetViewModel().FontSize : fontSize;
        set
        {
            if (ViewModel != null)
                GetViewModel().FontSize = value;
            fontSize = value;
        }
    }

    /// <summary>
    /// Gets or sets the pulse type. e.g. "outer"/"all".
    /// </summary>
    public string Pulsate
    {
        get => ViewModel != null ? GetViewModel().Pulsate : pulsate;
        set
        {
            if (ViewModel != null)
                GetViewModel().Pulsate = value;
            pulsate = value;
        }
    }

    /// <summary>
    /// Gets or sets the symbol rotation in degrees.
    /// </summary>
    public double Rotation
    {
        get => ViewModel != null ? GetViewModel().Rotation : rotation;
        set
        {
            if (ViewModel != null)
                GetViewModel().Rotation = value;
            rotation = value;
        }
    }

    /// <summary>
    /// Gets the transformed position.
    /// </summary>
    public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

    /// <summary>
    /// The transformation matrix for clicking the symbol.
    /// </summary>
    private SKMatrix TransformationHitboxMatrix;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerCrossSymbol"/> class.
    /// </summary>
    /// <param name="viewModel">View model that should be associated with the symbol.</param>
    public PlayerCrossSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        IsPlayerSymbol = true;
        RequiresMatrixTransform = false;
        // Computed before SetViewModel; if FontSize yields 0 here, DrawPulsatingRing computes it
        // again on first use.
        halfWidth = (float)FontSize * 1.28f;
        if (viewModel == null)
        {
            DBDrawingElement element = new()
            {
                Type = Stringdef
            };
            viewModel = CreateDrawingElementViewModel(element);
        }

        SetViewModel(viewModel);
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255)));
        Position = GetViewModel().Position;
        Layer = GetViewModel().Layer;
        // Color keeps the white default unless the element stores one.
        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
            Color = GetViewModel().Color;
        // A stored font size of 0 falls back to 18, which later gives a ring half width of 18 ×
        // 1.28 = 23.04.
        FontSize = GetViewModel().FontSize == 0 ? 18 : GetViewModel().FontSize;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    /// <inheritdoc />
    public override bool ContainsPoint(SKPoint point, bool useBoundingBox = false)
    {
        // The absolute point is mapped with the inverse canvas matrix recorded after rotation in
        // Draw, then tested against the filled cross outline.
        SKPoint transformedPoint = TransformationHitboxMatrix.MapPoint(ConvertToAbsolutePoint(point));
        SKPaint borderPaint = new()
        {
            Color = this.Color,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Size.X / 10,
        };

        SKPath strokedPath = new();
        if (OutlinePath != null)
        {
            borderPaint.GetFillPath(OutlinePath, strokedPath);
            strokedPath.FillType = SKPathFillType.Winding;
            return OutlinePath.Contains(transformedPoint.X, transformedPoint.Y);
        }

        // False until Draw has built OutlinePath.
        return false;
    }

    /// <inheritdoc />
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);
        GetViewModel().Position = position;
        Position = position;
        ParentSymbol?.OnChildUpdated(this);
    }

    /// <inheritdoc />
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();
        // Only positive rotations turn the canvas, around the symbol's absolute position.
        if (Rotation > 0)
        {
            canvas.Restore();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        }

        // Recorded after any rotation, so hit tests match the rotated cross.
        TransformationHitboxMatrix = canvas.TotalMatrix.Invert();

        // Arm thickness is a fifteenth of the width, and the arms stop two thicknesses short of
        // the edge: a 60 × 60 size gives thickness 4 and arm half extents of 30 − 8 = 22.
        float widthHeight = AbsoluteSize.X / 15;
        float halfPlayerWidth = (AbsoluteSize.X / 2) - (widthHeight * 2);
        float halfPlayerHeight = (AbsoluteSize.Y / 2) - (widthHeight * 2);

        if (!string.IsNullOrEmpty(Pulsate))
            DrawPulsatingRing(canvas);

        // Each arm goes out from the origin and back, giving an X centered at (0, 0), which is
        // then moved to TransformationPosition.
        SKPath path = new();
        path.MoveTo(new SKPoint(0, 0));
        path.LineTo(new SKPoint(-halfPlayerWidth, -halfPlayerHeight));
        path.LineTo(new SKPoint(0, 0));
        path.LineTo(new SKPoint(halfPlayerWidth, -halfPlayerHeight));
        path.LineTo(new SKPoint(0, 0));
        path.LineTo(new SKPoint(halfPlayerWidth, halfPlayerHeight));
        path.LineTo(new SKPoint(0, 0));
        path.LineTo(new SKPoint(-halfPlayerWidth, halfPlayerHeight));
        path.LineTo(new SKPoint(0, 0));
        path.Close();

        Color convertedColor = new((byte)255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));
        SKPaint stroke = new()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = widthHeight,
        };

        // The border is drawn at twice the stroke's width beneath it, so a rim of half-intensity
        // color shows around the cross; a transparent Color uses a fixed translucent color
        // instead.
        SKPaint border = new()
        {
            IsAntialias = true,
            Color = Color == SKColors.Transparent ? new SKColor(39, 40, 41, 80) : new SKColor(convertedColor.R, convertedColor.G, convertedColor.B, Color.Alpha),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = widthHeight * 2,
        };

        SKMatrix mat = SKMatrix.CreateTranslation(TransformationPosition.X, TransformationPosition.Y);
        path.Transform(ref mat);
        SKPath dst = new();
        // dst, the stroked outline of the arms, is both what is painted and what ContainsPoint
        // tests against.
        stroke.GetFillPath(path, dst);
        OutlinePath = new();
        border.GetFillPath(dst, OutlinePath);
        OutlinePath = dst;

        canvas.DrawPath(dst, border);
        canvas.DrawPath(dst, stroke);
    }

    /// <summary>
    /// PulseRadius at which the ring reaches its lowest alpha, 255 − 245 = 10.
    /// </summary>
    private float maxPulseRadius = 25;

    /// <summary>
    /// Draws the pulsing rings independent of the color.
    /// </summary>
    /// <param name="canvas">Canvas to draw on.</param>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        // Alpha falls linearly with PulseRadius, so 12.5 gives 255 − 122.5 ≈ 132; the two listed
        // blues are drawn as plain blue.
        SKPaint pulseStrokePaint = new()
        {
            IsAntialias = true,
            Color = Color == new SKColor(31, 95, 255) || Color == new SKColor(0, 112, 192)
                    ? SKColors.Blue.WithAlpha((byte)(255 - (245 * (PulseRadius / maxPulseRadius))))
                    : Color.WithAlpha((byte)(255 - (245 * (PulseRadius / maxPulseRadius)))),
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = 2,
        };

        if (halfWidth == 0)
            halfWidth = (float)FontSize * 1.28f;

        // With the default font size 18 the ring starts at 23.04 × 0.78 ≈ 17.97 and grows by
        // PulseRadius.
        canvas.DrawCircle(
            cx: TransformationPosition.X,
            cy: TransformationPosition.Y,
            radius: (halfWidth * 0.78f) + PulseRadius,
            paint: pulseStrokePaint);
    }
}
