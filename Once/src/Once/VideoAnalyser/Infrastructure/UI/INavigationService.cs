/*
 * Contract for window and view navigation. ShowWindow picks a window by Type, and it, OpenWndVikon
 * and OpenWndObject return an int, the type CloseWindow takes as its hash. ShowView switches by
 * view name with parameters, and GoBack returns with optional parameters.
 */
using Avalonia.Controls;
using Once.VideoAnalyser.Infrastructure.Enums;
using System.Collections.Generic;

namespace Once.VideoAnalyser.Infrastructure.UI
{
    public interface INavigationService
    {
        void Init(object container);
        /// <summary>
        /// windowTitle is optional and defaults to null.
        /// </summary>
        int ShowWindow(Type window, string windowTitle = null);
        void HideWindow(Type window);

        void CloseWindow(int hash);

        object GetCurrentWindow();
        void CloseCurrentWindow();

        void CloseMainWindow();

        void SetMainWindowTitle(string title);

        void OpenWndLicenceActivation(object viewModel);
        void OpenWndLanguageSelection(object viewModel = null);

        int OpenWndVikon(Dictionary<string, string> D);
        int OpenWndObject(object w);

        void ShowView(string viewName, object parameters);

        string GetCurrentView();

        object GetViewModelBase();

        void GoBack(object parameters = null);

        void RefreshView();

        void AddCloseWindowEventRequestHandler(EventHandler e);

        void StopAllProcesses();

    }

    
}
