/*
 * Holds the process's start-up routines and the state they share. JustExport turns one analysis
 * file into a single video without any UI. AppMain loads settings, asks for a language on first
 * run, runs CheckLicence, initialises the Avalonia app and blocks in the dispatcher loop.
 * StartApplication builds the main window and also offers a licence switch when the licence has
 * expired. It then reports machine info in the background and adds remote repositories from
 * encrypted settings. The shared cancellation source ties the two together: closing the main
 * window cancels it, which ends AppMain's loop.
 */
using System;
using Avalonia;
using Avalonia.Threading;
using System.Threading;
using Once.UserBase;
using Once.VideoAnalyser;
using Once.VideoAnalyser.Infrastructure;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser;

partial class Program
{
    static readonly Infrastructure.Logging.DefaultLogger<Program> Logger = new();

    /// <summary>
    /// Cancelled in the main window's Closed handler; that cancellation makes
    /// Dispatcher.UIThread.MainLoop in AppMain return.
    /// </summary>
    static readonly CancellationTokenSource stop = new();

    static Mutex? mutex;

    /// <summary>
    /// Reads args[1] as the analysis file and args[2] as the output path; args[0] is not read here.
    /// The export runs on a pool thread and ends the process through Environment.Exit, with 0 on
    /// success or 1 on any exception.
    /// </summary>
    static void JustExport(string[] args)
    {
        var vem = new VideoManager.VideoExportManager();
        DAL.DatabaseContext.Log = Console.WriteLine;
        Task.Run(async () =>
        {
            try
            {
                // Read inside the try, so a missing or unreadable analysis file also ends with 1;
                // loadAllData, because the header alone holds no actions.
                var content = File.ReadAllText(args[1], System.Text.Encoding.UTF8);
                using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));
                using var sr = new StreamReader(stream);
                // Load is given the reader's BaseStream, which is the memory stream holding the
                // file's UTF-8 bytes.
                DBVideoAnalysis? va = DAL.AnalysisRW.AnalysisRW.Load(sr.BaseStream, loadAllData: true);
                await vem.ExportToSingleFile(va.VideoActions.ToList(), 25, "8M", false, args[2], 3, start: true, reEncode: true);
                Console.WriteLine("Export finished.");
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }
        });
        // Keeps the calling thread alive for 300000 ms (5 minutes) while the task works; if
        // neither Exit call happens by then, the message is printed and the method returns.
        Thread.Sleep(300000);
        Console.WriteLine("Export should have finished by now. Aborting ...");
    }

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    static void AppMain(Avalonia.Application app, string[] args)
    {
		Logger.LogInfo("[TIMER] AppMain entry: " + VideoAnalyserApplication.Timer.Elapsed.TotalMilliseconds);
		

        AppSettings.Load();

        // The handler's parameter shadows the method's args. The exception is written to trace, to
        // the local log and to the remote log before the 200 ms pause.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args == null) return;
            var x = ((Exception)args.ExceptionObject);
            System.Diagnostics.Trace.WriteLine(x.ToString());
            if (Logger != null)
            {
                Logger.LogException(((Exception)args.ExceptionObject), "AppDomain.CurrentDomain.UnhandledException");
                Logger.LogToRemote("AppDomain.CurrentDomain.UnhandledException", x.ToString());
                Thread.Sleep(200);
            };
        };

        // On first run no language code is stored, so the selection window is shown and
        // CheckLicence waits until that window closes. Otherwise the stored code is applied and
        // CheckLicence runs at once. In both cases app.Initialize and the main loop below run
        // without waiting for the window.
        if (string.IsNullOrEmpty(AppSettings.Get("CurrentLanguageCode")))
        {
            var sw = new UI.Windows.LanguageSelection.WndLanguageSelection()
            {
                DataContext = new UI.Windows.LanguageSelection.WndLanguageSelectionViewModel()
            };
            sw.Show();

            sw.Closing += (_, _) =>
            {
                var vm = sw.DataContext as UI.Windows.LanguageSelection.WndLanguageSelectionViewModel;
                AppSettings.Set("CurrentLanguageCode", vm?.SelectedLanguage.Culture.Name);
                // SetLanguageCode is called only when a non-empty code was actually stored from
                // the chosen culture.
                if (!string.IsNullOrEmpty(AppSettings.Get("CurrentLanguageCode")))
                {
                    Once.VideoAnalyser.Localization.Labels.SetLanguageCode(AppSettings.Get("CurrentLanguageCode"));
                }
                CheckLicence();
            };
        }
        else
        {
            if (!string.IsNullOrEmpty(AppSettings.Get("CurrentLanguageCode")))
            {
                Once.VideoAnalyser.Localization.Labels.SetLanguageCode(AppSettings.Get("CurrentLanguageCode"));
            }

            Logger.LogInfo("[TIMER] CheckLicence start: " + VideoAnalyserApplication.Timer.Elapsed.TotalMilliseconds);
            CheckLicence();
            Logger.LogInfo("[TIMER] CheckLicence finish: " + VideoAnalyserApplication.Timer.Elapsed.TotalMilliseconds);
            
        }
		
		
		Logger.LogInfo("[TIMER] app.Initialize start: " + VideoAnalyserApplication.Timer.Elapsed.TotalMilliseconds);
        app.Initialize();
		
		Logger.LogInfo("[TIMER] app.Initialize finish: " + VideoAnalyserApplication.Timer.Elapsed.TotalMilliseconds);

        // MainLoop blocks until stop is cancelled. An exception escaping the loop is traced,
        // logged locally and remotely, and then AppMain returns.
        try
        {
            Dispatcher.UIThread.MainLoop(stop.Token);
        }
        catch(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.ToString());
            var l = new Once.VideoAnalyser.Infrastructure.Logging.DefaultLogger<Program>();
            if (l != null)
            {
                l.LogException(ex, "Exception@Dispatcher.UIThread.MainLoop");
                l.LogToRemote("Exception@Dispatcher.UIThread.MainLoop", ex.ToString());
                Thread.Sleep(200);
            }
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseSkia()
            .WithInterFont()
            .LogToTrace()
            .With(new AvaloniaNativePlatformOptions { OverlayPopups = true });

    /// <summary>
    /// Relies on NavigationService and DialogService already existing, which
    /// App.OnFrameworkInitializationCompleted creates. ActionConfigRepo is created only if nothing
    /// has set it earlier.
    /// </summary>
    static void StartApplication()
    {
        var main = new Once.VideoAnalyser.UI.Windows.Main.WndMain();
        VideoAnalyserApplication.NavigationService.Init(main);
        VideoAnalyserApplication.DialogService.Init(main);

        if (VideoAnalyserApplication.ActionConfigRepo == null)
        {
            VideoAnalyserApplication.ActionConfigRepo = new Once.VideoAnalyser.DAL.Repositories.ActionConfigurationRepository();
        }

        Localization.Labels.Init();

        if (VideoAnalyserApplication.UserBaseManager != null)
        {
            Logger.LogInfo("Loaded licence product edition code: " + VideoAnalyserApplication.UserBaseManager.LicenceProductName);
            Logger.LogInfo("Application edition features:");
            foreach (var f in VideoAnalyserApplication.UserBaseManager.ProductFeatureList)
            {
                Logger.LogInfo(f);
            }

            // Check licence switch in the app instead of within the library
            if (VideoAnalyserApplication.UserBaseManager.LicenceEndTime < VideoAnalyserApplication.UserBaseManager.CurrentDate
                && !string.IsNullOrEmpty(VideoAnalyserApplication.UserBaseManager.LicenceSwitchToken)
                )
            {
                // The yes/no dialog runs on the UI thread, and the remote lookup runs on a pool
                // thread so the window stays responsive. The outcome is posted back to the UI
                // thread for the message boxes. On success the new licence is saved and the app
                // exits with 0. On failure the message is shown and the app goes on with the
                // current licence.
                Dispatcher.UIThread.Post(async () =>
                {
                    Logger.LogInfo("Entering switch licence flow");
                    var switchLicence = await VideoAnalyserApplication.DialogService.ShowYesNoDialog("Your licence has expired. Search for a new one on the server?");
                    if (!switchLicence)
                    {
                        Logger.LogInfo("It seems that the user does not want to switch licence.");
                        return;
                    }
                    await Task.Run(() =>
                    {
                        var (ok, message) = VideoAnalyserApplication.UserBaseManager.LoadFromRemote(VideoAnalyserApplication.UserBaseManager.LicenceSwitchToken);
                        if (ok)
                        {
                            VideoAnalyserApplication.UserBaseManager.SaveToFile();
                        }
                        // Dialogs are Avalonia UI and must run on the UI thread, hence this second
                        // Post from inside the pool task.
                        Dispatcher.UIThread.Post(async () =>
                        {
                            if (ok)
                            {
                                await VideoAnalyserApplication.DialogService.ShowOkMessageBox(
                                    "Licence switch success!",
                                    $"New licence loaded ({VideoAnalyserApplication.UserBaseManager.LicenceProductName}). Please start the app again for change to take effect.");
                                Logger.LogInfo("Licence switch success! Closing the app.");
                                Environment.Exit(0);
                            }
                            else
                            {
                                await VideoAnalyserApplication.DialogService.ShowOkMessageBox("Licence switch failed!", message);
                                Logger.LogInfo("Licence switch failed: " + message);
                            };
                        });
                    });
                });
            };
        }

        // Cancelling stop ends the main loop. The session length is logged in whole seconds, so
        // 3725.9 s is sent as 3725.
        main.Closed += (_, _) =>
        {
            stop.Cancel();
            Logger?.LogToRemote("WndMain.Closed", "SessionDuration: " + (int)(DateTime.Now - Infrastructure.Logging.Persistent.AppStartTime).TotalSeconds + " [sec]");
            Thread.Sleep(200);
        };

        main.Show();
        // When UserBaseManager is null the interpolation yields an empty product name, leaving
        // only the version text.
        main.Title = $"{VideoAnalyserApplication.UserBaseManager?.LicenceProductName} (v4.5.5)";
            
        // Builds a platform tag such as "win_x64" or "mac_a64". Every architecture other than
        // Arm64 is reported as x64, and an OS matching none of the three stays "unk". This runs on
        // a pool thread so showing the window is not delayed.
        Task.Run(() =>
        {
            string l = "unk";
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                l = "mac";
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                l = "win";
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                l = "lnx";
            }
            string arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? "a64" : "x64";
            
            Logger.LogToRemote("WndMain.Show", $"machine: {l}_{arch} {MachineId.Get("SALT_PLACEHOLDER")} ({System.Runtime.InteropServices.RuntimeInformation.OSDescription})");
        });

        // Checks slots StorageInterface_1 to StorageInterface_8 in order and skips empty ones. An
        // exception in one slot is swallowed so the later slots still load. A null result, from a
        // missing loader or a loader returning null, is not added.
        for (int i = 1; i <= 8; i++)
        {
            try
            {
                var StorageInterface = AppSettings.GetEncrypted($"StorageInterface_{i}");
                if (string.IsNullOrEmpty(StorageInterface)) continue;
                var r = VideoAnalyserApplication.LoadRemoteRepoFromString?.Invoke(StorageInterface);
                if (r != null)
                {
                    VideoAnalyserApplication.AnalysisRepos.Add(r);
                }
            }
            catch { }
        }
    }
}
