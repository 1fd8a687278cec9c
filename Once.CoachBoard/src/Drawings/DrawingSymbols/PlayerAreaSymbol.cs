/*
 * Draws a group of players as a filled polygon through their center points, with connecting lines
 * between neighbouring players and a player circle at each center. Centers, CenterSizes,
 * PlayerNumbers and PlayerNames are parallel lists indexed by player. They are stored in a
 * PlayerAreaSymbolViewModel when one is attached, and Children holds one child per center at the
 * same index. Draw fills the polygon and, with a view model, calls DrawLines and then DrawCircles.
 * DrawCircles creates missing children, fills gaps in the lists, and pushes colors, design and
 * text onto each child before drawing it. OnChildUpdated writes a dragged child's position and
 * size back into the lists.
 */
using Avalonia.Threading;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class PlayerAreaSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Yields null for any other view model type; callers below assume a
        /// PlayerAreaSymbolViewModel.
        /// </summary>
        private PlayerAreaSymbolViewModel GetViewModel()
        {
            return this.ViewModel as PlayerAreaSymbolViewModel;
        }
        public ObservableCollection<SKPoint> Centers
        {
            get
            {
                // These collections come from the view model whenever one is attached; each setter
                // also keeps the private field current.
                if(this.ViewModel != null) { 
                    return GetViewModel().Centers;
                }
                return this._centers;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().Centers = value;
                }
                this._centers = value;
            }
        }


        public ObservableCollection<string> PlayerNumbers
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().PlayerNumbers;
                }
                return this._playerNumbers;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().PlayerNumbers = value;
                }
                this._playerNumbers = value;
            }
        }


        public ObservableCollection<string> PlayerNames
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().PlayerNames;
                }
                return this._playerNames;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().PlayerNames = value;
                }
                this._playerNames = value;
            }
        }

        public ObservableCollection<SKPoint> CenterSizes
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().CenterSizes;
                }
                return this._centerSizes;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().CenterSizes = value;
                }
                this._centerSizes = value;
            }
        }


        public SKColor Color
        {
            get
            {
                    // The three color properties live in the inherited property list, seeded by
                    // the constructor, and are mirrored into the view model on assignment.
                    return (SKColor)this.GetProperty("Color").Value;
            }
            set
            {
                    this.SetProperty("Color", value);
                if (this.ViewModel != null)
                {
                    GetViewModel().Color = value;
                }
            }
        }

        public SKColor BackgroundColor
        {
            get
            {
                    return (SKColor)this.GetProperty("BackgroundColor").Value;
            }
            set
            {
                this.SetProperty("BackgroundColor", value);
                if (this.ViewModel != null)
                {
                    GetViewModel().BackgroundColor = value;
                }
            }
        }

        public SKColor FillColor
        {
            get
            {
                  
                return (SKColor) this.GetProperty("FillColor").Value;
            }
            set
            {
                this.SetProperty("FillColor", value);
                if (this.ViewModel != null)
                {
                    GetViewModel().FillColor = value;
                }
            }
        }
        


        public double FontSize
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().FontSize;
                }
                return this._fontSize;
            }
            set
            {
                if (this.ViewModel != null)
                {
                  GetViewModel().FontSize = value;

                }
                this._fontSize = value;
            }
        }

        public string PlayerDesign
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().PlayerDesign;
                }
                return this._playerDesign;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().PlayerDesign = value;

                }
                this._playerDesign = value;
            }
        }
        public double Radius
        {
            get
            {
                // Radius is half of Size.X; assigning it sets both components of Size to the
                // diameter, so 0.03 gives Size (0.06, 0.06).
                return Size.X / 2;
            }
            set
            {
                this.Size = new SKPoint((float)(value * 2), (float)(value * 2));
            }
        }
        public override float Width
        {
            get
            {
                return (float)Radius * 2;
            }
        }
        public override float Height
        {
            get
            {
                // Height is scaled by the canvas aspect ratio. With a 1600 by 900 canvas and
                // Radius 0.03, Width is 0.06 and Height is about 0.107.
                return (float)Radius * 2 * this.CanvasSize.X / this.CanvasSize.Y;
            }
        }
        public SKPoint TransformationPosition
        {
            get
            {
                // Absolute position mapped through the inverse canvas matrix that Draw stored most
                // recently.
                var m = TransformationMatrix;
                return m.MapPoint(ConvertToAbsolutePoint(this.Position));
            }
        }

        public const string Stringdef = "PlayerAreaSymbol";
        private ObservableCollection<SKPoint> _centers;
        private ObservableCollection<string> _playerNumbers;
        private ObservableCollection<string> _playerNames;
        private ObservableCollection<SKPoint> _centerSizes;
        private double _fontSize;

        public double Number
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().Number;
                }
                return this._number;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().Number = value;
                }
                this._number = value;
            }
        }
        double _number;



        public string Pulsate
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().Pulsate;
                }
                return this._pulsate;
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().Pulsate = value;
                }
                this._pulsate = value;
            }
        }
        string _pulsate;


        public float Thickness
        {
            get
            {
                // Same scaling as the line symbols: CanvasSize.X 1500 with the default factor 2
                // gives 20. It sets the hit-test distance and the connecting-line stroke.
                return (CanvasSize.X / 150) * thickness;
            }
            set
            {
                this.thickness = value;
            }
        }
        private float thickness = 2;

        public double TransformedRadius
        {
            get
            {
                // Absolute X of the radius, enlarged by 10%.
                return ConvertToAbsolutePoint(new SKPoint((float)Radius, 0)).X * 1.1;
            }
        }

        private string _playerDesign = string.Empty;

        public PlayerAreaSymbol(DrawingSymbolViewModelBase? viewModel = null)
        {
            this.IsPlayerAreaSymbol = true;

            if (viewModel == null) {
                viewModel = DrawingSymbol.CreateDrawingElementViewModel(new DBDrawingElement() { Type = Stringdef });
            }
            this.SetViewModel(viewModel);


            // PlayerDesign is read after SetViewModel, so the value comes from the view model. The
            // shine design gets a semi-transparent black default color; every other design gets a
            // fixed opaque one.
            if (this.PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
            {

                this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(0, 0, 0, 100)));
            }
            else
            {
                this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
            }
            
            this.Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(255, 255, 255, 255)));
            this.Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(0, 32, 96, 255)));

            // Color and FillColor are taken from the element only when it stores them, otherwise
            // the defaults stay. BackgroundColor is copied unconditionally, so its default is
            // always replaced by the view model's value.
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                this.Color = GetViewModel().Color;
            }
            this.BackgroundColor = GetViewModel().BackgroundColor;
            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                this.FillColor = GetViewModel().FillColor;
            }
            // A stored font size of 0 is treated as unset and becomes 18; null design and pulsate
            // strings become empty.
            this.FontSize = GetViewModel().FontSize == 0 ? 18 : GetViewModel().FontSize;
            this.PlayerDesign = GetViewModel().PlayerDesign == null ? string.Empty : GetViewModel().PlayerDesign;

            this.Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
            this.Layer = GetViewModel().Layer;

            // Each stored center gets a child PlayerSymbol, sized from CenterSizes at the same
            // index, so CenterSizes needs an entry for every center. IndexOf returns the first
            // match, so duplicate centers share the first one's size.
            if (this.Centers != null) {
            foreach (var p in GetViewModel().Centers){
                // The backing field already holds the design assigned above.
                var playerSymbol = new PlayerSymbol() { Position = p, Size = GetViewModel().CenterSizes[GetViewModel().Centers.IndexOf(p)], PlayerDesign = this._playerDesign, FontSize = FontSize, ParentSymbol = this };
                    this.Children.Add(playerSymbol);
}
            }
        }


        private SKPoint FindPointOnCircle(SKPoint sp, SKPoint ep, float radius)
        {
            // Returns the point half a radius from sp toward ep. After the direction is
            // normalized, the square root equals the radius, so lenToB reduces to 0.5 * radius for
            // a positive radius. For sp (0,0), ep (100,0) and radius 40, the result is (20,0).
            var aX = ep.X - sp.X;
            var aY = ep.Y - sp.Y;
            var dist = Math.Sqrt(aX * aX + aY * aY);
            aX = (float)(aX / dist);
            aY = (float)(aY / dist);
            var lenToB = 0.5f * radius * radius / Math.Sqrt(radius * radius * aY * aY + radius * radius * aX * aX);

            double aMidX = sp.X + lenToB * aX;
            double aMidY = sp.Y + lenToB * aY;

            var lenToC = (0.5 * radius * radius / Math.Sqrt(radius * radius * aY * aY + radius * radius * aX * aX));
            var cMidX = ep.X + lenToC * aX;
            var cMidY = ep.Y + lenToC * aY;

            return new SKPoint((float)aMidX, (float)aMidY);
        }



        private void DrawLines(SKCanvas canvas, SKMatrix transformationMatrix, float radiusCenter)
        {
            // The default radius is converted to absolute units and used for any pair without
            // stored sizes.
            radiusCenter = ConvertToAbsolutePoint(new SKPoint(radiusCenter, radiusCenter)).X;
            // Each segment joins a center to the previous one, so fewer than two centers draw
            // nothing here.
            for (int i = 1; i < this.Centers.Count; i++)
            {
                float otherCenterRadius = radiusCenter;
                if (ViewModel != null)
                {
                    // With stored sizes, the end radius comes from entry i and the start radius
                    // from entry i - 1, both as absolute X components.
                    if (this.CenterSizes != null &&  this.CenterSizes.Count > i)
                    {
                       var w = CenterSizes[i];
                       w = ConvertToAbsolutePoint(new SKPoint(w.X, w.Y));
                        radiusCenter = w.X;
                        w = ConvertToAbsolutePoint(new SKPoint(CenterSizes[i - 1].X, CenterSizes[i - 1].Y));
                        otherCenterRadius = w.X;
                    }
                }

                var sp = transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[i - 1]));
                var ep = transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[i]));
                // Unit direction from the previous center to this one.
                var dx = ep.X - sp.X;
                var dy = ep.Y - sp.Y;
                var dist = Math.Sqrt(dx * dx + dy * dy);
                dx = (float)(dx / dist);
                dy = (float)(dy / dist);
                // Each segment is trimmed at both ends by r1 times that end's radius, because the
                // square root reduces to the radius. With r1 0.2 and a radius of 40, the line
                // starts and ends 8 units inside the centers. The two listed designs use 0.5.
                float r1 = PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? 0.5f : 0.2f;
                var lenToA = (r1 * otherCenterRadius * otherCenterRadius / Math.Sqrt(otherCenterRadius * otherCenterRadius * dy * dy + otherCenterRadius * otherCenterRadius * dx * dx));
                var aMidX = sp.X + lenToA * dx;
                var aMidY = sp.Y + lenToA * dy;

                var lenToC = (r1 * radiusCenter * radiusCenter / Math.Sqrt((double)(radiusCenter * radiusCenter * dy * dy + radiusCenter * radiusCenter * dx * dx)));
                double cMidX = ep.X - lenToC * dx;
                double cMidY = ep.Y - lenToC * dy;

                // The line color contrasts with the group color: black when Color is white, white
                // otherwise, drawn at one sixth of Thickness.
                SKPaint _multiSymbolPen = new SKPaint() { IsAntialias = true, Color = Color == SKColors.White ? SKColors.Black : SKColors.White, Style = SKPaintStyle.Stroke, StrokeWidth = Thickness / 6 };
                canvas.DrawLine(new SKPoint(((float)aMidX), ((float)aMidY)), new SKPoint(((float)cMidX), ((float)cMidY)), _multiSymbolPen);


                // On the last pair, the ring is closed from the last center back to the first,
                // trimmed by half a radius at each end through FindPointOnCircle. With two centers
                // this retraces the only segment.
                if (i == Centers.Count - 1)
                {
                    var s2Point1 = radiusCenter;
                    var s2Point2 = radiusCenter;
                    if (ViewModel != null)
                    {
                        // The closing radii use entries 0 and i, falling back to the default when
                        // those entries are missing.
                        s2Point1 = this.CenterSizes.Count > 0 ? ConvertToAbsolutePoint(CenterSizes[0]).X : radiusCenter;
                        s2Point2 = this.CenterSizes.Count > i ? ConvertToAbsolutePoint(CenterSizes[i]).X : radiusCenter;
                    }

                    var s2 = FindPointOnCircle(transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[this.Centers.Count - 1])), transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[0])), s2Point2);
                    var s1 = FindPointOnCircle(transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[0])), transformationMatrix.MapPoint(ConvertToAbsolutePoint(this.Centers[this.Centers.Count - 1])), s2Point1);
                    canvas.DrawLine(s2, s1, _multiSymbolPen);
                }
            }

        }

        // Draw other than connecting lines
        public void DrawCircles(SKCanvas canvas, SKMatrix transformationMatrix)
        {
            for (int i = 0; i < this.Centers.Count; i++)
            {

                // Children are created lazily so there is one per center. With a view model, each
                // parallel list either supplies its existing entry for this index to the new
                // child, or is extended with the child's default.
                if (this.Children.Count - 1 < i)
                {
                    var playerSymbol = new PlayerSymbol() { Position = this.Centers[i]  ,ParentSymbol = this};
                    this.Children.Add(playerSymbol);
                    if (ViewModel != null)
                    {
                        // An empty list is replaced through the setter, which also stores the new
                        // list in the view model.
                        if(this.CenterSizes == null || !this.CenterSizes.Any())
                        {
                            this.CenterSizes = new ObservableCollection<SKPoint>();
                        }
                        if (this.CenterSizes.Count > i)
                        {
                            playerSymbol.Size = this.CenterSizes[i];
                        }
                        else
                        {
                            this.CenterSizes.Add(playerSymbol.Size);
                        }
                        if (this.PlayerNumbers == null || !this.PlayerNumbers.Any())
                        {
                            this.PlayerNumbers = new ObservableCollection<string>();
                        }

                        if (this.PlayerNumbers.Count > i)
                        {
                            playerSymbol.PlayerNumber = this.PlayerNumbers[i];
                        }
                        else
                        {
                            this.PlayerNumbers.Add(playerSymbol.PlayerNumber);
                        }
                        if (this.PlayerNames == null || !this.PlayerNames.Any())
                        {
                            this.PlayerNames = new ObservableCollection<string>();
                        }

                        if (this.PlayerNames.Count > i)
                        {
                            playerSymbol.Text = this.PlayerNames[i];
                        }
                        else
                        {
                            this.PlayerNames.Add(playerSymbol.Text);
                        }

                    }
                }

                // Each child at index i is assumed to be a PlayerSymbol. It is refreshed from the
                // group on every draw, so changes to the group's colors, names, numbers or design
                // appear on the next frame.
                var playerSymbol2 = this.Children.ElementAt(i) as PlayerSymbol;

                // The shine design draws its circles with a transparent outline and fill.
                playerSymbol2.Color = PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? SKColors.Transparent :  this.Color;
                playerSymbol2.FillColor = PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? SKColors.Transparent : this.BackgroundColor;
                playerSymbol2.Position = (this.Centers[i]);
                playerSymbol2.Text = this.PlayerNames[i];
                playerSymbol2.FontSize = FontSize;
                playerSymbol2.PlayerDesign = PlayerDesign;
                playerSymbol2.Pulsate = Pulsate;
                playerSymbol2.PlayerNumber = this.PlayerNumbers[i];
                // Sets this group's own Radius, and therefore its Size, Width and Height, from the
                // design: 0.03 for the two number-and-text designs, 0.033 for the jersey design,
                // 0.017 otherwise. It runs once per center with the same result each time.
                switch (PlayerDesign)
                {
                    case "PlayerWithNumberAndText":
                    case "PlayerWithNumberAndTextWithoutTextBackground":
                        Radius = 0.03;
                        break;
                    case "PlayerWithJerseyAndText":
                        Radius = 0.033;
                        break;
                    default:
                        Radius = 0.017;
                        break;
                }
                // The group's animation frame is copied so each child draws that same frame.
                playerSymbol2.AnimationFrame = AnimationFrame;
                playerSymbol2.SetDrawingCanvas(canvas);
                playerSymbol2.Draw(canvas);
              }
        }


        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            // A copied list is iterated, and a hit on any child returns true at once.
            var children = Children.ToList();
            foreach (var child in children)
            {

                var playerChild = child as PlayerSymbol;
                if (playerChild == null)
                {
                    continue;
                }
                else
                {
                    if (playerChild.ContainsPoint(point))
                    {
                        return true;
                    }
                }
            }

            // Next, each edge between consecutive children, including the edge from the last back
            // to the first, counts as a hit within Thickness; with Thickness 20 that means under
            // 20 absolute units.
            for (int i = 0; i < this.Children.Count; i++)
            {
                var next = i < Children.Count - 1 ? i + 1 : 0;
                var distance = DrawingSymbol.DistanceFromPointToLine(this.Children[i].AbsolutePosition, this.Children[next].AbsolutePosition, this.ConvertToAbsolutePoint(point));
                if (distance < Thickness )
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnChildUpdated(DrawingSymbol childSymbol)
        {
            
            // A child not in Children gives -1 and is ignored. Otherwise its position and size are
            // written to the same index of Centers and CenterSizes, which must already be that
            // long.
            var index = Children.IndexOf(childSymbol);
            if (index > -1)
            {
                var playerSymbol = childSymbol;
                Centers[index] = playerSymbol.Position;
                CenterSizes[index] = playerSymbol.Size;
            }
        }

        /// <summary>
        /// Mirrors Centers changes into Children. An Add appends a plain child at the first new
        /// point, a Reset clears all children, and a Replace moves the child at the replaced index;
        /// other actions are ignored.
        /// </summary>
        private void Centers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                var playerSymbol = new DrawingSymbol() { Position = (SKPoint)e.NewItems[0], ParentSymbol = this };
                this.Children.Add(playerSymbol);
               
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                this.Children.Clear();
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                var pos = (SKPoint)e.NewItems[0];
                this.Children[e.NewStartingIndex].Position = pos;
            }
        }
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            // Only BackgroundColor can be reported as not drawn, depending on whether PlayerSymbol
            // says the current design draws a fill color; every other name counts as drawn.
            switch (propertyName)
            {
                case "BackgroundColor":
                    if (!PlayerSymbol.DesignDrawsFillColor(PlayerDesign))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
            }
            return true;
        }
        public override void Draw(SKCanvas canvas)

        {
            // Nothing is drawn without centers, which also keeps the later access to the first
            // center valid.
            if (this.Centers == null || this.Centers.Count == 0)
            {
                return;
            }

            // This inverse is taken before the rotation below. The polygon path is mapped with it,
            // so the filled polygon appears turned by Rotation around the absolute position.
            TransformationMatrix = canvas.TotalMatrix.Invert();
            canvas.RotateDegrees((float)Rotation, this.AbsolutePosition.X, this.AbsolutePosition.Y);

            // The fill is drawn at alpha 100 unless FillColor equals SKColors.Transparent.
            var _symbolBackgroundColor = FillColor == SKColors.Transparent ? FillColor : FillColor.WithAlpha(100);

            var _symbolPen = new SKPaint() { IsAntialias = true, Color = _symbolBackgroundColor, Style = SKPaintStyle.StrokeAndFill, StrokeWidth = 1.0f};

            var t = canvas.TotalMatrix;
            // This inverse includes the rotation, so lines and circles mapped with it land at
            // their absolute coordinates without the rotation.
            var m = t.Invert();

            var p = new SKPath();

            // The path starts at the first center and the loop draws a zero-length line back to it
            // before visiting the rest; Close then returns to the start.
            p.MoveTo(ConvertToAbsolutePoint(this.Centers[0]));

            // A snapshot array is iterated, so changes to Centers during the loop do not affect
            // it.
            foreach (var point in this.Centers.ToArray())
            {
                p.LineTo(ConvertToAbsolutePoint(point));
            }
            p.Close();
            p.Transform(TransformationMatrix);
            canvas.DrawPath(p, _symbolPen);

            // Lines and player circles are drawn only with a view model; the circles come second,
            // so they are drawn on top of the line ends.
            if (this.ViewModel != null)
            {
                DrawLines(canvas, m, 0.08f);
                DrawCircles(canvas, m);
            }
        }
    }
}
