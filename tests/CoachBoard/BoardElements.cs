using System.Collections.ObjectModel;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.Tests.CoachBoard;

/// <summary>
/// Stored elements of every symbol type, laid around the middle of the board.
/// </summary>
internal static class BoardElements
{
    public static readonly string[] Types = typeof(DrawingSymbol).Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(typeof(DrawingSymbol)) && !t.IsAbstract && t.GetField("Stringdef") != null)
        .Select(t => (string)t.GetField("Stringdef")!.GetValue(null)!)
        .OrderBy(n => n, StringComparer.Ordinal)
        .ToArray();

    public static DBDrawingElement Create(string type)
    {
        var e = new DBDrawingElement { Type = type, CameraInfo = DBCameraInfo.Default2D };
        e.SetPoint("Position", new SKPoint(0.5f, 0.5f));
        e.SetPoint("Size", new SKPoint(0.1f, 0.1f));
        e.SetPoint("StartPoint", new SKPoint(0.3f, 0.5f));
        e.SetPoint("EndPoint", new SKPoint(0.7f, 0.5f));
        e.SetPoint("CenterPoint", new SKPoint(0.5f, 0.4f));
        e.SetColor("Color", SKColors.Red);
        e.SetColor("FillColor", SKColors.Blue);
        e.SetValue("Text", "7");
        e.SetValue("TextAlignment", "Left");
        e.SetValue("EquipmentName", "cone");
        // A freehand stroke keeps its points relative to its position.
        e.SetPoints("Points", type == "FreehandSymbol" ? Triangle.Select(p => p - new SKPoint(0.5f, 0.5f)) : Triangle);
        e.SetPoints("Centers", Triangle);
        e.SetPoints("CenterSizes", Triangle.Select(_ => new SKPoint(0.05f, 0.05f)));
        if (type == "ImageSymbol")
        {
            using var bitmap = new SKBitmap(8, 8);
            bitmap.Erase(SKColors.Yellow);
            using var png = SKImage.FromBitmap(bitmap).Encode();
            e.SetValue("Base64Content", Convert.ToBase64String(png.ToArray()));
            e.SetValue("ImageFilepath", "yellow.png"); // inserted pictures keep their file name

        }
        return e;
    }

    /// <summary>
    /// Builds the element's symbol as the board does and has the Renderer draw it alone on a black
    /// 400 x 300 canvas.
    /// </summary>
    public static SKBitmap Draw(DBDrawingElement element, out DrawingSymbol symbol)
    {
        symbol = DrawingSymbol.DBDrawingElement2DrawingSymbol(element);
        if (symbol is PlayerAreaSymbol or PlayerFormationSymbol)
        {
            // The board control hands the stored players to areas and formations after loading.
            var centers = element.GetPointsOrDefaults("Centers").ToList();
            dynamic withPlayers = symbol;
            withPlayers.Centers = new ObservableCollection<SKPoint>(centers);
            withPlayers.CenterSizes = new ObservableCollection<SKPoint>(centers.Select(_ => new SKPoint(0.05f, 0.05f)));
        }
        var bitmap = new SKBitmap(400, 300);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Black);
        Renderer.RenderToCanvas(canvas, null, new List<IDrawingSymbol> { symbol }, 0);
        canvas.Flush();
        return bitmap;
    }

    public static readonly SKPoint[] Triangle = { new(0.3f, 0.3f), new(0.7f, 0.3f), new(0.5f, 0.7f) };
}
