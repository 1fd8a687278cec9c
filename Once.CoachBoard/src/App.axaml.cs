/*
 * Sets up the Avalonia theme and shared resources, then, under a single-view lifetime, creates a
 * blank football training, saves it through a repository and shows it in a coach board view.
 * Startup failures are written to standard error with the full inner-exception chain and reported
 * through a static callback the host can assign. A second static callback, if set before startup
 * completes, is hooked to the view model's unsaved-changes tracking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Views.CoachBoard;

namespace Once.CoachBoard;

public class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
        var resources = new Avalonia.Controls.ResourceDictionary();
        resources.MergedDictionaries.Add(new ResourceInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml"))
        {
             Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")
        });
        // Assigning replaces any resources already on the application with this single merged
        // dictionary.
        Resources = resources;
        Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml"))
        {
             Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml")
        });
    }
    /// <summary>
    /// It is async void because it overrides a void method, so the try/catch is what keeps a
    /// failure in the awaited save from escaping unobserved.
    /// </summary>
    public override async void OnFrameworkInitializationCompleted()
    {
        // Other lifetimes skip all of this and go straight to the base call with no main view set.
        if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            try
            {
                List<string> enabledFeatures = new List<string>();
                var training = DBTraining.CreateNew();
                training.Title = "Northwind training";
                training.CreationDate = DateTime.Now;
                training.ModifiedDate = DateTime.Now;
                training.Sport = "Football";
                training.SportIndex = "0";
                training.FieldLines = "00";
                training.SetBackground("design", "default");
                training.Space = "";
                training.Equipment = "";
                training.Description = "";
                training.Duration = "";
                training.Finishing = "";
                training.Intensity = "";
                training.Introduction = "";
                training.Players = "";
                training.MainPart = "";
                training.TrainingObjectives = "";
                var repository = new TrainingRepository(null);
                // The training is saved before the view model is built from it and the same
                // repository.
                await repository.AddOrUpdate(training);
                var context = new CommonViewModel(training, true, repository, null, null, enabledFeatures, false, false);
                // The view is declared first so the lambda can capture it, and the
                // null-conditional makes EditTraining do nothing if it is invoked before the view
                // is assigned.
                CoachBoardView? view = null;
                context.EditTraining = () => view?.ShowTrainingNotesDialog();
                view = new CoachBoardView(context);
                singleViewPlatform.MainView = view;
                // The callback is read only here, so setting it after startup has no effect.
                if (WebUnsavedChangesChanged != null)
                {
                    context.StartUnsavedTracking(WebUnsavedChangesChanged);
                }
            }
            catch (Exception ex)
            {
                var details = new System.Text.StringBuilder();
                // Each exception in the chain adds one block, so an outer exception with one inner
                // produces two "---" sections.
                for (Exception? e = ex; e != null; e = e.InnerException)
                {
                    details.Append("\n---\n").Append(e.GetType().FullName).Append(": ").Append(e.Message)
                        .Append('\n').Append(e.StackTrace);
                }
                Console.Error.WriteLine(details.ToString());
                // Only the outermost message reaches the host.
                WebStartupFailed?.Invoke(ex.Message);
            }
        }
        base.OnFrameworkInitializationCompleted();
    }
    /// <summary>
    /// Keeps characters in order and drops those invalid in file names: "Drills/Week" becomes
    /// "DrillsWeek", and empty input returns an empty string.
    /// </summary>
    private string RemoveInvalidFileNameChars(string value)
    {
        var sb = new System.Text.StringBuilder();
        var invalid = Path.GetInvalidFileNameChars();

        foreach (var c in value)
        {
            if (!invalid.Contains(c)) sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>Fires on ViewModel dirty-state changes.</summary>
    public static Action<bool>? WebUnsavedChangesChanged { get; set; }

    /// <summary>Signals boot failure to the web wrapper.</summary>
    public static Action<string>? WebStartupFailed { get; set; }
}
