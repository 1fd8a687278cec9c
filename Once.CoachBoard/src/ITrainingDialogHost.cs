/*
 * Lists what a training dialog needs from its host: the training repository, enabled features and
 * settings and label lookups, containers and a window for placing views, callbacks for closing,
 * going back and showing views, the selected training, and async list refresh and image picking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.UI.Common;
namespace Once.CoachBoard;
public interface ITrainingDialogHost
{
    TrainingRepository Repository { get; }
    IEnumerable<string> EnabledFeatures { get; }
    bool IsCoachBoardRunFromDrawView { get; }
    Panel ModalContainer { get; }
    Window ViewHolder { get; }
    Panel DialogContainer { get; }
    Action<object> CloseDialog { get; }
    Action<object> GoBack { get; }
    Action<string, object> ShowView { get; }
    Command ShowNewTrainingDialogCommand { get; }
    Control PreloadedNewTrainingDialog { get; set; }
    CoachBoardProjectViewModel SelectedTraining { get; }
    Func<string, string> AppSettingsGet { get; }
    Func<string, string> GetLabel { get; }
    Task RefreshTrainingList();
    Task<string> ShowOpenImageDialog(string title, bool allowSvg = false);
}
