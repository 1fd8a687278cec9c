/*
 * Draws a formation: a chain of player circles at the points in Centers, joined in list order by
 * short lines. Scalar and list properties read and write through a PlayerFormationSymbolViewModel
 * when one is set, and fall back to local fields otherwise; the colors also live in the symbol's
 * property list. Each center is drawn by a PlayerSymbol child at the same index as its center,
 * size, number and name, and DrawCircles creates missing children and pads those lists on demand.
 * Draw applies the rotation, then calls DrawLines before DrawCircles, and edits made on a child
 * flow back through OnChildUpdated.
 */
using Avalonia;
using Avalonia.Media;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using BBox = Avalonia.Rect;
using Point = Avalonia.Point;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
   public class PlayerFormationSymbol : DrawingSymbol, IDrawingSymbol
   {

      public const string Stringdef = "PlayerFormationSymbol";

      /// <summary>
      /// Yields null when no view model is set or it is of another type; the accessors below only
      /// call it after checking ViewModel for null.
      /// </summary>
      private PlayerFormationSymbolViewModel GetViewModel()
      {
         return ViewModel as PlayerFormationSymbolViewModel;
      }

      ObservableCollection<SKPoint> centers;
      /// <summary>
      /// While a view model is set the getter ignores the local field, but the setter writes both,
      /// so the field still holds the last value assigned through this symbol; the other list and
      /// scalar properties follow the same pattern.
      /// </summary>
      public ObservableCollection<SKPoint> Centers {
         get {
            if (ViewModel != null) return GetViewModel().Centers;
            return centers;
         }
         set {
            if (ViewModel != null) GetViewModel().Centers = value;
            centers = value;
         }
      }

      ObservableCollection<string> playerNumbers;
      public ObservableCollection<string> PlayerNumbers {
         get {
            if (ViewModel != null) return GetViewModel().PlayerNumbers;
            return playerNumbers;
         }
         set {
            if (ViewModel != null) GetViewModel().PlayerNumbers = value;
            playerNumbers = value;
         }
      }

      ObservableCollection<string> playerNames;
      public ObservableCollection<string> PlayerNames {

         get {
            if (ViewModel != null) return GetViewModel().PlayerNames;
            return playerNames;
         }
         set {
            if (ViewModel != null) GetViewModel().PlayerNames = value;
            playerNames = value;
         }
      }

      ObservableCollection<SKPoint> centerSizes;
      public ObservableCollection<SKPoint> CenterSizes {
         get {
            if (ViewModel != null) return GetViewModel().CenterSizes;
            return centerSizes;
         }
         set {
            if (ViewModel != null) GetViewModel().CenterSizes = value;
            centerSizes = value;
         }
      }

      /// <summary>
      /// Colors are kept in the symbol's property list rather than a field, so the getter's cast
      /// depends on the constructor having added a "Color" property first; the setter also forwards
      /// to the view model so the element keeps the value.
      /// </summary>
      public SKColor Color {
         get { return (SKColor)GetProperty("Color").Value; }
         set { 
            SetProperty("Color", value);
            if (ViewModel != null) GetViewModel().Color = value; 
         }
      }
      public SKColor BackgroundColor {
         get { return (SKColor)GetProperty("BackgroundColor").Value; }
         set { SetProperty("BackgroundColor", value); if (ViewModel != null) GetViewModel().BackgroundColor = value; }
      }
      public SKColor FillColor {
         get { return (SKColor)GetProperty("FillColor").Value; }
         set { SetProperty("FillColor", value); if (ViewModel != null) GetViewModel().FillColor = value; }
      }

      double fontSize;
      public double FontSize {
         get {
            if (ViewModel != null) return GetViewModel().FontSize;
            return fontSize;
         }
         set {
            if (ViewModel != null) GetViewModel().FontSize = value;
            fontSize = value;
         }
      }
      string playerDesign = string.Empty;
      public string PlayerDesign {
         get {
            if (ViewModel != null) 
               return GetViewModel().PlayerDesign;
            return playerDesign;
         }
         set
         {
            if (ViewModel != null) GetViewModel().PlayerDesign = value;
            playerDesign = value;
         }
      }

      /// <summary>
      /// Radius is half the width of Size in canvas-relative units, and setting it writes a square
      /// Size, e.g. 0.017 gives (0.034, 0.034).
      /// </summary>
      public double Radius {
         get { return Size.X / 2; }
         set { Size = new SKPoint((float)value * 2, (float)value * 2); }
      }
      public override float Width {
         get { return (float)Radius * 2; }
      }
      /// <summary>
      /// Height is scaled by the canvas aspect ratio so the circle stays round in relative units:
      /// radius 0.017 on a 1600×900 canvas gives 0.034 × 1600 / 900 ≈ 0.0604.
      /// </summary>
      public override float Height {
         get { return (float)Radius * 2 * CanvasSize.X/CanvasSize.Y; }
      }
      /// <summary>
      /// Maps through the inverse matrix that Draw stores, so it reflects the canvas state of the
      /// last Draw call.
      /// </summary>
      public SKPoint TransformationPosition {
         get { return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position)); }
      }
      double number;
      public double Number {
         get {
            if (ViewModel != null) return GetViewModel().Number;    
            return number;
         }
         set {
            if (ViewModel != null) GetViewModel().Number = value;
            number = value;
         }
      }

      string pulsate;
      public string Pulsate {
         get {
            if (ViewModel != null)
               return GetViewModel().Pulsate;
            return pulsate;
         }
         set
         {
            if (ViewModel != null) GetViewModel().Pulsate = value;
            pulsate = value;
         }
      }
      float thickness = 2;
      public float Thickness {
         // The stored factor is scaled by canvas width: on a 1500-wide canvas the default 2 reads
         // as 1500 / 150 × 2 = 20, so the getter does not return what the setter was given.
         get { return CanvasSize.X / 150f * thickness; }
         set {
            thickness = value;
         }
      }

      /// <summary>
      /// Converts the relative radius to absolute units along X and adds a 10% margin.
      /// </summary>
      public double TransformedRadius {
         get {
            var p = ConvertToAbsolutePoint(new SKPoint((float)Radius, 0));
            return p.X * 1.1;
         }
      }
      /// <summary>
      /// Without a view model a new one is built from an empty element of this type, so after this
      /// constructor ViewModel is set and the properties go through it. Defaults are added to the
      /// property list before stored colors are copied, so Color and FillColor keep their defaults
      /// when the element has no such key, while BackgroundColor is copied from the view model
      /// regardless.
      /// </summary>
      public PlayerFormationSymbol(DrawingSymbolViewModelBase viewModel = null)
      {
         IsPlayerSymbol = true;
         if (viewModel == null) viewModel = Drawings.DrawingSymbols.DrawingSymbol.CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });

         SetViewModel(viewModel);

         // PlayerDesign here is read from the view model; the transparent-background design gets a
         // translucent black default.
         if (PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(0, 0, 0, 100)));
         else
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(180, 0, 0, 255)));

         Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(255, 255, 255, 255)));
         Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(0, 32, 96, 255)));

         if (GetViewModel().Element.Properties.ContainsKey("Color"))
         {
            Color = GetViewModel().Color;
         }

         BackgroundColor = GetViewModel().BackgroundColor;

         if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
         {
            FillColor = GetViewModel().FillColor;
         }

         // A stored font size of 0 counts as unset and becomes 18; null design and pulse strings
         // become empty so later string comparisons need no null checks.
         FontSize = GetViewModel().FontSize == 0 ? 18 : GetViewModel().FontSize;
         PlayerDesign = GetViewModel().PlayerDesign == null ? string.Empty : GetViewModel().PlayerDesign;
         Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;

         Layer = GetViewModel().Layer;

         // One PlayerSymbol child is made per stored center, taking its size from CenterSizes at
         // the same index, so CenterSizes needs at least as many entries as Centers. The child's
         // design comes from the field, which the PlayerDesign setter has just filled.
         if (Centers != null)
         {
            foreach (var center in GetViewModel().Centers)
            {
               var childSymbol = new PlayerSymbol();
               childSymbol.Position = center;
               childSymbol.Size = GetViewModel().CenterSizes[GetViewModel().Centers.IndexOf(center)];
               childSymbol.PlayerDesign = playerDesign;
               childSymbol.FontSize = FontSize;
               childSymbol.ParentSymbol = this;
               Children.Add(childSymbol);
            }
         }
      }

      private void Centers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         if (e.Action == NotifyCollectionChangedAction.Add)
         {
            var child = new DrawingSymbol();
            child.Position = (SKPoint)e.NewItems[0];
            child.ParentSymbol = this;
            Children.Add(child);
         }

         if (e.Action == NotifyCollectionChangedAction.Reset)
            Children.Clear();

         if (e.Action == NotifyCollectionChangedAction.Replace)
         {
            var newValue = (SKPoint)e.NewItems[0];
            Children[e.NewStartingIndex].Position = newValue;
         }
      }
      /// <summary>
      /// Draws one segment per pair of neighbouring centers, trimmed at both ends so it starts and
      /// stops inside the circles. radiusCenter arrives in relative units and is converted to
      /// absolute; when CenterSizes has entries for both ends their X sizes replace it, otherwise
      /// the radius from the previous pair carries over.
      /// </summary>
      void DrawLines(SKCanvas canvas, SKMatrix transformationMatrix, float radiusCenter)
      {
         var p = ConvertToAbsolutePoint(new SKPoint(radiusCenter, radiusCenter));
         radiusCenter = p.X;
         for (int i = 1; i < Centers.Count; i++)
         {
            var radius = radiusCenter;
            if (ViewModel != null)
            {
               if (CenterSizes != null && CenterSizes.Count > i)
               {
                  p = CenterSizes[i];
                  radiusCenter = p.X;
                  p = CenterSizes[i];
                  p = ConvertToAbsolutePoint(new SKPoint(radiusCenter, p.Y));
                  radiusCenter = p.X;

                  p = CenterSizes[i - 1];
                  radius = p.X;
                  p = CenterSizes[i - 1];
                  p = ConvertToAbsolutePoint(new SKPoint(radius, p.Y));
                  radius = p.X;
               }
            }
            // Both ends go through the matrix passed from Draw, the inverse of the rotated canvas
            // matrix.
            var point1 = transformationMatrix.MapPoint(ConvertToAbsolutePoint(Centers[i - 1]));
            var point2 = transformationMatrix.MapPoint(ConvertToAbsolutePoint(Centers[i]));
            var dx = (float)(point2.X - point1.X);
            var dy = (float)(point2.Y - point1.Y);
            var length = Math.Sqrt(dx * dx + dy * dy);
            // After this, dx and dy form the unit direction from point1 to point2.
            dx /= (float)length;
            dy /= (float)length;
            // The trim is a fraction of each end's radius: half for the two circle-shine designs,
            // a fifth for all others.
            var divider = PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? 0.5f : 0.2f;
            // Since dx² + dy² is 1 this reduces to divider × |radius|; for radius 40 and divider
            // 0.2 the start moves 8 units toward point2.
            var adjustX1 = divider * radius * radius / Math.Sqrt(radius * radius * dy * dy + radius * radius * dx * dx);
            var x1 = point1.X + adjustX1 * dx;
            var y1 = point1.Y + adjustX1 * dy;

            var adjustX2 = divider * radiusCenter * radiusCenter / Math.Sqrt(radiusCenter * radiusCenter * dy * dy + radiusCenter * radiusCenter * dx * dx);
            var x2 = point2.X - adjustX2 * dx;
            var y2 = point2.Y - adjustX2 * dy;
            // The line is black on a white player color and white otherwise, at a sixth of
            // Thickness, e.g. 20 / 6 ≈ 3.3; a new paint is made for each segment.
            var paint = new SKPaint
            {
               IsAntialias = true,
               Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
               Style = SKPaintStyle.Stroke,
               StrokeWidth = Thickness / 6
            };
            canvas.DrawLine(new SKPoint((float)x1, (float)y1), new SKPoint((float)x2, (float)y2), paint);
         }
      }
      /// <summary>
      /// For each center, ensures a PlayerSymbol child exists at that index, copies this symbol's
      /// shared look onto it and draws it.
      /// </summary>
      public void DrawCircles(SKCanvas canvas, SKMatrix transformationMatrix)
      {
         for (int i = 0; i < Centers.Count; i++)
         {
            // Missing children are only filled while a view model exists; names and numbers
            // beyond the end of their lists are skipped below.
            if (Children.Count - 1 < i)
            {
               var childSymbol = new PlayerSymbol();
               childSymbol.Position = Centers[i];
               childSymbol.ParentSymbol = this;
               Children.Add(childSymbol);

               if (ViewModel != null)
               {
                  // An empty list is swapped for a new one, which through the view model setter
                  // re-hooks change tracking and writes the list to the element. Each list is then
                  // either read into the new child, when it already has an entry at this index, or
                  // padded with the child's default, so the lists grow in step with Centers.
                  if (CenterSizes == null || !CenterSizes.Any())
                  {
                     CenterSizes = new ObservableCollection<SKPoint>();
                  }

                  if (CenterSizes.Count > i)
                  {
                     childSymbol.Size = CenterSizes[i];
                  }
                  else
                  {
                     CenterSizes.Add(childSymbol.Size);
                  }

                  if (PlayerNumbers == null || !PlayerNumbers.Any())
                  {
                     PlayerNumbers = new ObservableCollection<string>();
                  }

                  if (PlayerNumbers.Count > i)
                  {
                     childSymbol.PlayerNumber = PlayerNumbers[i];
                  }
                  else
                  {
                     PlayerNumbers.Add(childSymbol.PlayerNumber);
                  }

                  if (PlayerNames == null || !PlayerNames.Any())
                  {
                     PlayerNames = new ObservableCollection<string>();
                  }

                  if (PlayerNames.Count > i)
                  {
                     childSymbol.Text = PlayerNames[i];
                  }
                  else
                  {
                     PlayerNames.Add(childSymbol.Text);
                  }
               }
            }

            var playerSymbol = Children.ElementAt(i) as PlayerSymbol;
            // The transparent-background design clears both colors; otherwise the outline takes
            // Color and the fill takes BackgroundColor, which is why FillColor is never drawn.
            playerSymbol.Color = PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? SKColors.Transparent : Color;
            playerSymbol.FillColor = PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? SKColors.Transparent : BackgroundColor;
            playerSymbol.Position = Centers[i];
            // Name and number are applied only when the list has an entry at this index; otherwise
            // the child keeps its current value.
            if (PlayerNames != null && PlayerNames.Count > i) playerSymbol.Text = PlayerNames[i];
            playerSymbol.FontSize = FontSize;
            playerSymbol.PlayerDesign = PlayerDesign;
            playerSymbol.Pulsate = Pulsate;
            if (PlayerNumbers != null && PlayerNumbers.Count > i) playerSymbol.PlayerNumber = PlayerNumbers[i];

            // This sets the formation's own Size, not the child's, and depends only on the design,
            // so each pass writes the same value, e.g. 0.03 gives a Size of (0.06, 0.06).
            switch(PlayerDesign)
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

            // The child shares the formation's animation frame and is bound to this canvas before
            // it draws.
            playerSymbol.AnimationFrame = AnimationFrame;
            playerSymbol.SetDrawingCanvas(canvas);
            playerSymbol.Draw(canvas);
         }
      }

      /// <summary>
      /// A point hits the formation if any PlayerSymbol child contains it, or if it lies within
      /// Thickness of a segment joining neighbouring children's absolute positions. The first loop
      /// runs over a copied list, so changes to Children during hit testing cannot break its
      /// enumeration.
      /// </summary>
      public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
      {
         var children = Children.ToList();
         foreach (var child in children)
         {
            var playerSymbol = child as PlayerSymbol;
            if (playerSymbol != null)
            {
               if (playerSymbol.ContainsPoint(point)) return true;
            }
         }          
         for (int i = 0; i < Children.Count - 1; i++)
         {
            var nextInd = i + 1;
            var distance = DistanceFromPointToLine(Children[i].AbsolutePosition, Children[nextInd].AbsolutePosition, ConvertToAbsolutePoint(point));
            if (distance < Thickness) return true;
         }
         return false;
      }

      /// <summary>
      /// Writes a moved or resized child back to the same index in Centers and CenterSizes; in the
      /// view model each replacement triggers a write to the element. Children not in the list are
      /// ignored, and CenterSizes must be at least as long as Children.
      /// </summary>
      public override void OnChildUpdated(DrawingSymbol childSymbol)
      {
         var childIndex = Children.IndexOf(childSymbol);
         if (childIndex > -1)
         {
            var child = childSymbol as DrawingSymbol;
            Centers[childIndex] = child.Position;
            CenterSizes[childIndex] = child.Size;
         }
      }

      /// <summary>
      /// FillColor is never used when drawing, and BackgroundColor shows only for designs that
      /// PlayerSymbol reports as drawing a fill, since it becomes each child's fill color.
      /// </summary>
      public override bool IsColorPropertyDrawn(string propertyName)
      {
         switch (propertyName)
         {
            case "FillColor": return false;
            case "BackgroundColor": return PlayerSymbol.DesignDrawsFillColor(PlayerDesign);
            default: return true;
         }
      }

      public override void Draw(SKCanvas canvas)
      {
         // With no centers, or below with no view model, nothing is drawn.
         if (Centers == null || Centers.Count == 0)
         {
            return;
         }

         // The inverse of the pre-rotation matrix is kept for TransformationPosition; the canvas
         // is then rotated about the symbol's absolute position and that inverse is passed to both
         // steps, lines first so the circles cover the segment ends.
         TransformationMatrix = canvas.TotalMatrix.Invert();
         canvas.RotateDegrees((float)Rotation, (float)AbsolutePosition.X, (float)AbsolutePosition.Y);
         var matrix = canvas.TotalMatrix.Invert();

         if (ViewModel != null)
         {
            DrawLines(canvas, matrix, 0.08f);
            DrawCircles(canvas, matrix);
         }
      }
   }
}
