/*
 * Drives the coach board's toolbar and frame list: it turns toolbar command strings into a
 * selected drawing category and symbol, and it adds, removes and switches frames of the current
 * training. Toolbar names are sorted by marker text: player names carry a number and optional team
 * code after the last '-', equipment names carry an equipment name after the last '>', and
 * anything else is looked up as a category name. Every category change goes through
 * SelectCategory, which loads the category's first available symbol into CurrentToolbarTool; the
 * SetupTool methods then edit that symbol. The frame operations share one sequence: refuse while
 * playing, end any drag, drawing or modal, park the colours, change the frame list, reset the
 * tools to "Selection", rebuild the canvas symbols, save, then restore the colours.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Once.CoachBoard.UI.Views.CoachBoard
{
  public partial class CoachBoardViewModel : ViewModelBase
  {
    private void ExecuteSetDesignPlayer(string parameter)
    {
      string name1 = parameter;
      // Drops the last six characters of the parameter to get the design name, so a parameter
      // shorter than six characters makes Substring throw.
      this.SelectedPlayerDesign = name1.Substring(0, name1.Length - 6);
      if (this.SelectedPlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
      {
        this.SelectedColor = SKColors.Transparent;
        this.SelectedFillColor = SKColors.Turquoise;
      }
      // The namespace is prefixed to the full parameter, not the shortened design name; an
      // unresolved type leaves symbolObject1 null.
      Type symbolType = Type.GetType("Once.CoachBoard.Drawings.DrawingSymbols." + name1);
      // The one-element array passes a single null argument to the symbol's constructor.
      DrawingSymbol symbolObject1 = symbolType != null ? Activator.CreateInstance(symbolType, new object[1]) as DrawingSymbol : null;
      // Picks the category whose first available symbol has the same runtime type as the new
      // instance.
      DrawingToolCategory symbol = this.DrawingToolCategories.Where<DrawingToolCategory>((Func<DrawingToolCategory, bool>) (x => x.AvailableSymbols != null && x.AvailableSymbols.FirstOrDefault<DrawingSymbol>().GetType() == symbolObject1.GetType())).FirstOrDefault<DrawingToolCategory>();
      if (symbol == null)
        return;
      symbol.Name = name1;
      // Setting null before the real category makes the property pass through a different value,
      // so a setter that skips equal values still sees the change; the same pattern is used for
      // SelectedDrawingSymbol below.
      DrawingToolCategory toolCategory1 = (DrawingToolCategory) null;
      this.SelectedDrawingToolCategory = toolCategory1;
      DrawingToolCategory toolCategory2 = symbol;
      this.SelectedDrawingToolCategory = toolCategory2;
      this.IsPlayerDesignSymbolSelected = true;
      this.IsEquipmentSymbolSelected = false;
      DrawingSymbol symbolObject2 = symbolObject1;
      symbolObject2.IsPlayerSymbol = true;
      DrawingSymbol drawingSymbol = (DrawingSymbol) null;
      this.SelectedDrawingSymbol = drawingSymbol;
      DrawingSymbol symbol1 = symbolObject2;
      this.SelectedDrawingSymbol = symbol1;
      // The category's tool gets the same instance that is now selected, so edits through either
      // reference reach one object.
      this.SelectedDrawingToolCategory.DrawingTool.DrawingSymbol = symbol1;
      DrawingTool toolbarTool = this.CurrentToolbarTool;
      if (toolbarTool == null)
        return;
      toolbarTool.Finish();
    }

    private void ExecuteToggleDrawingTool(string parameter)
    {
      string name = parameter;
      this.ClearModalIfNeeded();
      if (name == null)
        return;
      // Player names are tested first, so a name with both markers is treated as a player.
      if (CoachBoardViewModel.IsPlayerSymbolName(name))
      {
        this.HandlePlayerSymbol(name);
      }
      else
      {
        if (CoachBoardViewModel.IsEquipmentSymbolName(name))
        {
          this.HandleEquipmentSymbol(name);
          return;
        }
        this.HandleCategorySelection(name);
      }
    }

    private void ClearModalIfNeeded()
    {
      // Only a Panel container with at least one child is cleared.
      if (!(this.ModalContainer is Panel modalContainer) || modalContainer.Children.Count <= 0)
        return;
      ((AvaloniaList<Control>) modalContainer.Children).Clear();
    }

    private void HandleEquipmentSymbol(string name)
    {
      // Keeps the text after the last '>', e.g. "EquipmentSymbol>X" gives "X"; an empty or blank
      // tail ignores the command.
      string lastOrDefault = ((IEnumerable<string>) name.Split('>')).LastOrDefault<string>();
      if (string.IsNullOrWhiteSpace(lastOrDefault))
        return;
      // The category is looked up by the full name, including the marker.
      DrawingToolCategory category = this.GetCategory(name);
      this.SelectCategory(category);
      this.SelectedEquipmentSymbol = name;
      this.IsToggleExportOptionsButtonSelected = false;
      this.IsToggleEditTrainingButtonSelected = false;
      this.IsToggleColorButtonSelected = false;
      // Runs after SelectCategory, which has just placed the category's first symbol on the
      // current tool.
      this.SetupToolForEquipment(lastOrDefault);
      this.ClearModalIfNeeded();
    }

    private void HandlePlayerSymbol(string name)
    {
      // Keeps the text after the last '-', e.g. "PlayerSymbol-7T1" gives "7T1".
      string lastOrDefault = ((IEnumerable<string>) name.Split('-')).LastOrDefault<string>();
      if (string.IsNullOrWhiteSpace(lastOrDefault))
        return;
      DrawingToolCategory category = this.GetCategory(name);
      this.SelectCategory(category);
      this.SetupToolForPlayer(lastOrDefault);
    }

    private void SetupToolForEquipment(string suffix)
    {
      this.SelectedDrawingSymbol = (DrawingSymbol) null;
      this.CurrentToolbarTool?.Finish();
      // Only an EquipmentSymbol on the current tool is renamed and flagged; any other symbol
      // leaves the flags unchanged.
      if (!(this.CurrentToolbarTool?.DrawingSymbol is EquipmentSymbol drawingSymbol))
        return;
      drawingSymbol.EquipmentName = suffix;
      this.IsEquipmentSymbolSelected = true;
      this.IsPlayerDesignSymbolSelected = false;
    }

    private void SetupToolForPlayer(string suffix)
    {
      this.SelectedDrawingSymbol = (DrawingSymbol) null;
      this.CurrentToolbarTool?.Finish();
      if (!(this.CurrentToolbarTool?.DrawingSymbol is PlayerSymbol drawingSymbol))
        return;
      // For "7T1" this gives number "7" and team "1": the text becomes "Player 7", the team 1
      // colour is applied and Number becomes 7.0.
      string playerNumber = this.ExtractPlayerNumber(suffix);
      string team = this.ExtractTeamCode(suffix);
      drawingSymbol.PlayerNumber = playerNumber;
      drawingSymbol.Text = "Player " + playerNumber;
      this.ApplyTeamColor(drawingSymbol, team);
      // With no number, e.g. "0T2", the text is "Player " and Number keeps its old value.
      if (string.IsNullOrEmpty(playerNumber))
        return;
      drawingSymbol.Number = Convert.ToDouble(playerNumber);
    }

    private string ExtractPlayerNumber(string suffix)
    {
      // Takes the text before the first 'T'; with no 'T' the whole suffix is the number, so "12"
      // gives "12". A leading "0" means no number.
      string playerNumber = ((IEnumerable<string>) suffix.Split('T')).FirstOrDefault<string>();
      return !(playerNumber == "0") ? playerNumber : string.Empty;
    }

    private string ExtractTeamCode(string suffix)
    {
      // Takes the text after the last 'T', so "7T2" gives "2"; a suffix with no 'T' has no team.
      return !suffix.Contains("T") ? string.Empty : ((IEnumerable<string>) suffix.Split('T')).LastOrDefault<string>();
    }

    private void ApplyTeamColor(PlayerSymbol player, string team)
    {
      SKColor? nullable1;
      // Only team codes "1" and "2" map to a fixed opaque colour; any other code leaves the
      // symbol's colours as they are.
      switch (team)
      {
        case "1":
          nullable1 = new SKColor?(new SKColor((byte) 31, (byte) 95, (byte) 255, (byte) 255));
          break;
        case "2":
          nullable1 = new SKColor?(new SKColor((byte) 180, (byte) 0, (byte) 0, (byte) 255));
          break;
        default:
          SKColor? nullable2;
          nullable2 = new SKColor?();
          nullable1 = nullable2;
          break;
      }
      SKColor? teamColor = nullable1;
      if (!teamColor.HasValue)
        return;
      // Overwrites an existing "Color" property in place, or adds one if the symbol has none, so
      // the list never gets a second entry.
      DrawingSymbolProperty symbolProperty = player.Properties.FirstOrDefault<DrawingSymbolProperty>((Func<DrawingSymbolProperty, bool>) (p => p.Name == nameof (Color)));
      if (symbolProperty != null)
        symbolProperty.Value = teamColor.Value;
      else
        player.Properties.Add(new DrawingSymbolProperty(nameof (Color), teamColor.Value));
    }

    private void HandleCategorySelection(string name)
    {
      DrawingToolCategory category = this.GetCategory(name);
      if (category == null)
      {
        // Unknown names fall back to the last category, which is renamed "Selection" so
        // SelectCategory takes its selection branch; the rename stays on that category object.
        category = this.DrawingToolCategories.LastOrDefault<DrawingToolCategory>();
        category.Name = "Selection";
      }
      this.SelectCategory(category);
    }

    private void SelectCategory(DrawingToolCategory ct)
    {
      DrawingToolCategory toolCategory1 = (DrawingToolCategory) null;
      this.SelectedDrawingToolCategory = toolCategory1;
      DrawingToolCategory toolCategory2 = ct;
      this.SelectedDrawingToolCategory = toolCategory2;
      // The "Selection" category turns the resize tool on and clears the toggle-button and
      // equipment flags; every other category turns resize off.
      if (this.SelectedDrawingToolCategory.Name == "Selection")
      {
        this.IsToggleExportOptionsButtonSelected = false;
        this.IsToggleEditTrainingButtonSelected = false;
        this.IsToggleColorButtonSelected = false;
        this.IsEquipmentSymbolSelected = false;
        this.IsResizeToolActive = true;
      }
      else
        this.IsResizeToolActive = false;
      this.SelectedDrawingSymbol = (DrawingSymbol) null;
      this.IsPlayerDesignSymbolSelected = false;
      this.CurrentToolbarTool?.Finish();
      if (this.SelectedDrawingToolCategory == null || this.SelectedDrawingToolCategory.AvailableSymbols == null)
        return;
      // Loads the category's first available symbol into the current tool; the SetupTool methods
      // read it back from there.
      this.CurrentToolbarTool.DrawingSymbol = this.SelectedDrawingToolCategory.AvailableSymbols.FirstOrDefault<DrawingSymbol>();
    }

    private DrawingToolCategory GetCategory(string name)
    {
      // Matches names exactly and returns null when no category has the name.
      return this.DrawingToolCategories.Where<DrawingToolCategory>((Func<DrawingToolCategory, bool>) (c => c.Name == name)).FirstOrDefault<DrawingToolCategory>();
    }

    private static bool IsPlayerSymbolName(string name) => name.Contains("PlayerSymbol-");

    private static bool IsEquipmentSymbolName(string name) => name.Contains("EquipmentSymbol>");

    private void ExecuteAddNewFrame(object parameter)
    {
      (DBCoachBoard, int) source = (this.SelectedFrame, 1);
      if (parameter is ITuple tuple && tuple.Length == 2 && tuple[0] is DBCoachBoard && tuple[1] is int)
        source = ((DBCoachBoard, int)) parameter;
      this.AddFrameAt(source.Item1, source.Item2, true);
    }

    private void ExecuteInsertAfterNewFrame(object parameter)
    {
      if (!(parameter is DBCoachBoard selectedFrame))
        return;
      // Offset 1 places the new frame after the given one; the current selection is kept.
      this.AddFrameAt(selectedFrame, 1, false);
    }

    private void ExecuteInsertBeforeNewFrame(object parameter)
    {
      if (!(parameter is DBCoachBoard selectedFrame))
        return;
      // Offset 0 places the new frame before the given one, taking its index.
      this.AddFrameAt(selectedFrame, 0, false);
    }

    private void AddFrameAt(DBCoachBoard selectedFrame, int insertPlace, bool switchtoFrame)
    {
      // Frame changes are refused while playback runs.
      if (this.VideoPlayerState == VideoPlayerState.PLAYING)
        return;
      this.CancelActiveDrag();
      this.EndDrawing();
      if (this.ModalContainer?.Children.Count > 0)
        this.CloseAnyModalDialogIfOpened();
      // The colours are parked at transparent outline and turquoise fill during the rebuild and
      // restored at the end.
      SKColor selectedColor = this.SelectedColor;
      SKColor selectedFillColor = this.SelectedFillColor;
      if (this.SelectedColor != SKColors.Transparent)
        this.SelectedColor = SKColors.Transparent;
      if (this.SelectedFillColor != SKColors.Turquoise)
        this.SelectedFillColor = SKColors.Turquoise;
      this.PlayAnimationCommand.RaiseCanExecuteChanged();
      if (this.VideoPlayerState != VideoPlayerState.STOPPED)
      {
        this.PauseAnimation();
        this.ResetAnimation(0.0);
      }
      bool containsGroupedElements = selectedFrame.ContainsGroupedElements;
      // index1 tracks the selected frame so it can be selected again after the insert when the new
      // frame is not shown.
      int index1 = this.TacticalBoards.IndexOf(this.SelectedFrame);
      int index2 = -1;
      if (this.CommonViewModel.Training.TacticalBoards.Contains(selectedFrame))
        index2 = this.CommonViewModel.Training.TacticalBoards.IndexOf(selectedFrame);
      DBCoachBoard newFrame = DBTraining.CreateTacticalBoard(this.CommonViewModel.Training);
      // Order is the anchor's position plus the offset; if the anchor is not in the training list
      // the frame is ordered past the end.
      newFrame.Order = index2 == -1 ? this.TacticalBoards.Count + insertPlace : index2 + insertPlace;
      // A missing anchor falls back to the last frame as clone source.
      index2 = index2 == -1 ? this.TacticalBoards.Count - 1 : index2;
      DBCoachBoard cloneSourceFrame = this.TacticalBoards[index2];
      // A source duration of zero becomes the default duration.
      newFrame.TransitionDuration = cloneSourceFrame.TransitionDuration == 0.0 ? DBCoachBoard.DefaultTransitionDuration : cloneSourceFrame.TransitionDuration;
      // The selected frame moves one place down when it sits at or after the insertion point. With
      // frames A, B, C, selected B (1) and inserting before B (2nd frame, offset 0), the insertion
      // index is 1, so index1 becomes 2, B's new position.
      if (index1 >= index2 + insertPlace)
        ++index1;
      // Every element is deep-copied from a snapshot of the source list, so the new frame starts
      // as a copy that can be edited on its own.
      foreach (DBDrawingElement dbDrawingElement1 in this.TacticalBoards[index2].DrawingElements.ToList<DBDrawingElement>())
      {
        DBDrawingElement dbDrawingElement2 = DBDrawingElement.CreateDeepCopy(dbDrawingElement1, true);
        newFrame.DrawingElements.Add(dbDrawingElement2);
      }
      MovementPathFrameRules.ApplyFrameInsert(newFrame, cloneSourceFrame, insertPlace);
      // Each group set is copied into a new HashSet, so changing groups in one frame leaves the
      // other alone.
      newFrame.Groups = this.TacticalBoards[index2].Groups.Select<HashSet<string>, HashSet<string>>((Func<HashSet<string>, HashSet<string>>) (g => new HashSet<string>((IEnumerable<string>) g))).ToList<HashSet<string>>();
      this.VideoPlayerState = VideoPlayerState.STOPPED;
      if (index2 != -1)
        this.CommonViewModel.Training.TacticalBoards.Insert(index2 + insertPlace, newFrame);
      else
        this.CommonViewModel.Training.TacticalBoards.Add(newFrame);
      this.RefreshFramesOrder();
      this.SelectedPlayerDesign = string.Empty;
      this.IsEquipmentSymbolSelected = false;
      this.IsPlayerDesignSymbolSelected = false;
      this.CurrentToolbarTool.Finish();
      this.CanvasViewControl.CurrentDrawingTool.Finish();
      this.CanvasViewControl.SetSelectedDrawingSymbol((DrawingSymbol) null);
      this.ToggleDrawingToolCommand.Execute("Selection");
      // With switchtoFrame false, index1 is read from the training list to find the previously
      // selected frame.
      this.SelectedFrame = switchtoFrame ? newFrame : this.CommonViewModel.Training.TacticalBoards[index1];
      // num is the position of the selected frame found by Order, used as the Index of the canvas
      // symbols when switching.
      int num = this.TacticalBoards.IndexOf(this.TacticalBoards.FirstOrDefault<DBCoachBoard>((Func<DBCoachBoard, bool>) (x => x.Order == this.SelectedFrame.Order)));
      // The grouping flag is read from the anchor frame before the insert and set on whichever
      // frame ends up selected.
      this.SelectedFrame.ContainsGroupedElements = containsGroupedElements;
      // The symbols come from the new frame's position (anchor plus offset) or from the previously
      // selected frame.
      this.DrawingSymbols = new ObservableCollection<DrawingSymbol>(((IEnumerable<DBDrawingElement>) this.TacticalBoards[switchtoFrame ? index2 + insertPlace : index1].DrawingElements).Select<DBDrawingElement, DrawingSymbol>(new Func<DBDrawingElement, DrawingSymbol>(DrawingSymbol.DBDrawingElement2DrawingSymbol)).ToList<DrawingSymbol>());
      this.CanvasViewControl.GetSymbols.Clear();
      foreach (DrawingSymbol drawingSymbol in (Collection<DrawingSymbol>) this.CanvasViewControl.DrawingSymbols)
      {
        // Each canvas symbol is re-added with the frame index and the selected frame's transition
        // duration.
        drawingSymbol.Index = switchtoFrame ? num : index1;
        drawingSymbol.Duration = this.SelectedFrame.TransitionDuration;
        this.CanvasViewControl.AddElement(drawingSymbol, true, false);
      }
      this.SaveChanges();
      this.SelectedColor = selectedColor;
      this.SelectedFillColor = selectedFillColor;
      this.UpdateWindowPresentationContent();
    }

    private void ExecuteRemoveCurrentFrame()
    {
      // The frame to remove is matched by Order rather than by reference.
      DBCoachBoard frame = this.TacticalBoards.Where<DBCoachBoard>((Func<DBCoachBoard, bool>) (x => x.Order == this.SelectedFrame.Order)).FirstOrDefault<DBCoachBoard>();
      this.RemoveFrame(frame, true);
    }

    private void ExecuteRightClickDeleteFrame(object parameter)
    {
      if (!(parameter is DBCoachBoard frame))
        return;
      // Right-click deletion keeps the current selection where possible.
      this.RemoveFrame(frame, false);
    }

    private void RemoveFrame(DBCoachBoard frame, bool switchtoFrame)
    {
      if (this.VideoPlayerState == VideoPlayerState.PLAYING)
        return;
      this.CancelActiveDrag();
      this.EndDrawing();
      if (this.ModalContainer?.Children.Count > 0)
        this.CloseAnyModalDialogIfOpened();
      SKColor selectedColor = this.SelectedColor;
      SKColor selectedFillColor = this.SelectedFillColor;
      if (this.SelectedColor != SKColors.Transparent)
        this.SelectedColor = SKColors.Transparent;
      if (this.SelectedFillColor != SKColors.Turquoise)
        this.SelectedFillColor = SKColors.Turquoise;
      this.PlayAnimationCommand.RaiseCanExecuteChanged();
      // With one frame or none, nothing is removed.
      if (this.TacticalBoards.Count <= 1)
        return;
      if (this.VideoPlayerState != VideoPlayerState.STOPPED)
      {
        this.PauseAnimation();
        this.ResetAnimation(0.0);
      }
      // num1 is the removed position and num2 the selected one, with an unknown selection treated
      // as the first frame.
      int num1 = this.TacticalBoards.IndexOf(frame);
      int num2 = this.TacticalBoards.IndexOf(this.SelectedFrame);
      if (num2 < 0)
        num2 = 0;
      this.CommonViewModel.Training.TacticalBoards.RemoveAt(num1);
      this.RefreshFramesOrder();
      // Both indices are moved back into range after removal. With A, B, C, D, selected C and B
      // removed, num2 goes 2 to 1, C's new place; removing a selected last frame D moves both from
      // 3 to 2; removing a selected first frame A gives -1, clamped to 0.
      if (num2 >= num1)
        --num2;
      if (num1 >= this.TacticalBoards.Count)
        --num1;
      if (num1 < 0)
        num1 = 0;
      if (num2 >= this.TacticalBoards.Count)
        --num2;
      if (num2 < 0)
        num2 = 0;
      this.VideoPlayerState = VideoPlayerState.STOPPED;
      this.SelectedPlayerDesign = string.Empty;
      this.IsEquipmentSymbolSelected = false;
      this.IsPlayerDesignSymbolSelected = false;
      this.CurrentToolbarTool.Finish();
      this.CanvasViewControl.CurrentDrawingTool.Finish();
      this.CanvasViewControl.SetSelectedDrawingSymbol((DrawingSymbol) null);
      this.ToggleDrawingToolCommand.Execute("Selection");
      // switchtoFrame selects the frame now at the removed position; otherwise the previously
      // selected frame is selected again.
      this.SelectedFrame = this.TacticalBoards[switchtoFrame ? num1 : num2];
      this.DrawingSymbols = new ObservableCollection<DrawingSymbol>(((IEnumerable<DBDrawingElement>) this.SelectedFrame.DrawingElements).Select<DBDrawingElement, DrawingSymbol>(new Func<DBDrawingElement, DrawingSymbol>(DrawingSymbol.DBDrawingElement2DrawingSymbol)).ToList<DrawingSymbol>());
      this.CanvasViewControl.GetSymbols.Clear();
      foreach (DrawingSymbol drawingSymbol in (Collection<DrawingSymbol>) (this.CanvasViewControl?.DrawingSymbols ?? new ObservableCollection<DrawingSymbol>()))
      {
        drawingSymbol.Index = switchtoFrame ? num1 : num2;
        drawingSymbol.Duration = this.SelectedFrame.TransitionDuration;
        this.CanvasViewControl?.AddElement(drawingSymbol, false, false);
      }
      this.SaveChanges();
      this.SelectedColor = selectedColor;
      this.SelectedFillColor = selectedFillColor;
      this.UpdateWindowPresentationContent();
    }

    private void ExecuteSelectFrame(object parameter)
    {
      if (this.VideoPlayerState == VideoPlayerState.PLAYING)
        return;
      this.CancelActiveDrag();
      this.EndDrawing();
      if (this.ModalContainer?.Children.Count > 0)
        this.CloseAnyModalDialogIfOpened();
      SKColor selectedColor = this.SelectedColor;
      SKColor selectedFillColor = this.SelectedFillColor;
      if (this.SelectedColor != SKColors.Transparent)
        this.SelectedColor = SKColors.Transparent;
      if (this.SelectedFillColor != SKColors.Turquoise)
        this.SelectedFillColor = SKColors.Turquoise;
      if (!(parameter is DBCoachBoard frame))
        return;
      // The editor's current Duration is written into the frame being left before switching.
      this.SelectedFrame.TransitionDuration = this.Duration;
      // Clicking the already selected frame stops here, after restoring the parked colours.
      if (this.SelectedFrame == frame)
      {
        this.SelectedColor = selectedColor;
        this.SelectedFillColor = selectedFillColor;
        return;
      }
      this.RefreshFramesOrder();
      // The target index is found by matching Order after RefreshFramesOrder has run.
      int index = this.TacticalBoards.IndexOf(this.TacticalBoards.FirstOrDefault<DBCoachBoard>((Func<DBCoachBoard, bool>) (x => x.Order == frame.Order)));
      this.SelectedFrame = frame;
      this.VideoPlayerState = VideoPlayerState.STOPPED;
      this.SelectedPlayerDesign = string.Empty;
      this.IsEquipmentSymbolSelected = false;
      this.IsPlayerDesignSymbolSelected = false;
      this.CurrentToolbarTool.Finish();
      this.CanvasViewControl.CurrentDrawingTool.Finish();
      this.CanvasViewControl.SetSelectedDrawingSymbol((DrawingSymbol) null);
      this.ToggleDrawingToolCommand.Execute("Selection");
      this.DrawingSymbols = new ObservableCollection<DrawingSymbol>(((IEnumerable<DBDrawingElement>) this.TacticalBoards[index].DrawingElements).Select<DBDrawingElement, DrawingSymbol>(new Func<DBDrawingElement, DrawingSymbol>(DrawingSymbol.DBDrawingElement2DrawingSymbol)).ToList<DrawingSymbol>());
      this.CanvasViewControl.GetSymbols.Clear();
      foreach (DrawingSymbol drawingSymbol in (Collection<DrawingSymbol>) this.CanvasViewControl.DrawingSymbols)
      {
        drawingSymbol.Index = index;
        drawingSymbol.Duration = this.SelectedFrame.TransitionDuration;
        this.CanvasViewControl.AddElement(drawingSymbol, true, false);
      }
      this.SaveChanges();
      this.SelectedColor = selectedColor;
      this.SelectedFillColor = selectedFillColor;
      this.UpdateWindowPresentationContent();
    }
  }
}
