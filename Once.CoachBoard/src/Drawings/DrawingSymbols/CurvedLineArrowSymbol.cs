/*
 * Draws an arrow between two stored endpoints as a wavy body with a triangular head, over a shadow
 * copy that is shifted sideways and drawn first. StartPoint and EndPoint live in the view model's
 * element when one is set. Two plain child symbols act as handles: OnChildUpdated copies a
 * handle's position into the matching endpoint, and the view model's change event moves the handle
 * to match. The constructor adds the start handle before the end handle, and the class relies on
 * that order. Stroke width, hit band and arrowhead size all scale with canvas width through
 * Thickness.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.ComponentModel;
using AvaloniaColor = Avalonia.Media.Color;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class CurvedLineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "CurvedLineArrowSymbol";

    private float thickness = 2;
    private SKPoint startPoint;
    private SKPoint endPoint;

    private CurvedLineArrowSymbolViewModel GetViewModel()
    {
        return ViewModel as CurvedLineArrowSymbolViewModel;
    }

    public SKPoint StartPoint
    {
        get
        {
            if (ViewModel != null)
            {
                return GetViewModel().StartPoint;
            }

            return startPoint;
        }
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().StartPoint = value;
            }
            startPoint = value;
        }
    }
    public SKPoint EndPoint
    {
        get
        {
            if (ViewModel != null)
            {
                return GetViewModel().EndPoint;
            }

            return endPoint;
        }
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().EndPoint = value;
            }
            endPoint = value;
        }
    }
    public SKColor Color
    {
        get => (SKColor)GetProperty("Color").Value;
        set
        {
            SetProperty("Color", value);
            if (ViewModel != null)
            {
                GetViewModel().Color = value;
            }
        }
    }

    /// <summary>
    /// Canvas width / 150 times the multiplier: a 1500-wide canvas gives 20. Assigning stores the
    /// multiplier.
    /// </summary>
    private float Thickness { get => CanvasSize.X / 150 * thickness; set => thickness = value; }

    /// <summary>
    /// Draw overwrites this for the listed colours and leaves it as it is otherwise, so its alpha
    /// carries over from the last draw that set it.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120);

    public CurvedLineArrowSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        IsLineSymbol = true;

        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement()
            {
                Type = Stringdef,
            });
        }

        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));

        // The handles are added only at the end of the constructor. Until then the handler returns
        // early for the endpoint assignments below.
        viewModel.PropertyChanged += OnPropertyChanged;

        StartPoint = GetViewModel().StartPoint;
        EndPoint = GetViewModel().EndPoint;

        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }

        // Reassigning each value pushes it through its setter into the element and the backing
        // field. Color = Color stores the current colour, the white default if none was stored.
        StartPoint = StartPoint;
        EndPoint = EndPoint;
        Color = Color;
        Layer = GetViewModel().Layer;

        // The start handle must stay at index 0 and the end handle at index 1, because
        // OnChildUpdated and OnPropertyChanged index the handles this way.
        DrawingSymbol tstart = new DrawingSymbol();
        tstart.Position = GetViewModel().StartPoint;
        tstart.ParentSymbol = this;
        Children.Add(tstart);

        DrawingSymbol tend = new DrawingSymbol();
        tend.Position = GetViewModel().EndPoint;
        tend.ParentSymbol = this;
        Children.Add(tend);
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (Children.Count == 0)
        {
            return;
        }

        if (e.PropertyName == "StartPoint")
        {
            Children[0].Position = GetViewModel().StartPoint;
        }

        if (e.PropertyName == "EndPoint")
        {
            Children[1].Position = GetViewModel().EndPoint;
        }
    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        // Any child other than the first is taken as the end handle. The view model's endpoint
        // setter then announces the change, and OnPropertyChanged writes the same position back to
        // the handle.
        if (childSymbol == Children[0])
        {
            StartPoint = childSymbol.Position;
        }
        else
        {
            EndPoint = childSymbol.Position;
        }
    }

    public override void UpdatePosition(SKPoint position)
    {
        // Only Position changes. The endpoints that Draw and ContainsPoint use stay where they
        // are.
        this.Position = position;
    }

    /// <summary>
    /// The hit band is Thickness / 1.5 around the straight start-to-end line, as measured by
    /// DistanceFromPointToLine, and not around the drawn wave. At a thickness of 20 that band is
    /// about 13.3.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // "Middle" points are clickable for line.

        return DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint),
                                       ConvertToAbsolutePoint(EndPoint),
                                       ConvertToAbsolutePoint(point)) < (Thickness / 1.5f);
    }

    /// <summary>
    /// Signed difference, negative when p2 lies before p1, so dividing it gives a step that points
    /// the right way.
    /// </summary>
    private float DistanceBetweenPointsByAxis(float p1, float p2)
    {
        return p2 - p1;
    }

    private float DistanceBetweenPoints(SKPoint p1, SKPoint p2)
    {
        return (p2 - p1).Length;
    }

    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        SKMatrix matrix = TransformationMatrix;

        // Mapping through the inverse canvas matrix cancels the canvas transform at draw time, so
        // the arrow is drawn at the endpoints' absolute positions.
        SKPoint tStart = matrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        SKPoint tEnd = matrix.MapPoint(ConvertToAbsolutePoint(EndPoint));

        AvaloniaColor sColor = new AvaloniaColor(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));

        float correctWidth = 0;
        float lengthCorrection = 0;
        SKColor tStartColor = Color;
        SKColor tEndColor = new SKColor(sColor.R, sColor.G, sColor.B, sColor.A);

        // make arrows more visible for selected colours

        if (Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            // Dark colours get the widest stroke, the smallest shadow offset and a lighter shadow.
            // At a thickness of 20 the stroke is 20 / 3.8 ≈ 5.3 wide and the shadow is offset by
            // 5.
            correctWidth = 3.8f;
            lengthCorrection = Thickness * 0.25f;
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            // At a thickness of 20, white gives a stroke of 20 / 4.3 ≈ 4.7 and a shadow offset of
            // 6, with a darker shadow than the dark colours get.
            correctWidth = 4.3f;
            lengthCorrection = Thickness * 0.30f;
            ShadowColor = new SKColor(0, 0, 0, 110);
        }
        else
        {
            lengthCorrection = Thickness * 0.26f;
            correctWidth = 4.25f;
        }

        // direction for the height delta
        float angle = (float)Math.Atan2(tEnd.Y - tStart.Y, tEnd.X - tStart.X);

        // offset the points by 90 degrees
        SKPoint start = new SKPoint(tStart.X + lengthCorrection * (float)Math.Cos(angle + Math.PI / 2),
                                    tStart.Y + lengthCorrection * (float)Math.Sin(angle + Math.PI / 2));
        // Both ends shift by the same perpendicular amount, so the shadow line stays parallel to
        // the arrow. For angle 0 the shift is (0, lengthCorrection).
        SKPoint end = new SKPoint(tEnd.X + lengthCorrection * (float)Math.Cos(angle + Math.PI / 2),
                                  tEnd.Y + lengthCorrection * (float)Math.Sin(angle + Math.PI / 2));

        // end3 lies 99% of the way along the shifted line, so the shadow arrowhead's tip sits just
        // short of the shifted end.
        float extendingColorPurpose = 0.99f;

        float newEndX = start.X + (end.X - start.X) * extendingColorPurpose;
        float newEndY = start.Y + (end.Y - start.Y) * extendingColorPurpose;

        // tstart2 is the shifted start, where the shadow body begins. start3 is the unshifted
        // start of the main body, and tend2 is the unshifted tip.
        SKPoint tstart2 = new SKPoint(start.X, start.Y);
        SKPoint tend2 = new SKPoint(tEnd.X, tEnd.Y);
        SKPoint start3 = new SKPoint(tStart.X, tStart.Y);
        SKPoint end3 = new SKPoint(new SKPoint(newEndX, newEndY).X, new SKPoint(newEndX, newEndY).Y);

        // The stroke paints are used only through GetFillPath, which turns a wavy centreline into
        // the outline of a stroke this wide. That outline is then filled with the matching fill
        // paint.
        SKPaint shadowStroke = new SKPaint
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / correctWidth,
            StrokeCap = SKStrokeCap.Round,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1)
        };
        SKPaint shadowStrokeFill = new SKPaint
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.StrokeAndFill,
        };

        SKPaint stroke = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / correctWidth,
            StrokeCap = SKStrokeCap.Round
        };
        SKPaint strokeFill = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill
        };

        //setting arrow thickness
        float t = 7.5f;

        SKPath shadow = new SKPath();

        //setting up preshow line (only for first arrow) to work out the direction to slightly change the arrow dissapear point to grab the user attention
        float xshowStart = end3.X - tstart2.X;
        float yshowStart = end3.Y - tstart2.Y;
        float lshowStart = (float)Math.Sqrt(xshowStart * xshowStart + yshowStart * yshowStart);
        if (lshowStart > 0)
        {
            // Dividing by l + Thickness / 1.1 and then multiplying by l scales the vector by l /
            // (l + Thickness / 1.1). With l = 200 and a thickness of 20 the factor is about 0.92,
            // so the body stops about 17 short. A zero length leaves the start point.
            xshowStart /= (lshowStart + Thickness / 1.1f);
            yshowStart /= (lshowStart + Thickness / 1.1f);
        }
        xshowStart *= lshowStart;
        yshowStart *= lshowStart;
        float start3preshowX = tstart2.X + xshowStart;
        float start3preshowY = tstart2.Y + yshowStart;
        SKPoint start3PreShow = new SKPoint(start3preshowX, start3preshowY);
        // The main body is shortened the same way, from the true start towards the true tip, and
        // ends short of the tip where the arrowhead is drawn.
        float xshowEnd = tend2.X - tStart.X;
        float yshowEnd = tend2.Y - tStart.Y;
        float lshowEnd = (float)Math.Sqrt(xshowEnd * xshowEnd + yshowEnd * yshowEnd);
        if (lshowEnd > 0)
        {
            xshowEnd /= (lshowEnd + Thickness / 1.1f);
            yshowEnd /= (lshowEnd + Thickness / 1.1f);
        }
        xshowEnd *= lshowEnd;
        yshowEnd *= lshowEnd;
        float end3showX = tStart.X + xshowEnd;
        float end3showY = tStart.Y + yshowEnd;
        SKPoint end3Show = new SKPoint(end3showX, end3showY);
        SKShader colorChange = SKShader.CreateLinearGradient(tStart, end3Show, new SKColor[] { tStartColor, tEndColor }, new float[] { 0, 1 }, SKShaderTileMode.Clamp);


        // Length of each arrowhead side from the tip to a back corner: 32 at a thickness of 20.
        float arrowWidthCorrection = Thickness * 1.6f;

        // arrow body
        shadow.MoveTo(tstart2);
        // tilde effect to make it better visible
        int numSegments;
        var angleCir = Math.Atan2(start3PreShow.X - tstart2.X, start3PreShow.Y - tstart2.Y) * (Math.PI / 2);
        if (angleCir > -0.33 || angleCir < 0.33)
        {
            // The integer cast applies before the division, so a body 183 px long gives 183 / 12 =
            // 15 arc segments.
            numSegments = (int)DistanceBetweenPoints(tstart2, start3PreShow) / 12;
        }
        else if (angleCir > -0.66 && angleCir <= -0.33 || angleCir < 0.66 && angleCir >= 0.33)
        {
            numSegments = (int)DistanceBetweenPoints(tstart2, start3PreShow) / 14;
        }
        else
        {
            numSegments = (int)DistanceBetweenPoints(tstart2, start3PreShow) / 16;
        }
        // Step along each axis per segment. When numSegments is 0, for a very short body, the step
        // is not finite, the loop never runs and the body is a straight LineTo.
        float dxShow = DistanceBetweenPointsByAxis(tstart2.X, start3PreShow.X) / numSegments;
        float dyShow = DistanceBetweenPointsByAxis(tstart2.Y, start3PreShow.Y) / numSegments;

        // Arcs to successive points alternate between counterclockwise and clockwise, so
        // neighbouring bulges fall on opposite sides and form the wave. The last arc stops one
        // step short, and LineTo finishes at the end point.
        for (int i = 0; i < numSegments; i++)
        {
            if (i % 2 == 0)
            {
                shadow.ArcTo(t, t + 2, 0, SKPathArcSize.Small, SKPathDirection.CounterClockwise, tstart2.X + i * dxShow, tstart2.Y + i * dyShow);
            }
            else
            {
                shadow.ArcTo(t, t + 2, 0, SKPathArcSize.Small, SKPathDirection.Clockwise, tstart2.X + i * dxShow, tstart2.Y + i * dyShow);
            }
        }
        shadow.LineTo(start3PreShow);
        shadow.MoveTo(start3PreShow);

        SKPath newShadow = new SKPath();
        shadowStroke.GetFillPath(shadow, newShadow);
        canvas.DrawPath(newShadow, shadowStrokeFill);

        // A closed triangle with its tip at end3. Its back corners lie arrowWidthCorrection behind
        // the tip, turned by the same fixed angle to either side of the arrow direction.
        SKPoint centerLeftShadow = new SKPoint(end3.X - arrowWidthCorrection * (float)Math.Cos(angle - 0.5235987755982988),
                            end3.Y - arrowWidthCorrection * (float)Math.Sin(angle - 0.5235987755982988));
        SKPoint centerMiddleShadow = end3;
        SKPoint centerRightShadow = new SKPoint(end3.X - arrowWidthCorrection * (float)Math.Cos(angle + 0.5235987755982988),
                             end3.Y - arrowWidthCorrection * (float)Math.Sin(angle + 0.5235987755982988));

        SKPath arrowheadShadow = new SKPath();
        arrowheadShadow.MoveTo(centerLeftShadow);
        arrowheadShadow.LineTo(centerMiddleShadow);
        arrowheadShadow.LineTo(centerRightShadow);
        arrowheadShadow.Close();
        canvas.DrawPath(arrowheadShadow, shadowStrokeFill);

        #region main line
        // arrow body
        SKPath shadow2 = new SKPath();
        shadow2.MoveTo(start3);

        int numSegments2;
        // Builds the same wave as the shadow, from the true start to the shortened end, with dx
        // and dy as the steps per segment.
        var angleCir2 = Math.Atan2(end3Show.X - start3.X, end3Show.Y - start3.Y) * (Math.PI / 2);
        if (angleCir2 > -0.33 || angleCir2 < 0.33)
        {
            numSegments2 = (int)DistanceBetweenPoints(start3, end3Show) / 12;
        }
        else if (angleCir2 > -0.66 && angleCir2 <= -0.33 || angleCir2 < 0.66 && angleCir2 >= 0.33)
        {
            numSegments2 = (int)DistanceBetweenPoints(start3, end3Show) / 14;
        }
        else
        {
            numSegments2 = (int)DistanceBetweenPoints(start3, end3Show) / 16;
        }
        float dx = DistanceBetweenPointsByAxis(start3.X, end3Show.X) / numSegments2;
        float dy = DistanceBetweenPointsByAxis(start3.Y, end3Show.Y) / numSegments2;

        for (int i = 0; i < numSegments2; i++)
        {
            if (i % 2 == 0)
            {
                shadow2.ArcTo(t, t + 2, 0, SKPathArcSize.Small, SKPathDirection.CounterClockwise, start3.X + i * dx, start3.Y + i * dy);
            }
            else
            {
                shadow2.ArcTo(t, t + 2, 0, SKPathArcSize.Small, SKPathDirection.Clockwise, start3.X + i * dx, start3.Y + i * dy);
            }
        }
        shadow2.LineTo(end3Show);
        shadow2.MoveTo(end3Show);

        SKPath newShadow2 = new SKPath();
        stroke.GetFillPath(shadow2, newShadow2);
        canvas.DrawPath(newShadow2, strokeFill);

        // Built like the shadow head but with its tip at the true end point. It is drawn last, so
        // it covers everything beneath it.
        SKPoint centerLeft = new SKPoint(tEnd.X - arrowWidthCorrection * (float)Math.Cos(angle - 0.5235987755982988),
                            tEnd.Y - arrowWidthCorrection * (float)Math.Sin(angle - 0.5235987755982988));
        SKPoint centerMiddle = tEnd;
        SKPoint centerRight = new SKPoint(tEnd.X - arrowWidthCorrection * (float)Math.Cos(angle + 0.5235987755982988),
                             tEnd.Y - arrowWidthCorrection * (float)Math.Sin(angle + 0.5235987755982988));

        SKPath arrowhead = new SKPath();
        arrowhead.MoveTo(centerLeft);
        arrowhead.LineTo(centerMiddle);
        arrowhead.LineTo(centerRight);
        arrowhead.Close();
        canvas.DrawPath(arrowhead, strokeFill);
        #endregion
    }
}
