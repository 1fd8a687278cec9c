/*
 * Handles the board's playback and editing commands: stepping to the next frame, playing and
 * pausing the animation, adjusting the transition duration, grouping, copying and pasting selected
 * symbols, and setting a player's pulsate mode. Frame switches follow one pattern: finish open
 * drags and tools, pick the frame from TacticalBoards, rebuild DrawingSymbols from its stored
 * elements, and re-add those symbols to CanvasViewControl. Copy fills ClipboardSymbols with copies
 * that get fresh ids, and ClipboardGroups with group id sets remapped to those ids. Paste clones
 * the clipboard again, moves the clones to the pointer, adds them to the canvas, and rebuilds the
 * groups on the current frame.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Timers;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Controls;
using SkiaSharp;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Avalonia.Controls;

namespace Once.CoachBoard.UI.Views.CoachBoard
{
    public partial class CoachBoardViewModel : ViewModelBase
    {

        /// <summary>
        /// Moves to the frame after SelectedFrame, or asks AddNewFrameCommand for a new frame when
        /// already on the last one. Does nothing while playing.
        /// </summary>
        private void ExecuteStepForward()
        {
            if (VideoPlayerState == VideoPlayerState.PLAYING)
                return;

            CancelActiveDrag();
            EndDrawing();

            if (ModalContainer?.Children.Count > 0)
                CloseAnyModalDialogIfOpened();

            // The current colours are saved here and only restored at the end of the switch
            // branch. When a new frame is added instead, the colours stay at the
            // Transparent/Turquoise defaults set below.
            var oldColor = SelectedColor;
            var oldFillColor = SelectedFillColor;

            // Reset colors to default for the frame switch
            if (SelectedColor != SKColors.Transparent)
                SelectedColor = SKColors.Transparent;

            if (SelectedFillColor != SKColors.Turquoise)
                SelectedFillColor = SKColors.Turquoise;
            // A paused or ended animation is rewound to time 0 so the board shows static frame
            // content again.
            if (VideoPlayerState != VideoPlayerState.STOPPED)
            {
                PauseAnimation();
                ResetAnimation(0);
            }

            RefreshFramesOrder();

            // The frame is found by its Order, not by reference, after RefreshFramesOrder has run.
            // If no board matches, IndexOf(null) gives -1 and the else branch selects index 0. On
            // an empty list, -1 equals Count - 1, so a frame is added instead.
            int currentIndex = TacticalBoards.IndexOf(TacticalBoards.Where(x => x.Order == SelectedFrame.Order).FirstOrDefault());
            if(currentIndex == TacticalBoards.Count - 1) 
                AddNewFrameCommand.Execute(null); 
            else
            {
                // Clears symbol selection and finishes both the toolbar tool and the canvas tool
                // before the frame changes, so no half-built shape is left on the old frame.
                VideoPlayerState = VideoPlayerState.STOPPED;
                SelectedPlayerDesign = string.Empty;
                IsEquipmentSymbolSelected = false;
                IsPlayerDesignSymbolSelected = false;
                CurrentToolbarTool.Finish();
                CanvasViewControl.CurrentDrawingTool.Finish();
                CanvasViewControl.SetSelectedDrawingSymbol(null);

                ToggleDrawingToolCommand.Execute("Selection");

                SelectedFrame = TacticalBoards[(currentIndex+=1)];

                // DrawingSymbols is rebuilt from the frame's database elements. The loop below
                // then reads the canvas control's own DrawingSymbols list, and each symbol is
                // stamped with the frame index and duration before being added.
                DrawingSymbols = new ObservableCollection<DrawingSymbol>(SelectedFrame.DrawingElements.Select(DrawingSymbol.DBDrawingElement2DrawingSymbol).ToList());

                // Clear the current symbols from the canvas and add the symbols of the selected frame.
                CanvasViewControl.GetSymbols.Clear();
                foreach (var symbol in CanvasViewControl.DrawingSymbols)
                {
                    symbol.Index = currentIndex;
                    symbol.Duration = SelectedFrame.TransitionDuration;
                    CanvasViewControl.AddElement(symbol);
                }

                // After switching to next frame, scroll the dock to show the new current frame
                ScrollToCurrentFrame(currentIndex);

                // The switch is persisted before the colours are restored and the presentation
                // window is refreshed.
                SaveChanges();

                SelectedColor = oldColor;
                SelectedFillColor = oldFillColor;
                UpdateWindowPresentationContent();
            }

        }

        /// <summary>
        /// Starts playback from the selected frame, or from the first frame when the last one is
        /// selected. It returns early only when the canvas has no symbols and there are no frames
        /// at all.
        /// </summary>
        private void ExecutePlayAnimation()
        {
            if (CanvasViewControl.GetSymbols.Count == 0 && TacticalBoards.Count == 0)
                return;

            CancelActiveDrag();
            EndDrawing();

            if (ModalContainer?.Children.Count > 0)
                CloseAnyModalDialogIfOpened();

            // If the selected frame is the last frame, restart from the beginning. 
            if (TacticalBoards.IndexOf(SelectedFrame) == TacticalBoards.IndexOf(TacticalBoards.LastOrDefault()))
            {
                // The restart path mirrors ExecuteStepForward's frame switch, with frameIndex
                // fixed at 0.
                PauseAnimation();
                RefreshFramesOrder();
                int frameIndex = 0; 

                SelectedFrame = TacticalBoards.FirstOrDefault();
                SelectedPlayerDesign = string.Empty;
                IsEquipmentSymbolSelected = false;
                IsPlayerDesignSymbolSelected = false;
                CurrentToolbarTool.Finish();
                CanvasViewControl.CurrentDrawingTool.Finish();
                ToggleDrawingToolCommand.Execute("Selection");
                DrawingSymbols = new ObservableCollection<DrawingSymbol>(TacticalBoards[frameIndex].DrawingElements.Select(DrawingSymbol.DBDrawingElement2DrawingSymbol).ToList());

                // Clear the current symbols from the canvas and add the symbols of the selected frame.
                CanvasViewControl.GetSymbols.Clear();
                foreach (var symbol in CanvasViewControl.DrawingSymbols)
                {
                    symbol.Index = frameIndex;
                    symbol.Duration = SelectedFrame.TransitionDuration;
                    CanvasViewControl.AddElement(symbol);
                }

                UpdateWindowPresentationContent();
            }

            // Reset colors to default for start animation
            SelectedColor = SKColors.Transparent;
            SelectedFillColor = SKColors.Turquoise;

            
            // The start time is the sum of TransitionDuration for all frames before SelectedFrame.
            // Example: with durations 1.0, 2.0 and 1.5 and the third frame selected, currentState
            // = 1.0 + 2.0 = 3.0, so ResetAnimation seeks to 3.0 before StartAnimation.
            VideoPlayerState = VideoPlayerState.PLAYING;
            double currentState = 0;
            for(int i = 0; i < TacticalBoards.Count; i++)
            {
                if(SelectedFrame == TacticalBoards[i])
                    break;
                currentState += TacticalBoards[i].TransitionDuration;
            }
            ResetAnimation(currentState);

            StartAnimation();

            // When the presentation window's last child is a CoachBoardView, its view model is
            // told to play as well. The argument passed is this view model, not a
            // VideoPlayerState.
            if(WndPresentationWindow?.PresentationGrid?.Children?.Count > 0)
            {
                // If the presentation window is opened
                ((WndPresentationWindow.PresentationGrid.Children.LastOrDefault() as CoachBoardView)?.DataContext as CoachBoardViewModel)?.PlayAnimationCommand.Execute(this);
            }

            CanvasViewControl.SetSelectedDrawingSymbol(null);

            Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
            {
                await System.Threading.Tasks.Task.Delay(0);
            });
        }

        /// <summary>
        /// A VideoPlayerState argument marks the stop as coming from the presentation window and
        /// gives ENDED. Any other argument, including null or a view model forwarded from here,
        /// gives PAUSED.
        /// </summary>
        private void ExecutePauseAnimation(object parameter)
        {
            // If the user has sent a STOP event from the WndPresentationWindow's PlayAnimationCommand click.
            if (parameter is VideoPlayerState)
                VideoPlayerState = VideoPlayerState.ENDED;
            else
                VideoPlayerState = VideoPlayerState.PAUSED;

            // Close any modal dialogs that might be open
            if (ModalContainer?.Children.Count > 0)
                CloseAnyModalDialogIfOpened();

            PauseAnimation();

            // Mirrors the pause into the presentation view model. It passes this, not a
            // VideoPlayerState, so the mirrored board goes to PAUSED rather than ENDED.
            if (WndPresentationWindow?.PresentationGrid?.Children?.Count > 0)
            {
                // If the presentation window is opened
                ((WndPresentationWindow.PresentationGrid.Children.LastOrDefault() as CoachBoardView)?.DataContext as CoachBoardViewModel)?.PauseAnimationCommand.Execute(this);
            }

            Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
            {
                await System.Threading.Tasks.Task.Delay(0);
            });
        }

        /// <summary>
        /// Adds 0.1 per call and stops once Duration reaches 5. The check runs before the add, so
        /// 4.95 becomes 5.05 and later calls do nothing.
        /// </summary>
        private void ExecuteIncreaseTransitionDuration()
        {
            if (Duration >= 5)
                return;
            else
                Duration += 0.1;
        }

        /// <summary>
        /// Subtracts 0.1 per call and stops at or below 0.5. Example: 0.55 becomes 0.45, then
        /// further calls do nothing.
        /// </summary>
        private void ExecuteDecreaseTransitionDuration()
        {
            if (Duration <= 0.5)
                return;
            else
                Duration -= 0.1;
        }

        /// <summary>
        /// Group and ungroup hand the work to the canvas control. Only grouping tolerates a missing
        /// CanvasViewControl.
        /// </summary>
        private void ExecuteGroupSelectedElements()
        {
            CanvasViewControl?.GroupSelectedSymbols();
        }


        private void ExecuteUngroupSelectedElements()
        {
            CanvasViewControl.UngroupSymbols();
        }

        /// <summary>
        /// Copies the current selection into ClipboardSymbols and ClipboardGroups and replaces the
        /// system clipboard content with a board copy. Open editors are committed first so the
        /// copies hold the edited values. An empty selection leaves the previous clipboard
        /// untouched.
        /// </summary>
        private void ExecuteCopySelectedSymbols()
        {
            var copiedSymbols = CanvasViewControl.SelectedDrawingSymbols.ToList();
            if (!copiedSymbols.Any()) { return; }
            CanvasViewControl.CommitOpenEditors();
            CanvasViewControl.CopyOperationIsPressed = true;

            ClipboardSymbols.Clear();
            this.CoachBoardView?.ReplaceSystemClipboardWithBoardCopy();

            ClipboardGroups.Clear();

            // idMap links each original id to its copy's new Guid id. The group loop below uses it
            // to point the copied groups at the clipboard symbols.
            var idMap = new Dictionary<string, string>();
            foreach (var original in copiedSymbols)
            {
                var copy = DrawingSymbol.MakeCopyViaDBElement(original) as DrawingSymbol;
                copy.Id = Guid.NewGuid().ToString();
                idMap[original.Id] = copy.Id;
                copy.AnimationFrame = original.AnimationFrame;
                copy.AnimationIndex = original.AnimationIndex;
                copy.CanvasSize = original.CanvasSize;
                copy.AbsoluteSize = original.AbsoluteSize;
                copy.TransformationMatrix = original.TransformationMatrix;
                copy.BackgroundImage = original.BackgroundImage;
                copy.DrawingCanvas = original.DrawingCanvas;
                // Centers, CenterSizes, PlayerNames and PlayerNumbers exist only on some symbol
                // types, so they are copied by reflection when present. SetValue assigns the same
                // collection object the original holds.
                if (original.GetType().GetProperty("Centers") != null)
                    copy.GetType().GetProperty("Centers").SetValue(copy, original.GetType().GetProperty("Centers").GetValue(original));
                if (original.GetType().GetProperty("CenterSizes") != null)
                    copy.GetType().GetProperty("CenterSizes").SetValue(copy, original.GetType().GetProperty("CenterSizes").GetValue(original));
                if (original.GetType().GetProperty("PlayerNames") != null)
                    copy.GetType().GetProperty("PlayerNames").SetValue(copy, original.GetType().GetProperty("PlayerNames").GetValue(original));
                if (original.GetType().GetProperty("PlayerNumbers") != null)
                    copy.GetType().GetProperty("PlayerNumbers").SetValue(copy, original.GetType().GetProperty("PlayerNumbers").GetValue(original));
                copy.ViewModel.Position = original.ViewModel.Position;
                copy.ViewModel.Size = original.ViewModel.Size;
                ClipboardSymbols.Add(copy);
            }

            // Every frame group that shares at least one id with the selection is copied. Members
            // that were copied are remapped to new ids, and members outside the selection keep
            // their old ids. Paste later keeps only the members found among the pasted symbols.
            foreach (var group in SelectedFrame.Groups)
            {
                var copiedIds = copiedSymbols.Select(s => s.Id).ToHashSet();
                if (group.Any(id => copiedIds.Contains(id)))
                    ClipboardGroups.Add(new HashSet<string>(group.Select(id => idMap.TryGetValue(id, out var newId) ? newId : id)));
            }

            // After a 50 ms delay on the UI thread, the edit handles and the selection are
            // cleared, so the board shows nothing selected after a copy.
            Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
            {
                await System.Threading.Tasks.Task.Delay(50);
                CanvasViewControl.ClearEditElements();
                CanvasViewControl.SelectedDrawingSymbols?.Clear();
                CanvasViewControl.SetSelectedDrawingSymbol(null);
            });
        }

        /// <summary>
        /// Pastes fresh clones of the clipboard, so repeated pastes produce independent symbols.
        /// SelectedFrame and CanvasViewControl are captured first so all clones and groups go to
        /// the same frame and control.
        /// </summary>
        private void ExecutePasteSelectedSymbols()
        {
            if (!ClipboardSymbols.Any()) { return; }

            var CurrentSelectedFrame = SelectedFrame;
            var CurrentControl = CanvasViewControl;

            var symbols = ClipboardSymbols
                .Select(CloneSymbol)
                .ToList();

            // Compute the original center
            var symbolsCenter = GetSymbolsCenter(ClipboardSymbols);
            // The pointer is used as the target only when both coordinates lie in [0.05, 0.95].
            // Otherwise the paste centres on (0.5, 0.5). Example: clipboard centre (0.3, 0.4) and
            // pointer (0.7, 0.6) give dx = 0.4 and dy = 0.2. A pointer at (0.98, 0.5) falls back
            // to the board centre.
            var target = !(CurrentControl.LastPointerCanvasPosition.Value.X >= 0.05f
                        && CurrentControl.LastPointerCanvasPosition.Value.Y >= 0.05f
                        && CurrentControl.LastPointerCanvasPosition.Value.X <= 0.95f
                        && CurrentControl.LastPointerCanvasPosition.Value.Y <= 0.95f) ? new(0.5f, 0.5f) : CurrentControl.LastPointerCanvasPosition.Value;
            var dx = target.X - symbolsCenter.X;
            var dy = target.Y - symbolsCenter.Y;

            // BeginDrawing and EndDrawing bracket the adds, and finally ensures EndDrawing runs
            // even if an add throws.
            BeginDrawing();
            try
            {
                foreach (var sym in symbols)
                {
                    // Offset every symbol by the same dx/dy…
                    ApplyOffset(sym, dx, dy, target);
                    // …then add via existing flow
                    CurrentControl.AddDrawingSymbol(sym, this);
                }
                // KeepMoveOnBoard receives each pasted symbol with its AbsolutePosition. A result
                // of SKPoint.Empty skips the second pass. Any other result is converted to
                // relative coordinates per symbol and applied as one more offset, with the target
                // shifted by the same amount.
                var keepMPoint = SKCanvasViewControl.KeepMoveOnBoard(symbols.Select(s => new KeyValuePair<DrawingSymbol, SKPoint>(s, s.AbsolutePosition)), SKPoint.Empty);

                foreach (var sym in keepMPoint == SKPoint.Empty ? new List<DrawingSymbol>() : symbols)
                {
                    var r = sym.ConvertToRelativePoint(keepMPoint);
                    ApplyOffset(sym, r.X, r.Y, new SKPoint(target.X + r.X, target.Y + r.Y));
                }
            }
            finally
            {
                EndDrawing();
            }

            // Rebuild every group from the clipboard groups
            foreach (var group in ClipboardGroups)
            {
                var pastedGroup = symbols
                    .Where((s, i) => group.Contains(ClipboardSymbols.ElementAt(i).Id))
                    .Select(s => s.Id)
                    .ToHashSet();
                if (pastedGroup.Count > 1)
                    CurrentSelectedFrame.Groups.Add(pastedGroup);
            }
        }

        /// <summary>
        /// Builds a detached PlayerAreaSymbol with its own Centers, CenterSizes, PlayerNames and
        /// PlayerNumbers collections. This lets ApplyOffset move the pasted points without changing
        /// the clipboard entry.
        /// </summary>
        private PlayerAreaSymbol ClonePlayerArea(PlayerAreaSymbol original)
        {
            return new PlayerAreaSymbol(null)
            {
                Position = original.Position,
                Size = original.Size,
                Rotation = original.Rotation,
                Color = original.Color,
                BackgroundColor = original.BackgroundColor,
                FillColor = original.FillColor,
                FontSize = original.FontSize,
                PlayerDesign = original.PlayerDesign,
                Centers = new ObservableCollection<SKPoint>(original.Centers.Select(p => new SKPoint(p.X, p.Y))),
                CenterSizes = new ObservableCollection<SKPoint>(original.CenterSizes.Select(p => new SKPoint(p.X, p.Y))),
                PlayerNames = new ObservableCollection<string>(original.PlayerNames),
                PlayerNumbers = new ObservableCollection<string>(original.PlayerNumbers),
            };
        }
        /// <summary>
        /// Same field-by-field clone as ClonePlayerArea, for PlayerFormationSymbol.
        /// </summary>
        private PlayerFormationSymbol ClonePlayerFormation(PlayerFormationSymbol original)
        {
            return new PlayerFormationSymbol(null)
            {
                Position = original.Position,
                Size = original.Size,
                Rotation = original.Rotation,
                Color = original.Color,
                BackgroundColor = original.BackgroundColor,
                FillColor = original.FillColor,
                FontSize = original.FontSize,
                PlayerDesign = original.PlayerDesign,
                Centers = new ObservableCollection<SKPoint>(original.Centers.Select(p => new SKPoint(p.X, p.Y))),
                CenterSizes = new ObservableCollection<SKPoint>(original.CenterSizes.Select(p => new SKPoint(p.X, p.Y))),
                PlayerNames = new ObservableCollection<string>(original.PlayerNames),
                PlayerNumbers = new ObservableCollection<string>(original.PlayerNumbers),
            };
        }

        /// <summary>
        /// Compute the normalized “center” of a list of symbols as the
        /// midpoint of the bounding box of all their defining points.
        /// </summary>
        private SKPoint GetSymbolsCenter( IEnumerable<DrawingSymbol> symbols)
        {
            // Bounding box in doc-coords
            float minX = float.MaxValue, minY = float.MaxValue;
            // The min and max start at opposite extremes so the first point sets both. With no
            // symbols they stay there, and the midpoint works out to (0, 0).
            float maxX = float.MinValue, maxY = float.MinValue;

            foreach (var sym in symbols)
            {
                // If the symbol has multi-point collections, include those points
                switch (sym)
                {
                    // The four multi-point types contribute every entry of Centers and ignore
                    // Position. All other symbols contribute only Position. Example: points (0.2,
                    // 0.1) and (0.6, 0.5) give a centre of (0.4, 0.3).
                    case PolylineSymbol polyLine:
                        foreach (var cp in polyLine.Centers)
                        {
                            minX = Math.Min(minX, cp.X);
                            minY = Math.Min(minY, cp.Y);
                            maxX = Math.Max(maxX, cp.X);
                            maxY = Math.Max(maxY, cp.Y);
                        }
                        break;

                    case PolygonSymbol poly:
                        foreach (var cp in poly.Centers)
                        {
                            minX = Math.Min(minX, cp.X);
                            minY = Math.Min(minY, cp.Y);
                            maxX = Math.Max(maxX, cp.X);
                            maxY = Math.Max(maxY, cp.Y);
                        }
                        break;

                    case PlayerAreaSymbol area:
                        foreach (var cp in area.Centers)
                        {
                            minX = Math.Min(minX, cp.X);
                            minY = Math.Min(minY, cp.Y);
                            maxX = Math.Max(maxX, cp.X);
                            maxY = Math.Max(maxY, cp.Y);
                        }
                        break;

                    case PlayerFormationSymbol formation:
                        foreach (var cp in formation.Centers)
                        {
                            minX = Math.Min(minX, cp.X);
                            minY = Math.Min(minY, cp.Y);
                            maxX = Math.Max(maxX, cp.X);
                            maxY = Math.Max(maxY, cp.Y);
                        }
                        break;

                    default:
                        // single-point symbol
                        var p = sym.Position;
                        minX = Math.Min(minX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxX = Math.Max(maxX, p.X);
                        maxY = Math.Max(maxY, p.Y);
                        break;
                }
            }

            // return midpoint of that bounding box
            return new SKPoint(
                (minX + maxX) / 2f,
                (minY + maxY) / 2f
            );
        }

        /// <summary>
        /// Returns the live Centers list for the four multi-point types. ApplyOffset therefore
        /// edits the symbol's points in place through it.
        /// </summary>
        private bool HasCenters(DrawingSymbol sym, out IList<SKPoint> centers)
        {
            switch (sym)
            {
                case PolylineSymbol polyLine:
                    centers = polyLine.Centers;
                    return true;
                case PolygonSymbol polygon:
                    centers = polygon.Centers;
                    return true;
                case PlayerAreaSymbol player:
                    centers = player.Centers;
                    return true;
                case PlayerFormationSymbol formation:
                    centers = formation.Centers;
                    return true;
                default:
                    centers = null;
                    return false;
            }
        }

        /// <summary>
        /// Multi-point symbols shift every centre by (dx, dy). Other symbols move Position by (dx,
        /// dy) and then rebuild StartPoint, EndPoint and CenterPoint around mouse.
        /// </summary>
        private void ApplyOffset( DrawingSymbol sym, float dx,float dy, SKPoint mouse)
        {
            if (HasCenters(sym, out var centers))
            {
                for (int i = 0; i < centers.Count; i++)
                {
                    var c = centers[i];
                    centers[i] = new SKPoint(c.X + dx, c.Y + dy);
                }
            }
            else
            {
                sym.UpdatePosition(new SKPoint(sym.Position.X + dx, sym.Position.Y + dy));
                var startPointProp = sym.GetType().GetProperty("StartPoint");
                var originStart = SKPoint.Empty;
                if (startPointProp != null)
                {
                    // The computed offset is mouse minus start, so StartPoint ends up at exactly
                    // mouse. originStart keeps the old start for the two properties below.
                    originStart = (SKPoint)startPointProp.GetValue(sym)!;
                    SKPoint originOffset = new SKPoint(mouse.X - originStart.X, mouse.Y - originStart.Y);

                    startPointProp.SetValue(sym, new SKPoint(originStart.X + originOffset.X, originStart.Y + originOffset.Y));
                }

                // EndPoint keeps its distance from the old start and is re-anchored at mouse.
                // Example: start (0.2, 0.2), end (0.4, 0.3) and mouse (0.6, 0.5) give a new start
                // of (0.6, 0.5) and a new end of (0.8, 0.6). Without a StartPoint, originStart is
                // (0, 0), so the end becomes mouse + EndPoint.
                var endPointProp = sym.GetType().GetProperty("EndPoint");
                if (endPointProp != null)
                {
                    var originEnd = (SKPoint)endPointProp.GetValue(sym)!;
                    SKPoint originOffset = new SKPoint(originEnd.X - originStart.X, originEnd.Y - originStart.Y);
                    endPointProp.SetValue(sym, new SKPoint(mouse.X + originOffset.X, mouse.Y + originOffset.Y));
                }

                // CenterPoint is re-anchored the same way as EndPoint, relative to the old
                // StartPoint.
                var centerPointProp = sym.GetType().GetProperty("CenterPoint");
                if (centerPointProp != null)
                {
                    var originEnd = (SKPoint)centerPointProp.GetValue(sym)!;
                    SKPoint originOffset = new SKPoint(originEnd.X - originStart.X, originEnd.Y - originStart.Y);


                    centerPointProp.SetValue(sym, new SKPoint(mouse.X + originOffset.X, mouse.Y + originOffset.Y));
                }
                    
            }

         }

        /// <summary>
        /// Player areas and formations use the explicit clones so their point and name collections
        /// are new. Every other type goes through the database-element copy.
        /// </summary>
        private DrawingSymbol CloneSymbol(DrawingSymbol s)
        {
            switch (s)
            {
                case PlayerAreaSymbol pa:
                    return ClonePlayerArea(pa);
                case PlayerFormationSymbol pf:
                    return ClonePlayerFormation(pf);
                default:
                    // works for lines, rects, circles, etc.
                    return DrawingSymbol.MakeCopyViaDBElement(s);
            }
        }

        /// <summary>
        /// Any open modal is closed before the edit-training callback runs. Nothing happens when
        /// CommonViewModel or EditTraining is null.
        /// </summary>
        private void ExecuteShowEditTraining()
        {
            CloseAnyModalDialogIfOpened();

            CommonViewModel?.EditTraining?.Invoke();
        }

        /// <summary>
        /// Acts only when the view model's DrawingSymbol member has a Pulsate property. A null or
        /// empty parameter sets it to "pulsate", and any other value clears it to "".
        /// NotifyCommittedMutation runs only when the property was written.
        /// </summary>
        private void ExecutePulsatePlayer(string parameter)
        {
            var pulsatePlayerModeSelected = parameter;

            if (DrawingSymbol.GetType().GetProperty("Pulsate") != null)
            {
                if (string.IsNullOrEmpty(pulsatePlayerModeSelected))
                {
                    DrawingSymbol.GetType().GetProperty("Pulsate").SetValue(DrawingSymbol, "pulsate");
                }
                else
                {
                    DrawingSymbol.GetType().GetProperty("Pulsate").SetValue(DrawingSymbol, "");
                }

                NotifyCommittedMutation();
            }
        }


    }
}
