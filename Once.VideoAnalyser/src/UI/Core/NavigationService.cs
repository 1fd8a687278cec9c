using Avalonia.Controls;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Infrastructure.Enums;
using Once.VideoAnalyser.Infrastructure.UI;
using Once.VideoAnalyser.UI.Windows.LanguageSelection;
using Once.VideoAnalyser.UI.Windows.LicenceActivation;
using Once.VideoAnalyser.UI.Views.Draw;
using Once.VideoAnalyser.UI.Windows.Main;

namespace Once.VideoAnalyser.UI.Core;

/// <summary>
/// Opens the program's windows and switches the main window's view. Windows opened here are kept
/// under their hash (the int ShowWindow returns) until they close; the last one still open is the
/// current window, else the main window.
/// </summary>
public class NavigationService : INavigationService
{
    private Window? mainWindow;
    private readonly List<Window> windows = new();
    private readonly List<EventHandler> closeRequestHandlers = new();

    /// <summary>
    /// The views ShowView can show, by name; each builds its control from the parameters given.
    /// </summary>
    public Dictionary<string, Func<object, Control>> Views { get; } = new();

    private readonly Stack<(string Name, object Parameters)> history = new();
    private (string Name, object Parameters)? currentView;
    private DrawView? drawView;

    /// <summary>
    /// The main window's views: the draw view (ViewType's only one), kept while the program runs,
    /// and the tactics board it opens, given [CommonViewModel].
    /// </summary>
    public NavigationService()
    {
        Views[nameof(ViewType.DrawView)] = _ => drawView ??= new DrawView { DataContext = new DrawViewModel() };
        Views["CoachBoard"] = p => new CoachBoardView((CommonViewModel)((List<object>)p)[0]);
    }

    /// <summary>
    /// Binds to the main window and shows its first view, the draw view.
    /// </summary>
    public void Init(object container)
    {
        mainWindow = container as Window;
        if (mainWindow == null) return;
        foreach (var h in closeRequestHandlers)
        {
            mainWindow.Closing += (s, e) => h(s, e);
        }
        ShowView(nameof(ViewType.DrawView), null);
    }

    public int ShowWindow(Type window, string windowTitle = null)
    {
        var w = (Window)Activator.CreateInstance(window)!;
        if (windowTitle != null) w.Title = windowTitle;
        return Open(w);
    }

    public void HideWindow(Type window)
    {
        foreach (var w in windows.Where(w => w.GetType() == window).ToList())
        {
            w.Hide();
        }
    }

    public void CloseWindow(int hash)
    {
        windows.FirstOrDefault(w => w.GetHashCode() == hash)?.Close();
    }

    public object GetCurrentWindow() => (object?)windows.LastOrDefault() ?? mainWindow;

    public void CloseCurrentWindow() => (GetCurrentWindow() as Window)?.Close();

    public void CloseMainWindow() => mainWindow?.Close();

    public void SetMainWindowTitle(string title)
    {
        if (mainWindow != null) mainWindow.Title = title;
    }

    public void OpenWndLicenceActivation(object viewModel)
    {
        Open(new WndLicenceActivation { DataContext = viewModel });
    }

    public void OpenWndLanguageSelection(object viewModel = null)
    {
        Open(new WndLanguageSelection { DataContext = viewModel ?? new WndLanguageSelectionViewModel() });
    }

    public int OpenWndVikon(Dictionary<string, string> D)
    {
        throw new NotSupportedException("WndVikon does not exist in this program.");
    }

    public int OpenWndObject(object w) => Open((Window)w);

    public void ShowView(string viewName, object parameters)
    {
        if (currentView != null) history.Push(currentView.Value);
        Show(viewName, parameters);
    }

    public string GetCurrentView() => currentView?.Name;

    public object GetViewModelBase() => (mainWindow as WndMain)?.ViewHost.Content is Control c ? c.DataContext : null;

    /// <summary>
    /// Shows the previous view again, with the given parameters when there are any.
    /// </summary>
    public void GoBack(object parameters = null)
    {
        if (history.Count == 0) return;
        var (name, p) = history.Pop();
        Show(name, parameters ?? p);
    }

    public void RefreshView()
    {
        if (currentView != null) Show(currentView.Value.Name, currentView.Value.Parameters);
    }

    public void AddCloseWindowEventRequestHandler(EventHandler e)
    {
        closeRequestHandlers.Add(e);
        if (mainWindow != null) mainWindow.Closing += (s, a) => e(s, a);
    }

    public void StopAllProcesses()
    {
        throw new NotSupportedException("StopAllProcesses: nothing in this program starts processes through the navigation service.");
    }

    /// <summary>
    /// The view left and the view shown hear of it through their view models (OnNavigatedFrom,
    /// OnNavigatedTo).
    /// </summary>
    private void Show(string viewName, object parameters)
    {
        if (!Views.TryGetValue(viewName, out var build))
            throw new ArgumentException($"Unknown view {viewName}", nameof(viewName));
        (GetViewModelBase() as ViewModelBase)?.OnNavigatedFrom();
        var view = build(parameters);
        if (mainWindow is WndMain main) main.ViewHost.Content = view;
        currentView = (viewName, parameters);
        (view.DataContext as ViewModelBase)?.OnNavigatedTo(parameters);
    }

    private int Open(Window w)
    {
        windows.Add(w);
        w.Closed += (_, _) => windows.Remove(w);
        w.Show();
        return w.GetHashCode();
    }
}
