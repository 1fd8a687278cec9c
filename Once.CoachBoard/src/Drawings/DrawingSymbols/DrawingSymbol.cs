/*
 * Provides the base type for board symbols, which keep their geometry (position, size, rotation,
 * layer) as fractions of a canvas. Each value is read from and written to an attached view model
 * when there is one, and to the symbol's own fields otherwise. Pixel values are found by scaling
 * with the canvas size taken in SetDrawingCanvas or SetCanvasSize, or with the parent symbol's
 * canvas for children, so that size must be set before any conversion. A static factory reads a
 * stored DBDrawingElement's Type string, builds the matching view model (upgrading legacy player
 * and equipment types in place), and then builds the matching symbol subclass. Subclasses override
 * the empty Draw, ContainsPoint and update hooks, and can use the shadow and point-to-segment
 * distance helpers.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Drawings.Symbols.Enums;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static Once.CoachBoard.Drawings.DrawingSymbols.TextSymbol;
namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Base symbol. Geometry properties delegate to ViewModel when it is set and keep a local copy,
    /// so a symbol without a view model still keeps its position, size, rotation and layer.
    /// </summary>
    public class DrawingSymbol : SymbolAnimationBase, IDrawingSymbol
    {
        /// <summary>
        /// Backing store for ViewModel. Element, SymbolColor, SymbolFillColor and every
        /// view-model-backed geometry property read through it.
        /// </summary>
        private DrawingSymbolViewModelBase? viewModel;        
        /// <summary>
        /// Fallback relative size, used only while ViewModel is null. The Size setter also writes
        /// it when a view model exists.
        /// </summary>
        private SKPoint size;       
        private SKBitmap? backgroundImage;

        /// <summary>
        /// Canvas given to SetDrawingCanvas. It is kept alongside the size and inverse matrix taken
        /// from that canvas.
        /// </summary>
        public SKCanvas DrawingCanvas { get; set; }
        /// <summary>
        /// Pixel size used to scale relative coordinates. It comes from SetDrawingCanvas or
        /// SetCanvasSize and is ignored by the conversions whenever ParentSymbol is set.
        /// </summary>
        public SKPoint CanvasSize { get; set; }
        /// <summary>
        /// When set, ConvertToAbsolutePoint, ConvertToRelativePoint, CenterSymbol, FillCanvas and
        /// FitToCanvas scale against this parent's CanvasSize instead of this symbol's own.
        /// </summary>
        public DrawingSymbol? ParentSymbol { get; set; }

        public string Id { get; set; }
        public int Index { get; set; }
        public double Duration { get; set; }
        public float PulseRadius { get; set; }
        /// <summary>
        /// True when the element's "PlayerDesign" value equals the player-circle-animation symbol
        /// name. Otherwise only a symbol with no children can animate, and then only when its
        /// "Pulsate" value is non-empty. With no view model, both lookups give no value and the
        /// result is false.
        /// </summary>
        public virtual bool Animates
        {
            get
            {
                if (Element?.GetValueOrDefault<string>("PlayerDesign") == SymbolNames.PlayerCircleAnimation)
                    return true;
                if(Children.Count == 0)
                    return !string.IsNullOrEmpty(Element?.GetValueOrDefault<string>("Pulsate"));
                else
                    return false;
            }
        }
        public bool IsPlayerSymbol { get; set; }
        public bool IsEquipmentSymbol { get; set; }
        public bool IsBallSymbol { get; set; }
        public bool IsLineSymbol { get; set; }
        /// <summary>
        /// Public field read by DoesRequireMatrixTransform. Defaults to true, and subclasses or
        /// callers can clear it.
        /// </summary>
        public bool RequiresMatrixTransform = true;

        public bool IsAutoFontSize { get; set; } = true;
        /// <summary>
        /// Never null, because it is initialised here and has only a private setter. Its Count
        /// decides whether the "Pulsate" rule in Animates applies.
        /// </summary>
        public List<DrawingSymbol> Children { get; private set; } = new();

        public bool IsPlayerAreaSymbol {  get; set; } = false;

        public bool ApplicationTypeIsWeb { get; set; }

        /// <summary>
        /// Overridable flags; the base allows resizing and shows the selection box.
        /// </summary>
        public virtual bool IsResizable => true;
        public virtual bool ShowSelectionBox => true;
        
        /// <summary>
        /// Base answer is true for every property name. Subclasses override it to skip drawing some
        /// color properties.
        /// </summary>
        public virtual bool IsColorPropertyDrawn(string propertyName)
        {
            return true;
        }

        public virtual DrawingSymbolViewModelBase? ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
            }
        }

        /// <summary>
        /// Null whenever ViewModel is null, which callers such as Animates and MakeCopyViaDBElement
        /// rely on.
        /// </summary>
        public DBDrawingElement? Element => ViewModel?.Element;
      
        /// <summary>
        /// Relative size in fractions of the canvas, so (1,1) covers the whole canvas. The setter
        /// writes the view model first and then always writes the local field, so the two stay
        /// equal.
        /// </summary>
        public virtual SKPoint Size
        {
            get
            {
                if (ViewModel != null) return ViewModel.Size;
                return size;
            }
            set
            {
                ViewModel?.Size = value;
                size = value;
            }
        }
       
        public SKBitmap? BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
            set
            {
                backgroundImage = value;

            }
        }
       
        public bool DoesRequireMatrixTransform()
        {
            return RequiresMatrixTransform;
        }
        /// <summary>
        /// Size in pixels. For example, a relative size (0.5,0.25) on an 800x600 canvas reads as
        /// (400,150). Setting (400,150) stores (0.5,0.25) back through Size.
        /// </summary>
        public SKPoint AbsoluteSize
        {
            get
            {
                return ConvertToAbsolutePoint(Size);
            }
            set
            {
                Size = ConvertToRelativePoint(value);
            }
        }

        /// <summary>
        /// Width and Height are relative values taken from Size, not pixels.
        /// </summary>
        public virtual float Width => Size.X;
        public virtual float Height => Size.Y;

        /// <summary>
        /// Fallback relative position, kept in step with the view model by the setter below.
        /// </summary>
        private SKPoint position;
        public virtual SKPoint Position
        {
            get
            {
                if (ViewModel != null)
                    return ViewModel.Position;
                return position;
            }
            set
            {
                if(ViewModel != null)
                    ViewModel.Position = value;
                position = value;
            }
        }        
        /// <summary>
        /// Read-only pixel position. Relative (0.25,0.5) on an 800x600 canvas gives (200,300).
        /// </summary>
        public SKPoint AbsolutePosition
        {
            get
            {
                return ConvertToAbsolutePoint(Position);
            }
        }
                
        /// <summary>
        /// Fallback rotation, used only while ViewModel is null.
        /// </summary>
        private double rotation;        
        public virtual double Rotation
        {
            get
            {
                if (ViewModel != null) return ViewModel.Rotation;
                return rotation;
            }
            set
            {
                if (ViewModel != null)
                    ViewModel.Rotation = value;
                rotation = value;
            }
        }
        /// <summary>
        /// Draws the shadow first so the real path ends up on top. A clone of the paint gets the
        /// shadow color and a blur mask and is drawn shifted by offset on both axes. Save/Restore
        /// keeps that translation from affecting later drawing. The using blocks dispose of the
        /// cloned paint and mask filter before the main path is drawn with the caller's paint.
        /// </summary>
        protected static void DrawWithShadow(SKCanvas canvas, SKPath path, SKPaint paint, float offset, float blur, SKColor shadow)
        {
            using (SKPaint shadowPaint = paint.Clone())
            using (var maskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, blur))
            {
                shadowPaint.Color = shadow;
                shadowPaint.MaskFilter = maskFilter;

                canvas.Save();
                canvas.Translate(offset, offset);
                canvas.DrawPath(path, shadowPaint);
                canvas.Restore();
            }

            canvas.DrawPath(path, paint);
        }

        #region Converts
        /// <summary>
        /// Only a fully transparent color (alpha 0) counts. Any partly transparent color returns
        /// false.
        /// </summary>
        public bool IsColorTransparent(SKColor color)
        {
            return color.Alpha == 0;
        }
       

        /// <summary>
        /// Multiplies each relative component by the matching canvas dimension of the parent, or of
        /// this symbol when it has no parent. For example, (0.5,0.5) on a 1000x400 canvas gives
        /// (500,200).
        /// </summary>
        public SKPoint ConvertToAbsolutePoint(SKPoint relativePoint)
        {
            return new SKPoint(relativePoint.X * ((ParentSymbol!=null)?ParentSymbol.CanvasSize.X: CanvasSize.X), relativePoint.Y * ((ParentSymbol != null) ? ParentSymbol.CanvasSize.Y : CanvasSize.Y));
        }

        /// <summary>
        /// Inverse of ConvertToAbsolutePoint: divides by the same canvas dimensions. For example,
        /// (250,100) on a 1000x400 canvas gives (0.25,0.25). The canvas size must be non-zero on
        /// both axes for a finite result.
        /// </summary>
        public SKPoint ConvertToRelativePoint(SKPoint absolutePoint)
        {
            return new SKPoint(absolutePoint.X / ((ParentSymbol != null) ? ParentSymbol.CanvasSize.X : CanvasSize.X), absolutePoint.Y / ((ParentSymbol != null) ? ParentSymbol.CanvasSize.Y : CanvasSize.Y));
        }

        #endregion

        #region Color helpers methods
        /// <summary>
        /// Stored under the element key "Color". Reads give SKColor.Empty while there is no view
        /// model, and writes are dropped in that case.
        /// </summary>
        public SKColor SymbolColor
        {
            get
            {
                return ViewModel?.Element.GetColorOrDefault("Color") ?? SKColor.Empty;
            }
            set
            {
                ViewModel?.Element.SetColor("Color", value);
            }
        }
        /// <summary>
        /// Same pattern as SymbolColor, using the "FillColor" key.
        /// </summary>
        public SKColor SymbolFillColor
        {
            get
            {
                return ViewModel?.Element.GetColorOrDefault("FillColor") ?? SKColor.Empty;
            }
            set
            {
                ViewModel?.Element.SetColor("FillColor", value);
            }
        }
        #endregion

        /// <summary>
        /// Set by SetDrawingCanvas to the inverse of the canvas's total matrix, so it maps device
        /// coordinates back into the canvas's drawing coordinates.
        /// </summary>
        public SKMatrix TransformationMatrix { get; set; }
        /// <summary>
        /// Name/value bag managed by SetProperty and GetProperty, and copied by MakeCopy.
        /// </summary>
        public List<DrawingSymbolProperty> Properties { get; set; }

        public int AnimationIndex { get; set; }
        public int AnimationFrame { get; set; }
        /// <summary>
        /// Fallback layer; -1 until it is assigned or a view model supplies one.
        /// </summary>
        double layer = -1;
        public virtual double Layer
        {
            get
            {
                if (ViewModel != null) return ViewModel.Layer;
                return layer;
            }
            set
            {
                if (ViewModel != null)
                    ViewModel.Layer = value;
                layer = value;
            }
        }
        public virtual int IntroAnimationFramesDuration { get; set; }

        /// <summary>
        /// Empty hook in the base class, for subclasses that keep their own frame counter.
        /// </summary>
        public virtual void SetPrivateAnimationFrame(int frameIndex)
        {

        }

        public virtual int GetInternalAnimationIndex()
        {
            return AnimationIndex;
        }
        /// <summary>
        /// Keeps the frame within a 120-frame cycle. For example, 245 stores 5 and 120 stores 0. A
        /// negative index keeps its sign under C#'s % operator.
        /// </summary>
        public virtual void SetAnimationFrame(int frameIndex)
        {
            AnimationFrame = frameIndex % 120;
        }

        public int GetAnimationFrame()
        {
            return AnimationFrame;
        }

        public virtual void SetCurrentAnimationIndex(int index)
        {
            AnimationIndex = index;
        }

        public virtual bool AspectRatioLocked { get; set; }
        /// <summary>
        /// Get-only and never assigned here, so it is 0 unless a subclass overrides it.
        /// </summary>
        public virtual float AspectRatio { get; }

        /// <summary>
        /// Only the property list is created here. CanvasSize, ViewModel and the other state stay
        /// at their defaults until they are set.
        /// </summary>
        public DrawingSymbol()
        {
            Properties = new List<DrawingSymbolProperty>();
        }

        /// <summary>
        /// Captures the canvas, the inverse of its current total matrix, and the size of its device
        /// clip bounds. Call it before any relative/absolute conversion on this symbol. The size is
        /// taken from the clip bounds, so a clipped canvas reports the clip size, not the full
        /// surface size.
        /// </summary>
        public void SetDrawingCanvas(SKCanvas canvas)
        {
            DrawingCanvas = canvas;
            TransformationMatrix = canvas.TotalMatrix.Invert();         
            CanvasSize = new SKPoint(canvas.DeviceClipBounds.Width, (float)canvas.DeviceClipBounds.Height);            
        }

        /// <summary>
        /// Updates the first property with a matching name, or adds a new one. Using only this
        /// method keeps names unique in Properties.
        /// </summary>
        public void SetProperty(string propertyName, object value)
        {
            DrawingSymbolProperty? existingProperty = Properties.FirstOrDefault(a => a.Name == propertyName);
            if (existingProperty != null)
            {
                existingProperty.Value = value;
                return;
            }
            DrawingSymbolProperty property = new DrawingSymbolProperty(propertyName, value);
            Properties.Add(property);
        }

        /// <summary>
        /// Returns the first property with an exactly matching name, or null when there is none.
        /// </summary>
        public DrawingSymbolProperty? GetProperty(string propertyName)
        {
            return Properties.FirstOrDefault(a => a.Name == propertyName);

        }

        /// <summary>
        /// Sets Position to the relative centre. Half the canvas size converted back is (0.5,0.5)
        /// on any canvas that is non-zero on both axes.
        /// </summary>
        public virtual void CenterSymbol()
        {
            SKPoint parentCanvasSize = (ParentSymbol != null) ? ParentSymbol.CanvasSize : CanvasSize;
            Position = ConvertToRelativePoint(new SKPoint(parentCanvasSize.X / 2.0f, parentCanvasSize.Y / 2.0f));
        }
        /// <summary>
        /// Centers first, then makes the pixel size equal to the canvas size, which is relative
        /// size (1,1). The resize is skipped when that canvas size is (0,0), but centering has
        /// already run.
        /// </summary>
        public virtual void FillCanvas()
        {
            CenterSymbol();
            SKPoint parentCanvasSize = (ParentSymbol != null) ? ParentSymbol.CanvasSize : CanvasSize;
            if (parentCanvasSize != SKPoint.Empty)
            {
                AbsoluteSize = parentCanvasSize;
            }
        }
        /// <summary>
        /// Centers the symbol, then scales it as large as it can go inside the canvas while keeping
        /// its own aspect ratio. The branch chooses which side limits the size. Example: canvas
        /// 1000x500 (ratio 2) and symbol 200x200 (ratio 1) take the first branch, giving 500x500.
        /// Canvas 500x1000 (ratio 0.5) and symbol 400x200 (ratio 2) take the second branch, giving
        /// 500x250.
        /// </summary>
        public virtual void FitToCanvas()
        {
            CenterSymbol();
            SKPoint parentCanvasSize = (ParentSymbol != null) ? ParentSymbol.CanvasSize : CanvasSize;
            float canvasAspectRatio = parentCanvasSize.X / parentCanvasSize.Y;
            float symbolAspectRatio = AbsoluteSize.X / AbsoluteSize.Y;

            float widthModified;
            float heightModified;

            if (canvasAspectRatio > symbolAspectRatio)
            {             
                // The canvas is relatively wider than the symbol, so height is the limit: match
                // the canvas height and scale the width by the same factor.
                heightModified = parentCanvasSize.Y;  
                widthModified = AbsoluteSize.X * (parentCanvasSize.Y / AbsoluteSize.Y);  
            }
            else
            {
                // podudaraj širinu
                widthModified = parentCanvasSize.X;  
                // Width is the limit here: match the canvas width and scale the height by the same
                // factor.
                heightModified = AbsoluteSize.Y * (parentCanvasSize.X / AbsoluteSize.X);  
            }

            AbsoluteSize = new SKPoint(widthModified, heightModified);
        }
        /// <summary>
        /// Typed access to the view model. Returns null both when there is no view model and when
        /// it is of another type.
        /// </summary>
        public T? GetViewModel<T>() where T : DrawingSymbolViewModelBase
        {
            return ViewModel as T;
        }

        public void SetViewModel(DrawingSymbolViewModelBase viewModel)
        {
            ViewModel = viewModel;
        }
       
        /// <summary>
        /// Creates a new instance of this symbol's runtime type by passing null as the single
        /// constructor argument, so that type needs a constructor taking one argument that accepts
        /// null. Then it copies name/value pairs into new property objects, from the given list if
        /// one is passed, otherwise from this symbol's own list.
        /// </summary>
        public DrawingSymbol? MakeCopy(List<DrawingSymbolProperty>? properties = null)
        {
            DrawingSymbol? symbolCopy = Activator.CreateInstance(GetType(), new object?[] { null }) as DrawingSymbol;
            List<DrawingSymbolProperty> propertiesToCopy = Properties;
            if (properties != null)
                propertiesToCopy = properties;

            foreach (DrawingSymbolProperty prop in propertiesToCopy)
            {
                DrawingSymbolProperty newProp = new DrawingSymbolProperty(prop.Name, prop.Value);
                // The constructor may already have added a property with this name. In that case
                // its value is overwritten instead of a second entry being added.
                if (symbolCopy.GetProperty(newProp.Name) == null)
                    symbolCopy.Properties.Add(newProp);
                else
                    symbolCopy.SetProperty(newProp.Name, newProp.Value);
            }
            return symbolCopy;
        }

        /// <summary>
        /// Empty hooks; the base symbol does nothing on these calls.
        /// </summary>
        public virtual void UpdatePosition(SKPoint position) { }
        public virtual void UpdateSize(SKPoint size) { }
        public virtual void Reset() { }

        public virtual void OnChildUpdated(DrawingSymbol childSymbol) { }

        public virtual void Draw(SKCanvas canvas) { }
        /// <summary>
        /// The base reports no hit for any point. Subclasses supply the actual hit test.
        /// </summary>
        public virtual bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false) { return false; }

        public virtual void Refresh() { }
        /// <summary>
        /// Sets only the size used for conversions. Unlike SetDrawingCanvas, it leaves
        /// DrawingCanvas and TransformationMatrix unchanged.
        /// </summary>
        public void SetCanvasSize(SKPoint size)
        {
            CanvasSize = size;
           
        }
      
        /// <summary>
        /// Width divided by height, for example 1920x1080 gives about 1.78. Returns 0 instead of
        /// dividing when either dimension is zero.
        /// </summary>
        public float GetCanvasAspectRatio()
        {
           
            if (CanvasSize.X == 0 || CanvasSize.Y == 0) return 0;
            return CanvasSize.X / CanvasSize.Y;
        }
        /// <summary>
        /// SetAbsoluteSize takes pixels and converts them through AbsoluteSize. SetRelativeSize
        /// takes canvas fractions and stores them directly.
        /// </summary>
        public void SetAbsoluteSize(SKPoint size)
        {
            AbsoluteSize = size;
        }
        public void SetRelativeSize(SKPoint size)
        {
            Size = size;
        }
        #region Convert methods

        /// <summary>
        /// Clones the stored element and rebuilds a symbol from the clone, so the copy gets its own
        /// element and view model. Returns null when the symbol, its element, or a clone of type
        /// DBDrawingElement is missing. Any legacy-type rewrite during the rebuild changes the
        /// clone, not the source element.
        /// </summary>
        public static DrawingSymbol? MakeCopyViaDBElement(DrawingSymbol symbol)
        {
            DBDrawingElement? clonedElement = symbol?.Element?.Clone() as DBDrawingElement;
            if (clonedElement == null) return null;
            return DBDrawingElement2DrawingSymbol(clonedElement);
        }
        /// <summary>
        /// Picks the symbol class from the view model's runtime type. The `is` tests run top to
        /// bottom and the first match wins, so a view model type that derives from one tested
        /// earlier would map to the earlier symbol; an entry for a derived view model must come
        /// before its base. Any view model not listed throws.
        /// </summary>
        public static DrawingSymbol DrawingSymbolViewModelBase2IDrawingSymbol(DrawingSymbolViewModelBase vm)
        {
            #region Switch Cases

            if (vm is LineSymbolViewModel)
                return new LineSymbol(vm);
            else if (vm is DashedLineSymbolViewModel)
                return new DashedLineSymbol(vm);

            else if (vm is LineArrowSymbolViewModel)
                return new LineArrowSymbol(vm);
            else if (vm is DashedLineArrowSymbolViewModel)
                return new DashedLineArrowSymbol(vm);

            else if (vm is PickAndRollSymbolViewModel)
                return new PickAndRollSymbol(vm);
            else if (vm is DashedPickAndRollSymbolViewModel)
                return new DashedPickAndRollSymbol(vm);

            else if (vm is CurvedLineArrowSymbolViewModel)
                return new CurvedLineArrowSymbol(vm);
            else if (vm is FreehandSymbolViewModel)
                return new FreehandSymbol(vm);

            else if (vm is DoubleLineArrowSymbolViewModel)
                return new DoubleLineArrowSymbol(vm);
            else if (vm is DoubleDashedLineArrowSymbolViewModel)
                return new DoubleDashedLineArrowSymbol(vm);
            else if (vm is SemicircleLineSymbolViewModel)
                return new SemicircleLineSymbol(vm);
            else if (vm is PolygonSymbolViewModel)
                return new PolygonSymbol(vm);

            else if (vm is CircleSymbolViewModel)
                return new CircleSymbol(vm);
            else if (vm is DashedCircleSymbolViewModel)
                return new DashedCircleSymbol(vm);

            else if (vm is EllipseSymbolViewModel)
                return new EllipseSymbol(vm);
            else if (vm is DashedEllipseSymbolViewModel)
                return new DashedEllipseSymbol(vm);

            else if (vm is RectangleSymbolViewModel)
                return new RectangleSymbol(vm);
            else if (vm is DashedRectangleSymbolViewModel)
                return new DashedRectangleSymbol(vm);
            else if (vm is PlayerSymbolViewModel)
                return new PlayerSymbol(vm);

            else if (vm is EquipmentSymbolViewModel)
                return new EquipmentSymbol(vm);
            else if (vm is PlayerAreaSymbolViewModel)
                return new PlayerAreaSymbol(vm);
            else if (vm is PlayerFormationSymbolViewModel)
                return new PlayerFormationSymbol(vm);

            else if (vm is PlayerCrossSymbolViewModel)
                return new PlayerCrossSymbol(vm);
            else if (vm is DashedPlayerCrossSymbolViewModel)
                return new DashedPlayerCrossSymbol(vm);

            else if (vm is RoundedLineArrowSymbolViewModel)
                return new RoundedLineArrowSymbol(vm);
            else if (vm is DashedRoundedLineArrowSymbolViewModel)
                return new DashedRoundedLineArrowSymbol(vm);
            else if (vm is DashedRoundedLineSymbolViewModel)
                return new DashedRoundedLineSymbol(vm);

            else if (vm is TextSymbolViewModel)
                return new TextSymbol(vm);

            else if (vm is PlayerWithNumberAndTextSymbolViewModel)
                return new PlayerWithNumberAndTextSymbol(vm);
            else if (vm is PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel)
                return new PlayerWithNumberAndTextWithoutTextBackgroundSymbol(vm);
            else if (vm is PlayerWithOnlyTextSymbolViewModel)
                return new PlayerWithOnlyTextSymbol(vm);
            else if (vm is PlayerWithOnlyNumberSymbolViewModel)
                return new PlayerWithOnlyNumberSymbol(vm);
            else if (vm is PlayerWithOnlyNumberAndArrowSymbolViewModel)
                return new PlayerWithOnlyNumberAndArrowSymbol(vm);
            else if (vm is PlayerWithSleevesSymbolViewModel)
                return new PlayerWithSleevesSymbol(vm);
            else if (vm is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel)
                return new PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol(vm);
            else if (vm is PlayerWithOnlyNumberAndCircleShineSymbolViewModel)
                return new PlayerWithOnlyNumberAndCircleShineSymbol(vm);
            else if (vm is PlayerWithOnlyNumberWithinSquareSymbolViewModel)
                return new PlayerWithOnlyNumberWithinSquareSymbol(vm);
            else if (vm is PlayerWithOnlyNumberWithinTriangleSymbolViewModel)
                return new PlayerWithOnlyNumberWithinTriangleSymbol(vm);
            else if (vm is PlayerWithJerseySymbolViewModel)
                return new PlayerWithJerseySymbol(vm);
            else if (vm is PlayerWithJerseyAndTextSymbolViewModel)
                return new PlayerWithJerseyAndTextSymbol(vm);
            else if (vm is PlayerCircleAnimationSymbolViewModel)
                return new PlayerCircleAnimationSymbol(vm);
            else if (vm is ImageSymbolViewModel)
                return new ImageSymbol(vm);
            else if (vm is PolylineSymbolViewModel)
                return new PolylineSymbol(vm);

            else
                throw new Exception("Not Implemented !!!!!!!");

            #endregion
        }

        /// <summary>
        /// Two-step conversion: the element's Type string picks the view model, and that view
        /// model's type picks the symbol class.
        /// </summary>
        public static DrawingSymbol DBDrawingElement2DrawingSymbol(DBDrawingElement e)
        {
            return DrawingSymbolViewModelBase2IDrawingSymbol(CreateDrawingElementViewModel(e));
        }
        /// <summary>
        /// Chooses the view model from element.Type. Current type names map one to one. Legacy
        /// player and equipment names are rewritten in place on the passed element, so that element
        /// then holds the current type name. An unknown type throws NotImplementedException.
        /// </summary>
        public static DrawingSymbolViewModelBase CreateDrawingElementViewModel(DBDrawingElement element)
        {
            #region Switch cases

            switch (element.Type)
            {
                case SymbolNames.LineSymbol:
                    return new LineSymbolViewModel(element);
                case SymbolNames.DashedLineSymbol:
                    return new DashedLineSymbolViewModel(element);

                case SymbolNames.LineArrowSymbol:
                    return new LineArrowSymbolViewModel(element);
                case SymbolNames.DashedLineArrowSymbol:
                    return new DashedLineArrowSymbolViewModel(element);

                case SymbolNames.PickAndRollSymbol:
                    return new PickAndRollSymbolViewModel(element);
                case SymbolNames.DashedPickAndRollSymbol:
                    return new DashedPickAndRollSymbolViewModel(element);

                case SymbolNames.CurvedLineArrowSymbol:
                    return new CurvedLineArrowSymbolViewModel(element);
                case SymbolNames.FreehandSymbol:
                    return new FreehandSymbolViewModel(element);

                case SymbolNames.DoubleLineArrowSymbol:
                    return new DoubleLineArrowSymbolViewModel(element);
                case SymbolNames.DoubleDashedLineArrowSymbol:
                    return new DoubleDashedLineArrowSymbolViewModel(element);
                case SymbolNames.SemicircleLineSymbol:
                    return new SemicircleLineSymbolViewModel(element);
                case SymbolNames.PolygonSymbol:
                    return new PolygonSymbolViewModel(element);

                case SymbolNames.CircleSymbol:
                    return new CircleSymbolViewModel(element);
                case SymbolNames.DashedCircleSymbol:
                    return new DashedCircleSymbolViewModel(element);

                case SymbolNames.EllipseSymbol:
                    return new EllipseSymbolViewModel(element);
                case SymbolNames.DashedEllipseSymbol:
                    return new DashedEllipseSymbolViewModel(element);

                case SymbolNames.RectangleSymbol:
                    return new RectangleSymbolViewModel(element);
                case SymbolNames.DashedRectangleSymbol:
                    return new DashedRectangleSymbolViewModel(element);
                case SymbolNames.PlayerSymbol:
                    return new PlayerSymbolViewModel(element);

                case SymbolNames.EquipmentSymbol:
                    return new EquipmentSymbolViewModel(element);
                case SymbolNames.PlayerCrossSymbol:
                    return new PlayerCrossSymbolViewModel(element);
                case SymbolNames.DashedPlayerCrossSymbol:
                    return new DashedPlayerCrossSymbolViewModel(element);

                case SymbolNames.RoundedLineArrowSymbol:
                    return new RoundedLineArrowSymbolViewModel(element);
                case SymbolNames.DashedRoundedLineArrowSymbol:
                    return new DashedRoundedLineArrowSymbolViewModel(element);
                case SymbolNames.DashedRoundedLineSymbol:
                    return new DashedRoundedLineSymbolViewModel(element);

                case SymbolNames.TextSymbol:
                    return new TextSymbolViewModel(element);

                case SymbolNames.PlayerWithNumberAndTextSymbol:
                    return new PlayerWithNumberAndTextSymbolViewModel(element);
                case SymbolNames.PlayerWithNumberAndTextWithoutTextBackgroundSymbol:
                    return new PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyTextSymbol:
                    return new PlayerWithOnlyTextSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberSymbol:
                    return new PlayerWithOnlyNumberSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberWithinSquareSymbol:
                    return new PlayerWithOnlyNumberWithinSquareSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberWithinTriangleSymbol:
                    return new PlayerWithOnlyNumberWithinTriangleSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberAndArrowSymbol:
                    return new PlayerWithOnlyNumberAndArrowSymbolViewModel(element);
                case SymbolNames.PlayerWithSleevesSymbol:
                    return new PlayerWithSleevesSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberAndCircleShineSymbol:
                    return new PlayerWithOnlyNumberAndCircleShineSymbolViewModel(element);
                case SymbolNames.PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol:
                    return new PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel(element);
                case SymbolNames.PlayerCircleAnimationSymbol:
                    return new PlayerCircleAnimationSymbolViewModel(element);
                case SymbolNames.PlayerWithJerseySymbol:
                    return new PlayerWithJerseySymbolViewModel(element);
                case SymbolNames.PlayerWithJerseyAndTextSymbol:
                    return new PlayerWithJerseyAndTextSymbolViewModel(element);
                case SymbolNames.ImageSymbol:
                    return new ImageSymbolViewModel(element);
                case SymbolNames.PlayerAreaSymbol:
                    return new PlayerAreaSymbolViewModel(element);
                case SymbolNames.PlayerFormationSymbol:
                    return new PlayerFormationSymbolViewModel(element);
                case SymbolNames.PolylineSymbol:
                    return new PolylineSymbolViewModel(element);
                //Old
                case SymbolNames.Player1Team1Symbol:
                case SymbolNames.Player1Team2Symbol:
                case SymbolNames.Player2Team1Symbol:
                case SymbolNames.Player2Team2Symbol:
                case SymbolNames.Player3Team1Symbol:
                case SymbolNames.Player3Team2Symbol:
                case SymbolNames.Player4Team1Symbol:
                case SymbolNames.Player4Team2Symbol:
                case SymbolNames.Player5Team1Symbol:
                case SymbolNames.Player5Team2Symbol:
                case SymbolNames.Player6Team1Symbol:
                case SymbolNames.Player6Team2Symbol:
                case SymbolNames.Player7Team1Symbol:
                case SymbolNames.Player7Team2Symbol:
                case SymbolNames.Player8Team1Symbol:
                case SymbolNames.Player8Team2Symbol:
                case SymbolNames.Player9Team1Symbol:
                case SymbolNames.Player9Team2Symbol:
                case SymbolNames.Player10Team1Symbol:
                case SymbolNames.Player11Team1Symbol:
                case SymbolNames.Player10Team2Symbol:
                case SymbolNames.Player11Team2Symbol:
                case SymbolNames.EmptyCircleTeam1Symbol:
                case SymbolNames.EmptyCircleTeam2Symbol:
                    // All of these legacy player and empty-circle types become the generic player
                    // symbol. The element's Type is overwritten before the view model is built
                    // from it.
                    element.Type = SymbolNames.PlayerSymbol;
                    return new PlayerSymbolViewModel(element);
                case SymbolNames.ConeSymbol:
                case SymbolNames.RedEllipseSymbol:
                case SymbolNames.CIconBlackSymbol:
                case SymbolNames.CIconBrownSymbol:
                case SymbolNames.YellowGoalSymbol:
                case SymbolNames.TennisBallSymbol:
                case SymbolNames.HockeyBallSymbol:
                case SymbolNames.YellowConeSymbol:
                case SymbolNames.YellowFlagSymbol:
                case SymbolNames.WhiteStickSymbol:
                case SymbolNames.HockeyPackSymbol:
                case SymbolNames.SmallGoalSymbol:
                case SymbolNames.BlackGridSymbol:
                case SymbolNames.WhiteGoalSymbol:
                case SymbolNames.BlackGoalSymbol:
                case SymbolNames.RightGoalSymbol:
                case SymbolNames.YellowManSymbol:
                case SymbolNames.TrampolinSymbol:
                case SymbolNames.RedLadderSymbol:
                case SymbolNames.WhiteFlagSymbol:
                case SymbolNames.RugbyBallSymbol:
                case SymbolNames.SoccerBallBlackSymbol:
                case SymbolNames.RedObstacleSymbol:
                case SymbolNames.BlueEllipseSymbol:
                case SymbolNames.CIconYellowSymbol:
                case SymbolNames.YellowStickSymbol:
                case SymbolNames.WhiteCircleSymbol:
                case SymbolNames.BlackYellowLadderSymbol:
                case SymbolNames.BlueConeSymbol:
                case SymbolNames.RedStickSymbol:
                case SymbolNames.LeftGoalSymbol:
                case SymbolNames.BrownObstacleVerticalSymbol:
                case SymbolNames.WhiteObstacleCompleteSymbol:
                case SymbolNames.WhiteGoalVerticalViewSymbol:
                case SymbolNames.BlackGoalVerticalViewSymbol:
                case SymbolNames.SoccerBallBlueSymbol:
                case SymbolNames.YellowObstacleSymbol:
                case SymbolNames.StairsVerticalSymbol:
                case SymbolNames.VolleyballBallSymbol:
                case SymbolNames.BlackRedLadderSymbol:
                case SymbolNames.BlackRightGoalSymbol:
                case SymbolNames.WhiteSmallGoalSymbol:
                case SymbolNames.BasketballBallSymbol:
                case SymbolNames.RedFlagSymbol:
                case SymbolNames.BigGoalSymbol:
                case SymbolNames.RedConeSymbol:
                case SymbolNames.WeightSymbol:
                case SymbolNames.BlueObstacleSymbol:
                case SymbolNames.YellowLadderSymbol:
                case SymbolNames.BlackLeftGoalSymbol:
                case SymbolNames.SoccerBallRedSymbol:
                case SymbolNames.YellowEllipseSymbol:
                case SymbolNames.BrownObstacleSymbol:
                case SymbolNames.WhiteObstacleSymbol:
                case SymbolNames.HandballBall1Symbol:
                case SymbolNames.HandballBall2Symbol:
                case SymbolNames.WhiteGoalTopViewSymbol:
                case SymbolNames.StairsHorizontalSymbol:
                case SymbolNames.ObstacleVerticalSymbol:
                case SymbolNames.PlayerOnTheBoardSymbol:
                case SymbolNames.YellowObstacleCompleteSymbol:
                case SymbolNames.BrownObstacleHorizontalSymbol:
                case SymbolNames.ObstacleHorizontalSymbol:
                case SymbolNames.AmericanFootballBallSymbol:
                case SymbolNames.RedObstacleCompleteSymbol:
                case SymbolNames.WhiteGoalLeftToRightViewSymbol:
                case SymbolNames.WhiteGoalRightToLeftViewSymbol:
                case SymbolNames.BlackGoalLeftToRightViewSymbol:
                case SymbolNames.BlackGoalRightToLeftViewSymbol:
                case SymbolNames.MatSymbol:
                    // The equipment name has to be derived before element.Type is overwritten,
                    // because GetEquipmentName looks at the legacy type name. Reversing these two
                    // steps would always give an empty name.
                    var tmp = new EquipmentSymbolViewModel(element);
                    tmp.EquipmentName = GetEquipmentName(element.Type);
                    element.Type = SymbolNames.EquipmentSymbol;
                    return tmp;
                default:
                    throw new NotImplementedException();
            }
            #endregion
        }

        /// <summary>
        /// Maps a legacy equipment type name to the name stored in EquipmentName. Some legacy types
        /// share one name. A type with no case here gives an empty string, so each legacy equipment
        /// case in CreateDrawingElementViewModel needs a matching entry to keep its name.
        /// </summary>
        internal static string GetEquipmentName(string oldType)
        {

            string newType = string.Empty;
            switch (oldType)
            {
                case SymbolNames.SoccerBallBlackSymbol:
                    newType = "soccerBall-black";
                    break;
                case SymbolNames.SoccerBallBlueSymbol:
                    newType = "soccerBall-blue";
                    break;
                case SymbolNames.SoccerBallRedSymbol:
                    newType = "soccerBall-red";
                    break;
                case SymbolNames.ConeSymbol:
                    newType = "cone";
                    break;
                case SymbolNames.RedObstacleCompleteSymbol:
                    newType = "redObstacleComplete";
                    break;
                case SymbolNames.RedFlagSymbol:
                    newType = "redFlag";
                    break;
                case SymbolNames.BlueObstacleSymbol:
                    newType = "blueObstacle";
                    break;
                case SymbolNames.RedObstacleSymbol:
                    newType = "redObstacle";
                    break;
                case SymbolNames.YellowObstacleSymbol:
                    newType = "yellowObstacle";
                    break;
                case SymbolNames.BlueEllipseSymbol:
                    newType = "blueEllipse";
                    break;
                case SymbolNames.RedEllipseSymbol:
                    newType = "redEllipse";
                    break;
                case SymbolNames.YellowEllipseSymbol:
                    newType = "yellowEllipse";
                    break;
                case SymbolNames.BigGoalSymbol:
                    newType = "redGoal";
                    break;
                case SymbolNames.SmallGoalSymbol:
                    newType = "redGoal";
                    break;
                case SymbolNames.YellowManSymbol:
                    newType = "yellowMan";
                    break;
                case SymbolNames.WhiteGoalTopViewSymbol:
                    newType = "whiteGoalTopView";
                    break;
                case SymbolNames.WhiteGoalLeftToRightViewSymbol:
                    newType = "whiteGoalLeftToRightView";
                    break;
                case SymbolNames.WhiteGoalRightToLeftViewSymbol:
                    newType = "whiteGoalRightToLeftView";
                    break;
                case SymbolNames.CIconBlackSymbol:
                    newType = "cIconBlack";
                    break;
                case SymbolNames.CIconBrownSymbol:
                    newType = "cIconBrown";
                    break;
                case SymbolNames.CIconYellowSymbol:
                    newType = "cIconYellow";
                    break;
                case SymbolNames.StairsHorizontalSymbol:
                    newType = "stairs-horizontal";
                    break;
                case SymbolNames.StairsVerticalSymbol:
                    newType = "stairs-vertical";
                    break;
                case SymbolNames.MatSymbol:
                    newType = "mat";
                    break;
                case SymbolNames.BrownObstacleHorizontalSymbol:
                    newType = "brownObstacleHorizontal";
                    break;
                case SymbolNames.BrownObstacleVerticalSymbol:
                    newType = "brownObstacleVertical";
                    break;
                case SymbolNames.YellowGoalSymbol:
                    newType = "yellowGoal";
                    break;
                case SymbolNames.ObstacleHorizontalSymbol:
                    newType = "obstacleHorizontal";
                    break;
                case SymbolNames.ObstacleVerticalSymbol:
                    newType = "obstacleVertical";
                    break;
                case SymbolNames.TrampolinSymbol:
                    newType = "trampolin";
                    break;
                case SymbolNames.BlackGridSymbol:
                    newType = "blackGrid";
                    break;
                case SymbolNames.WeightSymbol:
                    newType = "weight";
                    break;
                case SymbolNames.BrownObstacleSymbol:
                    newType = "brownObstacle";
                    break;
                case SymbolNames.TennisBallSymbol:
                    newType = "tennisBall";
                    break;
                case SymbolNames.VolleyballBallSymbol:
                    newType = "volleyballBall";
                    break;
                case SymbolNames.PlayerOnTheBoardSymbol:
                    newType = "playerOnTheBoard";
                    break;
                case SymbolNames.BlueConeSymbol:
                    newType = "football-cone-blue";
                    break;
                case SymbolNames.RedConeSymbol:
                    newType = "football-cone-red";
                    break;
                case SymbolNames.YellowConeSymbol:
                    newType = "football-cone-yellow";
                    break;
                case SymbolNames.YellowObstacleCompleteSymbol:
                    newType = "yellow-obstacle";
                    break;
                case SymbolNames.YellowFlagSymbol:
                    newType = "yellow-flag";
                    break;
                case SymbolNames.YellowStickSymbol:
                    newType = "yellow-stick";
                    break;
                case SymbolNames.RedStickSymbol:
                    newType = "red-stick";
                    break;
                case SymbolNames.BlackRedLadderSymbol:
                    newType = "ljestve-crno-crvene";
                    break;
                case SymbolNames.BlackYellowLadderSymbol:
                    newType = "ljestve-crno-zute";
                    break;
                case SymbolNames.RedLadderSymbol:
                    newType = "ljestve-crvene";
                    break;
                case SymbolNames.YellowLadderSymbol:
                    newType = "ljestve-zute";
                    break;
                case SymbolNames.WhiteObstacleSymbol:
                    newType = "white-obstacle-small";
                    break;
                case SymbolNames.WhiteCircleSymbol:
                    newType = "white-circle";
                    break;
                case SymbolNames.WhiteObstacleCompleteSymbol:
                    newType = "white-obstacle";
                    break;
                case SymbolNames.WhiteFlagSymbol:
                    newType = "white-flag";
                    break;
                case SymbolNames.WhiteGoalSymbol:
                    newType = "white-goal";
                    break;
                case SymbolNames.WhiteSmallGoalSymbol:
                    newType = "white-goal-smaller";
                    break;
                case SymbolNames.WhiteStickSymbol:
                    newType = "white-stick";
                    break;
                case SymbolNames.BasketballBallSymbol:
                    newType = "basketball_ball";
                    break;
                case SymbolNames.HandballBall1Symbol:
                    newType = "handball_ball";
                    break;
                case SymbolNames.HandballBall2Symbol:
                    newType = "handball_ball2";
                    break;
                case SymbolNames.HockeyPackSymbol:
                    newType = "hockey-pack2";
                    break;
                case SymbolNames.AmericanFootballBallSymbol:
                    newType = "american_fotball_ball";
                    break;
                case SymbolNames.RugbyBallSymbol:
                    newType = "rugby-ball";
                    break;
                case SymbolNames.HockeyBallSymbol:
                    newType = "hockeyBall";
                    break;
                case SymbolNames.WhiteGoalVerticalViewSymbol:
                    newType = "whiteGoalVerticalView";
                    break;
                case SymbolNames.LeftGoalSymbol:
                    newType = "leftGoal";
                    break;
                case SymbolNames.RightGoalSymbol:
                    newType = "rightGoal";
                    break;
                case SymbolNames.BlackGoalSymbol:
                    newType = "black-goal";
                    break;
                case SymbolNames.BlackLeftGoalSymbol:
                    newType = "blackleftGoal";
                    break;
                case SymbolNames.BlackRightGoalSymbol:
                    newType = "blackRightGoal";
                    break;
                case SymbolNames.BlackGoalLeftToRightViewSymbol:
                    newType = "blackGoalLeftToRightView";
                    break;
                case SymbolNames.BlackGoalRightToLeftViewSymbol:
                    newType = "blackGoalRightToLeftView";
                    break;
                case SymbolNames.BlackGoalVerticalViewSymbol:
                    newType = "BlackGoalVerticalView";
                    break;
                default:
                    newType = string.Empty;
                    break;
            }
            return newType;
        }

        /// <summary>
        /// Shortest distance from point E to the segment A–B, not to the infinite line. The two dot
        /// products show whether E lies past B or before A; in either case the distance to that
        /// endpoint is used. Otherwise the perpendicular distance is used.
        /// </summary>
        protected static double DistanceFromPointToLine(SKPoint A, SKPoint B, SKPoint E)
        {
            SKPoint AB = new SKPoint() { X = B.X - A.X, Y = B.Y - A.Y };
            SKPoint BE = new SKPoint() { X = E.X - B.X, Y = E.Y - B.Y };
            SKPoint AE = new SKPoint() { X = E.X - A.X, Y = E.Y - A.Y };

            var AB_BE = AB.X * BE.X + AB.Y * BE.Y;
            var AB_AE = AB.X * AE.X + AB.Y * AE.Y;

            double distance = 0;

            // AB·BE > 0 means E is beyond B. For example, A(0,0), B(10,0), E(13,4): BE=(3,4) and
            // AB·BE=30, so the distance is |BE| = 5.
            if (AB_BE > 0.0) distance = Math.Sqrt(Math.Pow(E.X - B.X, 2) + Math.Pow(E.Y - B.Y, 2));
            else if (AB_AE < 0.0) distance = Math.Sqrt(Math.Pow(E.X - A.X, 2) + Math.Pow(E.Y - A.Y, 2));
            else
            {
                var x1 = AB.X;
                var y1 = AB.Y;
                var x2 = AE.X;
                var y2 = AE.Y;

                // mod(cross(v1,v2)) / mod(v1)
                // where mod is the magnitude of the vector

                var mod = Math.Sqrt(x1 * x1 + y1 * y1);
                // The size of the cross product divided by the length of AB is the perpendicular
                // height. For example, A(0,0), B(10,0), E(5,3): both dot-product tests fail, the
                // cross product is 10*3-0*5=30, and 30/10 = 3.
                distance = (Math.Abs(x1 * y2 - y1 * x2) / mod);
            }
            return distance;
        }


        #endregion
    }
}
