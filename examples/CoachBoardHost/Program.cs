// Example host for Once.CoachBoard.App, a single-view application that a browser page hosts (the
// browser host is not served here). It does the host's part and no more: it starts the App with a
// single-view lifetime, shows the lifetime's MainView in a desktop window, reports a failed start,
// and ends when the window is closed.
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace CoachBoardHost;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        int exitCode = 0;
        Once.CoachBoard.App.WebStartupFailed = message =>
        {
            Console.Error.WriteLine("CoachBoard start failed: " + message);
            exitCode = 1;
        };

        var lifetime = SingleViewLifetime.Create();
        AppBuilder.Configure<Once.CoachBoard.App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .SetupWithLifetime((ISingleViewApplicationLifetime)(object)lifetime);

        var window = new Window
        {
            Title = "Once CoachBoard",
            Width = 1280,
            Height = 800,
            Content = lifetime.MainView
        };
        // The App sets its MainView when its start finishes, which may be after setup returns.
        lifetime.MainViewChanged += view => window.Content = view;

        var closed = new CancellationTokenSource();
        window.Closed += (_, _) => closed.Cancel();
        window.Show();
        Dispatcher.UIThread.MainLoop(closed.Token);
        return exitCode;
    }
}

/// <summary>
/// The single-view lifetime a browser host gives the App: it holds the one view the App shows.
/// Avalonia keeps ISingleViewApplicationLifetime for its own platform hosts (user code may not
/// implement it directly), so the lifetime is a runtime proxy of that interface.
/// </summary>
public class SingleViewLifetime : DispatchProxy
{
    public Control? MainView { get; private set; }

    public event Action<Control?>? MainViewChanged;

    public static SingleViewLifetime Create() =>
        (SingleViewLifetime)(object)DispatchProxy.Create<ISingleViewApplicationLifetime, SingleViewLifetime>();

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        switch (targetMethod?.Name)
        {
            case "get_MainView":
                return MainView;
            case "set_MainView":
                MainView = (Control?)args![0];
                MainViewChanged?.Invoke(MainView);
                return null;
            default:
                throw new NotSupportedException(targetMethod?.Name);
        }
    }
}
