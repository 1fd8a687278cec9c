/*
 * Draws a base64-encoded image as a rectangle centred on its position, optionally rotated, and
 * keeps its size, file path, content and aspect-ratio settings in an ImageSymbolViewModel whose
 * element holds the stored values. The constructor creates or attaches a view model, then copies
 * its values back through this class's setters, so assigning Base64Content decodes the bitmap that
 * Draw later renders. Draw rebuilds the outline on every call, and ContainsPoint tests against
 * that outline, so hit testing returns false until the first draw. FillCanvas, FitToCanvas and
 * InitFit resize against CanvasSize, while SetInitialSizeAndPosition derives a starting size from
 * the image's own pixel dimensions.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Rendering;
using Avalonia.Skia.Helpers;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class ImageSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "ImageSymbol";

    /// <summary>
    /// Rectangle of AbsoluteSize centred on the origin; rebuilt by CreateOutline on every Draw and
    /// read by ContainsPoint.
    /// </summary>
    private SKPath OutlinePath;
    /// <summary>
    /// Decoded image; stays null while no content is set or decoding yields nothing, and Draw and
    /// IsImageOutsideCanvas then treat the symbol as having nothing to show.
    /// </summary>
    private SKBitmap bitmap;

    private string imageFilepath = "";
    private string base64Content = "";
    private double lockedAspectRatio = 0;
    /// <summary>
    /// Share of the canvas an image may take in either dimension before InitFit shrinks it; 0.6
    /// means 60%.
    /// </summary>
    private readonly float initFillPercent = 0.6f;
    
    /// <summary>
    /// Casts the attached view model and throws when it is null or of another type, so callers must
    /// run only after SetViewModel.
    /// </summary>
    private ImageSymbolViewModel GetViewModel()
    {
        if (ViewModel is not ImageSymbolViewModel viewModel)
        {
            throw new Exception($"should be ImageSymbolViewModel (non null)");
        }
        return viewModel;
    }

    /// <summary>
    /// Reads the view model when one is attached, otherwise the backing field; the setter writes
    /// both, so the field keeps the last value set.
    /// </summary>
    public string ImageFilepath
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().ImageFilepath;
            else
                return imageFilepath;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().ImageFilepath = value;
            imageFilepath = value;
        }
    }

    public string Base64Content
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().Base64Content;
            else
                return base64Content;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().Base64Content = value;
            base64Content = value;
            
            // Decodes the new content at once, so Draw has a bitmap without any further call.
            LoadBitmap();
        }
    }

    public override SKPoint Size
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().Size;
            else
                return SKPoint.Empty;
        }
        set
        {
            // With the lock on, a requested size whose ratio differs from the current one by more
            // than 0.01 keeps its larger side and recomputes the other from the current ratio:
            // from 4x2 (ratio 2), a request of 6x2 becomes 6x3, and 6x6 becomes 12x6.
            if (ViewModel != null)
                if (AspectRatioLocked)
                {
                    var aspectRatio = Size.X / Size.Y;
                    var valueAspectRatio = value.X / value.Y;
                    var epsilon = Math.Abs(aspectRatio - valueAspectRatio);
                    if (epsilon > 0.01)
                    {
                        if (value.X > value.Y)
                            value.Y = value.X / aspectRatio;
                        else
                            value.X = value.Y * aspectRatio;
                    }
                }

            GetViewModel().Size = value;
        }
    }

    public override bool AspectRatioLocked
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().AspectRatioLocked;
            else
                return false;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().AspectRatioLocked = value;
        }
    }
    
    public override float AspectRatio
    {
        get
        {
            // Avoids dividing by zero; an image with no height reports ratio 0.
            if (AbsoluteSize.Y == 0) return 0;
            return AbsoluteSize.X / AbsoluteSize.Y;
        }
    }
    
    public double LockedAspectRatio
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().LockedAspectRatio;
            else
                return lockedAspectRatio;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().LockedAspectRatio = value;
            lockedAspectRatio = value;
        }
    }

    /// <summary>
    /// A null view model means a new image: a fresh element typed with Stringdef is created so the
    /// symbol is stored under that type.
    /// </summary>
    public ImageSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;

        if (viewModel == null)
        {
            var imageSymbolDBDrawingElement = new DBDrawingElement()
            {
                Type = Stringdef,
            };
            viewModel = CreateDrawingElementViewModel(imageSymbolDBDrawingElement);
        }
        SetViewModel(viewModel);

        // Values pass back through this class's setters, which refresh the backing fields; Size
        // also goes through the aspect-lock check.
        Position = GetViewModel().Position;
        Size = GetViewModel().Size;
        Layer = GetViewModel().Layer;

        ImageFilepath = GetViewModel().ImageFilepath;
        // Content is assigned only when the element has the key, so LoadBitmap runs only for
        // images that carry content.
        if (GetViewModel().Element.Properties.ContainsKey("Base64Content"))
            Base64Content = GetViewModel().Base64Content;
        AspectRatioLocked = GetViewModel().AspectRatioLocked;
        LockedAspectRatio = GetViewModel().LockedAspectRatio;
    }
    void CreateOutline()
    {
        // The outline spans half of AbsoluteSize on each side of the origin, so after Draw
        // translates to AbsolutePosition the image is centred there.
        float width = (float)-AbsoluteSize.X / 2;
        float height = (float)-AbsoluteSize.Y / 2;

        var path = new SKPath();
        path.AddRect(new SKRect(-width, -height, width, height));

        OutlinePath = path;
    }

    private void LoadBitmap()
    {
        // Empty content leaves any earlier bitmap in place; invalid base64 makes FromBase64String
        // throw, and undecodable bytes give a null bitmap.
        if (string.IsNullOrEmpty(Base64Content))
            return;
        
        var bytes = Convert.FromBase64String(Base64Content);
        
        bitmap = SKBitmap.Decode(bytes);
    }
    public override void CenterSymbol()
    {
        // Puts Position at (0.5, 0.5); FillCanvas and FitToCanvas call this before resizing.
        SKPoint topLeftCanvasCenter = new SKPoint((float)0.5, (float)0.5);
        Position = topLeftCanvasCenter;
    }
    
    public override void FillCanvas()
    {
        CenterSymbol();
        // With no known canvas size nothing is resized. A LockedAspectRatio of 0 fits the image
        // while keeping its ratio; any other value stretches it to exactly CanvasSize.
        if (CanvasSize != SKPoint.Empty)
        {
            if (LockedAspectRatio == 0)
            {
                FitToCanvas();
                return;
            }
            AbsoluteSize = CanvasSize;
        }
    }
    
    public override void FitToCanvas()
    {
        FitToCanvas(1.0f);
    }

    public void FitToCanvas(float percent)
    {
        CenterSymbol();
        // The limiting side takes the canvas length and the other scales by the same factor: on a
        // 1600x900 canvas an 800x800 image has ratio 1, below 1.78, so height becomes 900 and
        // width 800 * (900 / 800) = 900, and both are then multiplied by percent.
        float canvasAR = CanvasSize.X / CanvasSize.Y;
        float imageAR = AbsoluteSize.X / AbsoluteSize.Y;
        
        float newWidth;
        float newHeight;
        
        if (canvasAR > imageAR)
        {
            newHeight = CanvasSize.Y;
            newWidth = AbsoluteSize.X * (CanvasSize.Y / AbsoluteSize.Y);
        }
        else
        {
            newWidth = CanvasSize.X;
            newHeight = AbsoluteSize.Y * (CanvasSize.X / AbsoluteSize.X);
        }
        AbsoluteSize = new SKPoint(newWidth * percent, newHeight * percent);
    }
    
    public void InitFit()
    {
        // Shrinks only when either side exceeds 60% of the canvas: a 700-wide image on a 1000-wide
        // canvas is refitted to 60% of the fitting size, while smaller images keep their size.
        if (AbsoluteSize.X > CanvasSize.X * initFillPercent || AbsoluteSize.Y > CanvasSize.Y * initFillPercent)
        {
            FitToCanvas(initFillPercent);
        }
    }
    
    
    /// <summary>
    /// Pixel size of the decoded content, or (0, 0) when there is no content or it cannot be
    /// decoded, since any failure is caught. The bitmap decoded here is disposed and separate from
    /// the field.
    /// </summary>
    private SKPoint InitialImageSize
    {
        get
        {
            if (!string.IsNullOrEmpty(Base64Content))
            {
                try
                {
                    byte[] imageBytes = Convert.FromBase64String(Base64Content);
                    using (var bitmap = SKBitmap.Decode(imageBytes))
                        if (bitmap != null)
                            return new SKPoint(bitmap.Width, bitmap.Height);
                }
                catch {}
            }

            return SKPoint.Empty;
        }
    }

    /// <summary>
    /// Returns the popogated size and a bool of whether the size has been changed
    /// </summary>
    /// <returns>the popogated size and a bool of whether the size has been changed</returns>
    public Tuple<SKPoint, bool> SetInitialSizeAndPosition(SKPoint canvasSize)
    {
        SKPoint imageSize = InitialImageSize;
        bool bigImage = false;
        // An unknown canvas or image size yields (0, 0) and false. Only images reaching 80% of the
        // canvas in either dimension are scaled, and then to fill the limiting side: a 900x300
        // image on a 1000x500 canvas has ratio 3, above 2, so it becomes 1000 by 333.3 and true is
        // returned. Smaller images keep their pixel size with false.
        if (canvasSize == SKPoint.Empty || imageSize == SKPoint.Empty)
        {
            imageSize = SKPoint.Empty;
        }
        else if (imageSize.X >= 0.8 * canvasSize.X || imageSize.Y >= 0.8 * canvasSize.Y)
        {
            float canvasAR = canvasSize.X / canvasSize.Y;
            float imageAR = imageSize.X / imageSize.Y;
            float newWidth;
            float newHeight;
            if (canvasAR > imageAR)
            {
                newHeight = canvasSize.Y;
                newWidth = imageSize.X * (canvasSize.Y / imageSize.Y);
            }
            else
            {
                newWidth = canvasSize.X;
                newHeight = imageSize.Y * (canvasSize.X / imageSize.X);
            }
            imageSize = new SKPoint(newWidth, newHeight);
            bigImage = true;

        }
        return Tuple.Create(imageSize, bigImage);
    }
    public bool IsImageOutsideCanvas
    {
        get
        {
            bool flag = false;
            // False while no bitmap exists; otherwise true when any edge of the box centred on
            // AbsolutePosition leaves the canvas, e.g. at x 50 a width of 120 puts the left edge
            // at -10.
            if (bitmap != null)
            {
                flag = AbsolutePosition.X - AbsoluteSize.X / 2f < 0f || AbsolutePosition.Y - AbsoluteSize.Y / 2f < 0f || AbsolutePosition.X + AbsoluteSize.X / 2f > CanvasSize.X || AbsolutePosition.Y + AbsoluteSize.Y / 2f > CanvasSize.Y;
            }
            return flag;
        }
    }
    /// <summary>
    /// Stores the position in the property set, the view model and Position, then lets a parent
    /// react to the move.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);

        // Copies the child's position and sets the width to the geometric mean of the child's
        // sides while keeping Height: a 4x9 child gives sqrt(36) = 6. The assignment goes through
        // Size, so an aspect lock may still alter it.
        float newSize = (float)(Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2) * 2;
        Size = new SKPoint(newSize, Height);
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // Moves the tested point into the outline's frame by undoing the translation to the
        // symbol's absolute position; returns false before the first Draw has built OutlinePath.
        var translationMatrix = SKMatrix.CreateTranslation(ConvertToAbsolutePoint(Position).X, ConvertToAbsolutePoint(Position).Y);
        var selectionTranslationMatrix = translationMatrix.Invert();
        var pointPosition = selectionTranslationMatrix.MapPoint(ConvertToAbsolutePoint(point));

        return OutlinePath != null && OutlinePath.Contains(pointPosition.X, pointPosition.Y);
    }

    public override void Draw(SKCanvas canvas)
    {
        // Keeps the inverse of the current canvas matrix in TransformationMatrix; the rotation
        // pivots on the image centre, so the image turns in place.
        var drawingMatrix = canvas.TotalMatrix;
        TransformationMatrix = drawingMatrix.Invert();

        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        
        
        CreateOutline();
        // Medium filtering is chosen only when the image is drawn larger than its pixel size in
        // either dimension; otherwise Low.
        var paint = new SKPaint()
        {
            IsAntialias = true,
            FilterQuality = bitmap != null && (AbsoluteSize.X > bitmap.Width || AbsoluteSize.Y > bitmap.Height) ? SKFilterQuality.Medium : SKFilterQuality.Low
        };

        // The paint is disposed in finally, even when drawing throws.
        try
        {
            canvas.Translate(AbsolutePosition.X, AbsolutePosition.Y);

            // Nothing is drawn without a decoded bitmap; the bitmap is stretched into the outline
            // rectangle.
            if (Bitmap != null && OutlinePath != null)
            {
                canvas.DrawBitmap(bitmap, OutlinePath.GetRect(), paint);
            }
        }
        finally
        {
            paint?.Dispose();
        }
    }

    public SKBitmap Bitmap
    {
        get
        {
            return bitmap;
        }
    }
}
