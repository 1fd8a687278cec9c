using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Views.CoachBoard;
using Xunit;

namespace Once.Tests.CoachBoard;

[Collection("DataDirectory")]
public class Probe2Tests
{
    [AvaloniaFact]
    public void Probe2()
    {
        var log = new System.Text.StringBuilder();
        AppDomain.CurrentDomain.FirstChanceException += (s, e) => { if (e.Exception.StackTrace?.Contains("Once.CoachBoard") == true) lock (log) log.AppendLine("  FCE " + e.Exception.GetType().Name + ": " + e.Exception.Message + " @ " + (e.Exception.StackTrace ?? "").Split('\n').FirstOrDefault()); };
        using var started = new CoachBoardAppTests.StartedApp();
        var view = started.View;
        var vm = (CoachBoardViewModel)view.DataContext!;
        var window = new Window { Width = 1800, Height = 1100, Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var canvas = vm.CanvasViewControl;
        log.AppendLine($"canvas at {canvas.TranslatePoint(new Point(0,0), window)} size {canvas.Bounds}");
        Point P(double fx, double fy) => canvas.TranslatePoint(new Point(canvas.Bounds.Width * fx, canvas.Bounds.Height * fy), window)!.Value;
        void Pump(int n = 5) { for (int i = 0; i < n; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(30);} }
        void Click(double x, double y) { window.MouseDown(P(x, y), MouseButton.Left); window.MouseUp(P(x, y), MouseButton.Left); Pump(); Thread.Sleep(300); }
        void Drag(double x0, double y0, double x1, double y1) { window.MouseDown(P(x0, y0), MouseButton.Left); for (int i = 1; i <= 6; i++) window.MouseMove(P(x0 + (x1-x0)*i/6, y0 + (y1-y0)*i/6)); window.MouseUp(P(x1, y1), MouseButton.Left); Pump(); Thread.Sleep(300); }
        void State(string what) { log.AppendLine($"{what}: n={vm.DrawingSymbols.Count} sel={canvas.SelectedDrawingSymbols?.Count} ee={canvas.GetEditElements?.Count}/{canvas.GetEditElementsList?.Count} tool={canvas.CurrentDrawingTool?.GetType().Name}"); foreach (var s in vm.DrawingSymbols) log.AppendLine($"   {s.GetType().Name} pos={s.Position} size={s.Size} rot={s.GetProperty("Rotation")?.Value} col={s.GetProperty("Color")?.Value}"); }
        try {
        vm.ToggleDrawingToolCommand.Execute("PlayerSymbol-5T1"); Pump();
        Click(0.4, 0.4);
        vm.ToggleDrawingToolCommand.Execute("EquipmentSymbol>cone"); Pump();
        Click(0.6, 0.4);
        vm.ToggleDrawingToolCommand.Execute("RectangleSymbol"); Pump();
        Drag(0.3, 0.6, 0.4, 0.7);
        State("drawn");
        window.KeyPress(Key.S, RawInputModifiers.None, PhysicalKey.S, "s"); window.KeyRelease(Key.S, RawInputModifiers.None, PhysicalKey.S, "s"); Pump();
        State("S key");
        log.AppendLine($"focus={window.FocusManager?.GetFocusedElement()?.GetType().Name} init={view.IsInitialized} ev={(typeof(CoachBoardViewModel).GetField("EnableHotkeysEvent", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance)?.GetValue(vm) as Delegate)?.GetInvocationList().Length} bindings={(typeof(CoachBoardView).GetField("keyBindings", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance)?.GetValue(view) as System.Collections.ICollection)?.Count}");
        Click(0.1, 0.1);
        State("click empty");
        Click(0.4, 0.4);
        State("click player");
        Drag(0.4, 0.4, 0.45, 0.45);
        State("drag player");
        Click(0.1, 0.1);
        Drag(0.2, 0.2, 0.7, 0.55);
        State("rubber band");
        Drag(0.6, 0.4, 0.65, 0.3);
        State("drag group");
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null); Pump(10);
        State("delete");
        } catch (Exception ex) { log.AppendLine("EXC " + ex); }
        File.WriteAllText("/tmp/h8/probe2.txt", log.ToString());
        window.Close();
    }
}
