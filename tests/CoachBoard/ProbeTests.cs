using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Once.CoachBoard.UI.Views.CoachBoard;
using Xunit;

namespace Once.Tests.CoachBoard;

[Collection("DataDirectory")]
public class ProbeTests
{
    static string[] Tools = {
        "LineSymbol","DashedLineSymbol","LineArrowSymbol","DashedLineArrowSymbol","PickAndRollSymbol","DashedPickAndRollSymbol","CurvedLineArrowSymbol",
        "FreehandSymbol","DoubleLineArrowSymbol","DoubleDashedLineArrowSymbol","SemicircleLineSymbol","RoundedLineArrowSymbol","DashedRoundedLineArrowSymbol","DashedRoundedLineSymbol",
        "PolygonSymbol","PolygonSymbol-dashed","PolylineSymbol-0","PolylineSymbol-1","PlayerAreaSymbol","PlayerFormationSymbol",
        "CircleSymbol","DashedCircleSymbol","EllipseSymbol","DashedEllipseSymbol","RectangleSymbol","DashedRectangleSymbol",
        "PlayerSymbol-1T1","PlayerSymbol-0T2","EquipmentSymbol>cone","EquipmentSymbol>redGoal","SmallGoalSymbol","BallSymbol","PlayerCrossSymbol","DashedPlayerCrossSymbol",
        "TextSymbol",
        "design:PlayerWithNumberAndTextSymbol","design:PlayerWithSleevesSymbol","design:PlayerWithOnlyNumberWithinTriangleSymbol","design:PlayerCircleAnimationSymbol",
    };

    [AvaloniaFact]
    public void Probe()
    {
        var log = new System.Text.StringBuilder();
        var only = Environment.GetEnvironmentVariable("PROBE");
        if (only != null) Tools = only.Split(',');
        AppDomain.CurrentDomain.FirstChanceException += (s, e) => { if (e.Exception.StackTrace?.Contains("Once.CoachBoard") == true || e.Exception.StackTrace == null) lock (log) log.AppendLine("  FCE " + e.Exception.GetType().Name + ": " + e.Exception.Message + " @ " + (e.Exception.StackTrace ?? "").Split('\n').FirstOrDefault()); };
        foreach (var t in Tools)
        {
        using var started = new CoachBoardAppTests.StartedApp();
        var view = started.View;
        var vm = (CoachBoardViewModel)view.DataContext!;
        var window = new Window { Width = 1280, Height = 800, Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var canvas = vm.CanvasViewControl;
        log.AppendLine($"canvas at {canvas.TranslatePoint(new Point(0,0), window)} size {canvas.Bounds} window {window.Bounds} view {view.Bounds}");
        Point P(double fx, double fy) => canvas.TranslatePoint(new Point(canvas.Bounds.Width * fx, canvas.Bounds.Height * fy), window)!.Value;
        void Pump() { for (int i = 0; i < 5; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(20);} }
        {
            int before = vm.DrawingSymbols.Count;
            try
            {
                if (t.StartsWith("design:")) vm.SetDesignPlayerCommand.Execute(t.Substring(7));
                else vm.ToggleDrawingToolCommand.Execute(t);
                Pump();
                log.AppendLine($"{t}: tool={canvas.CurrentDrawingTool?.GetType().Name} sym={canvas.CurrentDrawingTool?.DrawingSymbol?.GetType().Name}");
                if (t.Contains("PickAndRoll") || t.Contains("Line") && !t.Contains("Polyline") || t.StartsWith("Freehand") || t.Contains("Circle") && !t.Contains("Animation") && !t.Contains("Shine") || t.Contains("Ellipse") || t.Contains("Rectangle"))
                {
                    window.MouseDown(P(0.3, 0.3), MouseButton.Left);
                    log.AppendLine($"  after down: step={canvas.CurrentDrawingTool?.CurrentStep} cur={canvas.CurrentDrawingTool?.CurrentDrawingSymbol?.GetType().Name} hit={window.InputHitTest(P(0.3,0.3))?.GetType().Name} bounds={canvas.Bounds}");
                    for (int i = 1; i <= 5; i++) window.MouseMove(P(0.3 + i * 0.04, 0.3 + i * 0.03 * (i%2==0?1:0.5)));
                    window.MouseUp(P(0.5, 0.45), MouseButton.Left);
                }
                else if (t.StartsWith("Poly") || t.StartsWith("PlayerArea") || t.StartsWith("PlayerFormation"))
                {
                    foreach (var (x, y) in new[] { (0.3, 0.3), (0.5, 0.3), (0.45, 0.5) })
                    {
                        window.MouseDown(P(x, y), MouseButton.Left); window.MouseUp(P(x, y), MouseButton.Left); Pump(); Thread.Sleep(300);
                    }
                    window.MouseDown(P(0.45, 0.5), MouseButton.Left); window.MouseUp(P(0.45, 0.5), MouseButton.Left);
                    window.MouseDown(P(0.45, 0.5), MouseButton.Left); window.MouseUp(P(0.45, 0.5), MouseButton.Left);
                }
                else
                {
                    window.MouseDown(P(0.4, 0.4), MouseButton.Left); window.MouseUp(P(0.4, 0.4), MouseButton.Left);
                }
                Pump();
                var last = vm.DrawingSymbols.LastOrDefault();
                log.AppendLine($"{t}: {before}->{vm.DrawingSymbols.Count} last={last?.GetType().Name} pos={last?.Position} size={last?.Size} sel={canvas.SelectedDrawingSymbols?.Count} edit={canvas.GetEditElements?.Count}/{canvas.GetEditElementsList?.Count} tool={vm.SelectedDrawingToolCategory?.Name}");
            }
            catch (Exception ex) { log.AppendLine($"{t}: EXC {ex}"); }
            vm.ToggleDrawingToolCommand.Execute("Selection"); Pump();
        }
        window.Close();
        }
        File.WriteAllText("/tmp/h8/probe.txt", log.ToString());
    }
}
