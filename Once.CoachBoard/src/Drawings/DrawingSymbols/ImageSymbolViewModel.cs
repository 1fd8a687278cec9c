/*
 * Exposes an image symbol's file path, base64 content, aspect-ratio lock and locked ratio as typed
 * views over keyed values of a DBDrawingElement, so each read and write goes straight to the
 * element. No property here raises a change notification. It also derives a starting display size
 * from the image file at ImageFilepath, scaled up to the canvas when the image is large relative
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class ImageSymbolViewModel : DrawingSymbolViewModelBase
{
    public string ImageFilepath
    {
        get => Element.GetValueOrDefault<string>("ImageFilepath");
        set => Element.SetValue("ImageFilepath", value);
    }

    public bool AspectRatioLocked
    {
        get => Element.GetValueOrDefault<bool>("AspectRatioLocked");
        set => Element.SetValue("AspectRatioLocked", value);
    }

    public double LockedAspectRatio
    {
        get
        {
            // Read as object so that either a stored number or a numeric string converts;
            // invariant culture parses "1.5" the same in every locale, and a null value converts
            // to 0.
            var aspectValue = Element.GetValueOrDefault<object>("LockedAspectRatio");
            return Convert.ToDouble(aspectValue, CultureInfo.InvariantCulture);
        }
        set => Element.SetValue("LockedAspectRatio", value);
    }
    public string Base64Content
    {
        get => Element.GetValueOrDefault<string>("Base64Content");
        set => Element.SetValue("Base64Content", value);
    }

    /// <summary>
    /// Opens and decodes the file only to read its pixel size; a null or empty path, or a file that
    /// does not decode, leaves (0, 0).
    /// </summary>
    private SKPoint InitialImageSize
    {
        get
        {
            SKPoint imageSize = new SKPoint(0, 0);
            if (!string.IsNullOrEmpty(ImageFilepath))
            {
                using (var stream = File.OpenRead(ImageFilepath))
                using (var skStream = new SKManagedStream(stream))
                using (var bitmap = SKBitmap.Decode(skStream))
                    if (bitmap != null)
                        imageSize = new SKPoint(bitmap.Width, bitmap.Height);
            }
            return imageSize;
        }
    }

    // Returns the popogated size and a bool of whether the size has been changed
    public Tuple<SKPoint, bool> SetInitialSizeAndPosition(SKPoint canvasSize)
    {
        SKPoint imageSize = InitialImageSize;
        bool bigImage = false;
        // Same rule as ImageSymbol uses, but applied to the file's size: images under 80% of the
        // canvas on both sides keep their size with false, larger ones are scaled to fill the
        // limiting side with true, and unknown sizes give (0, 0).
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
        return new Tuple<SKPoint, bool>(imageSize, bigImage);
    }


    public ImageSymbolViewModel(DBDrawingElement drawingElement)
    {
        Element = drawingElement;
    }
}
