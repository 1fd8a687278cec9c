/*
 * Draws a list of symbols over a base image, giving each symbol a canvas matrix chosen by its
 * kind, and GetFrame wraps that into a new bitmap. RendererMatrixHelper builds the camera
 * transform for those matrices from the element's camera information, falling back to
 * DBCameraInfo.Default2D.
 */
using System.Collections.Generic;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Views.CoachBoard;
namespace Once.CoachBoard.Drawings.Renderers;

public class Renderer
{
    /// <summary>
    /// Expects symbols to be non-null and every entry to be a DrawingSymbol, since each is cast and
    /// dereferenced; every branch sets a matrix because the canvas keeps the last one set.
    /// </summary>
    public static void RenderToCanvas(SKCanvas canvas, SKBitmap baseImage,
        List<IDrawingSymbol> symbols, int animationFrame, DrawingTool drawingTool = null)
    {
        canvas.SetMatrix(SKMatrix.Identity);
        if(baseImage != null)
            canvas.DrawBitmap(baseImage, new SKPoint());

        if (symbols.Count == 0)
        {            
            return;
        }
        foreach (var symbol in symbols)
        {
            (symbol as DrawingSymbol).BackgroundImage ??= baseImage;
            if (symbol.DoesRequireMatrixTransform())
            {
                var cameraInfo = (symbol as DrawingSymbol).ViewModel.Element.CameraInfo ?? DBCameraInfo.Default2D;
                
                SKMatrix matrix = RendererMatrixHelper.GetMatrix(canvas.DeviceClipBounds.Width, canvas.DeviceClipBounds.Height, cameraInfo);

                canvas.SetMatrix(matrix);
            }
            else if((symbol as DrawingSymbol).IsEquipmentSymbol || (symbol as DrawingSymbol).IsPlayerSymbol || (symbol as DrawingSymbol).IsBallSymbol)
            {
                var cameraInfo = (symbol as DrawingSymbol).ViewModel.Element.CameraInfo ?? DBCameraInfo.Default2D;

                SKMatrix matrix = RendererMatrixHelper.GetMatrix((symbol as DrawingSymbol).AbsolutePosition.X, (symbol as DrawingSymbol).AbsolutePosition.Y, cameraInfo);
                canvas.SetMatrix(matrix);
            }
            else
            { 
                canvas.SetMatrix(SKMatrix.Identity); 
            }

            symbol.SetDrawingCanvas(canvas);
            symbol.SetAnimationFrame(animationFrame);
            symbol.Draw(canvas);
        }
    }
    public static SKBitmap GetFrame(SKBitmap baseImage, List<IDrawingSymbol> symbols)
    {
        // The frame matches the base image's size, so baseImage must be non-null; symbols are
        // drawn at animation frame 10.
        var frame = new SKBitmap(new SKImageInfo(baseImage.Width, baseImage.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
        RenderToCanvas(new SKCanvas(frame), baseImage, symbols, 10);
        return frame;
    }
}

static class RendererMatrixHelper
{
    /// <summary>
    /// The tilt comes from Distance and Height, TiltAngle turns the result about Z, and FieldOfView
    /// sets a uniform scale, all applied around the point (width, height) by translating there and
    /// back.
    /// </summary>
    public static SKMatrix GetMatrix(float width, float height, DBCameraInfo cameraInfo)
    {
        // Combined 3D transformation
        float base_ = (float)cameraInfo.Distance; // Y (лицом к игроку)
        float height_ = (float)cameraInfo.Height; // Z (сверху вниз)
        float hypotenuse = (float)System.Math.Sqrt(base_ * base_ + height_ * height_);

        // Tilt from vertical: Distance 3 and Height 4 give a hypotenuse of 5 and acos(4/5) ≈
        // 36.87°; Distance 0 gives 0° and Height 0 gives 90°.
        double tiltAngle = System.Math.Acos(height_ / hypotenuse) * (180.0 / System.Math.PI);
        float spray = (float)cameraInfo.TiltAngle;
        // Step 1: Translate to the center
        var translateToCenterMatrix = SKMatrix.CreateTranslation(-width, -height);

        var combined3DMatrix = SKMatrix44.CreateIdentity();

        // 1 Taking the pitch around the X-axis 
        combined3DMatrix = combined3DMatrix.PostConcat(
            SKMatrix44.CreateRotationDegrees(1, 0, 0, (float)tiltAngle));

        // 2. Turn around the Y axis 
        combined3DMatrix = combined3DMatrix.PostConcat(
            SKMatrix44.CreateRotationDegrees(0, 1, 0, 0));

        // 3 Turn around the Z axis
        combined3DMatrix = combined3DMatrix.PostConcat(
            SKMatrix44.CreateRotationDegrees(0, 0, 1, spray));

        // Add perspective
        var perspectiveMatrix = SKMatrix44.CreateIdentity();
        perspectiveMatrix[3, 2] = -0.00001f; // Perspective distortion coefficient

        combined3DMatrix = combined3DMatrix.PostConcat(perspectiveMatrix);

        // Convert 3D matrix to 2D affine for drawing
        var combined2DMatrix = translateToCenterMatrix.PostConcat(combined3DMatrix.Matrix);

        // FieldOfView 50 gives 2 − 100/100 = 1.0, no scaling; 30 gives 1.2 and 70 gives 0.8, so a
        // wider field of view shrinks the drawing.
        var scaleX = (2 - ((cameraInfo.FieldOfView + System.Math.Abs(-50.0)) / 100f));
        var scaleY = (2 - ((cameraInfo.FieldOfView + System.Math.Abs(-50.0)) / 100f));

        double scale = System.Math.Min(scaleX, scaleY);
        combined2DMatrix = combined2DMatrix.PostConcat(SKMatrix.CreateScale((float)scale, (float)scale));
        // Step 5: Translate back to the top-left corner
        combined2DMatrix = combined2DMatrix.PostConcat(SKMatrix.CreateTranslation(width, height));


        return combined2DMatrix;
    }
}
