/*
 * On framework start-up, deletes and recreates the log file in the data directory and writes a
 * header with the start time and the build info found next to the executable. It then sets up
 * database logging and registers the local analysis repository. Last, it fills the static services
 * and delegates on VideoAnalyserApplication that Program.StartApplication later relies on.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.VideoAnalyser.Infrastructure.Logging;
using Once.VideoAnalyser.UI.Core;
using Once.VideoAnalyser.DAL.Repositories;
using Once.VideoAnalyser.Infrastructure.Repositories;
using Once.VideoAnalyser.DAL;
using Once.VideoAnalyser.Database.db;
using System.Collections.Generic;
using Once.VideoAnalyser.Infrastructure;
using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.VideoAnalyser;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var resourceManager = new ResourceManager();
        var path = Path.Combine(resourceManager.GetDataDirectory(), "log.txt");
        // Deleting first means each run's log starts empty, because AppendText would otherwise
        // keep adding to the previous run's file.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        using StreamWriter sw = File.AppendText(path);
        sw.WriteLine("App (v4.5.5) started on " + DateTime.Now.ToString("yyyy-MM-dd @ hh:mm:ss") + "\n");
        string? buildInfoPath;
        // On OSX the lookup goes one level up from the executable's folder and into a sibling
        // Resources folder; other systems look in the executable's own folder.
        if (resourceManager.GetOperatingSystem() == "OSX")
        {
            buildInfoPath = Path.Join(Path.GetDirectoryName(Environment.ProcessPath), "..", "Resources", "buildinfo.txt");
        }
        else
        {
            buildInfoPath = Path.Join(Path.GetDirectoryName(Environment.ProcessPath), "buildinfo.txt");
        }

        // A missing build info file is only noted in the log and does not stop start-up.
        if (File.Exists(buildInfoPath))
        {
            sw.WriteLine("BuildInfo:\n" + File.ReadAllText(buildInfoPath) + "\n");
        }
        else
        {
            sw.WriteLine("Cannot find buildinfo at " + buildInfoPath + "\n");
        }

        sw.Dispose(); // the header is written before the logger appends, or its flush would overwrite the logger's lines

        var Logger = new DefaultLogger<App>();
        // Log is assigned only after GlobalInit, so anything GlobalInit might report does not
        // reach this logger.
        DatabaseContext.GlobalInit();
        DatabaseContext.Log = (m) => { Logger.LogInfo("DatabaseContext|" + m); };

        // The local repository goes into AnalysisRepos here, before StartApplication appends any
        // remote repositories read from settings, so it comes first in the list.
        VideoAnalyserApplication.AnalysisRepos.Add(new AnalysisRepository(
            "Local",
            Path.Combine(DatabaseContext.GetDefaultDatabaseDirectoryPath(), "projects"),
            null
            ));
        // StartApplication calls this delegate on each stored StorageInterface setting to build a
        // remote repository.
        VideoAnalyserApplication.LoadRemoteRepoFromString = EncryptedStorageLoader.LoadFromString;
        VideoAnalyserApplication.NavigationService = new NavigationService();
        VideoAnalyserApplication.DialogService = new DialogService();
        // The tactics board's MP4 export runs the ffmpeg program found on PATH (Debian's ffmpeg).
        global::Once.CoachBoard.VideoManager.VideoExportManager.FFmpegPathProvider = () => "ffmpeg";
        VideoAnalyserApplication.SaveRecentElementsGlobal = RecentElements.SaveRecentElementsGlobal;
        VideoAnalyserApplication.LoadRecentElementsGlobal = RecentElements.LoadRecentElementsGlobal;
        // The base call comes last, once every static the UI depends on has been set.
        base.OnFrameworkInitializationCompleted();
    }
}
