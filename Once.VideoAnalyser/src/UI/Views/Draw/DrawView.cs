/*
 * Builds in code the list of trainings, with a top row of buttons, and binds every control by name
 * to the DataContext, which must be a DrawViewModel. The buttons run the view model's commands.
 * The list shows each training's name and creation date and keeps SelectedTraining in step with
 * the selection. Setting SelectedTraining raises CanExecuteChanged on the open command, which can
 * only run when a training is selected.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Once.CoachBoard;
using Once.VideoAnalyser.Localization;

namespace Once.VideoAnalyser.UI.Views.Draw;

/// <summary>
/// The list of trainings with the buttons to create one and to open the selected one (a double
/// click opens it too); DataContext is a DrawViewModel.
/// </summary>
public class DrawView : UserControl
{
    public DrawView()
    {
        var newTraining = new Button
        {
            Content = Labels.GetLabel("Training_TrainingsView_NewTrainingTitle"),
            [!Button.CommandProperty] = new Binding(nameof(DrawViewModel.ShowNewTrainingDialogCommand)),
        };
        var open = new Button
        {
            Content = "Open",
            [!Button.CommandProperty] = new Binding(nameof(DrawViewModel.OpenTrainingCommand)),
        };
        // The selection is bound both ways: a click sets SelectedTraining, and the selection that
        // RefreshTrainingList restores by Id shows in the list.
        var list = new ListBox
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(DrawViewModel.Trainings)),
            [!ListBox.SelectedItemProperty] = new Binding(nameof(DrawViewModel.SelectedTraining)) { Mode = BindingMode.TwoWay },
            ItemTemplate = new FuncDataTemplate<CoachBoardProjectViewModel>((_, _) => new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(CoachBoardProjectViewModel.Name)) },
                    new TextBlock { Foreground = Brushes.Gray, [!TextBlock.TextProperty] = new Binding(nameof(CoachBoardProjectViewModel.CreationDate)) },
                },
            }),
        };
        list.DoubleTapped += (_, _) =>
        {
            // A double tap with nothing selected fails CanExecute and does nothing.
            if (DataContext is DrawViewModel vm && vm.OpenTrainingCommand.CanExecute(null)) vm.OpenTrainingCommand.Execute(null);
        };

        Content = new DockPanel
        {
            Margin = new Thickness(20),
            Children =
            {
                new StackPanel
                {
                    // The row is docked on top, and the list, as the last child, fills the rest of
                    // the panel.
                    [DockPanel.DockProperty] = Dock.Top,
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Margin = new Thickness(0, 0, 0, 12),
                    Children = { newTraining, open },
                },
                list,
            },
        };
    }
}
