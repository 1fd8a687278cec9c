/*
 * Keeps a coach board's stored frames in step with the drawing canvas. Changes to the observed
 * DrawingSymbols collection are written into the selected frame's DrawingElements, and while the
 * video is not playing, a new drawing is also added as a copy to the frames after the selected
 * one. BeginDrawing opens a session in _openDrawing, and the collection handler records the
 * later-frame copies it makes into that session. EndDrawing runs at pointer-up, before the next
 * session, or before the collection is replaced; it rebuilds those copies from the finished source
 * and pushes a continued element's edits forward. The camera properties apply changes either to
 * the selected symbols or, as steps measured against OldCameraInfo, to every visible symbol.
 */
using Avalonia.Platform.Storage;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Once.CoachBoard.Infrastructure.Enums;
using System.Linq;
using System.Reactive;
using System.Reflection;
using Avalonia.Controls;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.XPath;
using Avalonia.Controls.ApplicationLifetimes;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Image = Avalonia.Controls.Image;
using System;
using Brushes = Avalonia.Media.Brushes;
using Color = Avalonia.Media.Color;
using Size = Avalonia.Size;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    public DrawingTool CurrentToolbarTool
    {
        get => currentToolbarTool;
        set
        {

            // The first assignment, while the backing field is still null, installs the tool of
            // the category named "Selection" and ignores value; later assignments take value as
            // given. Assigning null afterwards stores null, which sends the next assignment back
            // down the Selection path.
            if (currentToolbarTool == null)
            {

                currentToolbarTool = DrawingToolCategories.FirstOrDefault(a => a.Name == "Selection").DrawingTool;
            }
            else
            {
                currentToolbarTool = value;
                if (currentToolbarTool != null)
                {
                    // Each newly chosen tool is handed the view model's delete command, and any
                    // open modal content is cleared when switching tools.
                    currentToolbarTool.DeleteSymbolCommand = DeleteSymbolCommand;
                    ModalContainer?.Children?.Clear();

                }
            }
            OnPropertyChanged("CurrentToolbarTool");

            // The category whose Name equals the tool's Category is looked up; if none matches,
            // the current category selection is left alone.
            DrawingToolCategory toolbarToolCategory = DrawingToolCategories.FirstOrDefault(a => a.Name == currentToolbarTool?.Category);

            if (toolbarToolCategory != null && SelectedDrawingToolCategory != toolbarToolCategory)
            {
                // This writes the backing field, so SelectedDrawingToolCategory's setter does not
                // run and no change notification is raised for it here.
                selectedDrawingToolCategory = toolbarToolCategory;
            }
        }
    }

    public ObservableCollection<DrawingSymbol> DrawingSymbols
    {
        get => drawingSymbols;
        set
        {
            // Any open drawing session is closed against the old collection before it is replaced,
            // so its copies are refreshed and saved first.
            EndDrawing();
            drawingSymbols = value;

            if (null != drawingSymbols)
            {
                // The visible set starts as the very same collection instance, not a filtered
                // copy.
                visibleDrawingSymbols = value;

                // Removing before adding keeps exactly one subscription when the same collection
                // is assigned again.
                drawingSymbols.CollectionChanged -= OnDrawingSymbolsCollectionChanged;
                drawingSymbols.CollectionChanged += OnDrawingSymbolsCollectionChanged;
            }

            OnPropertyChanged("DrawingSymbols");
        }
    }

    /// <summary>
    /// Stored element type names are matched exactly against player symbol class names; nameof
    /// keeps these strings in step with the class names.
    /// </summary>
    private static bool IsPlayerSymbol(string dbElementType)
    {
        switch (dbElementType)
        {
            case nameof(PlayerSymbol):
            case nameof(PlayerWithNumberAndTextSymbol):
            case nameof(PlayerWithJerseyAndTextSymbol):
            case nameof(PlayerWithNumberAndTextWithoutTextBackgroundSymbol):
            case nameof(PlayerWithOnlyNumberSymbol):
            case nameof(PlayerWithOnlyNumberWithinSquareSymbol):
            case nameof(PlayerWithOnlyNumberWithinTriangleSymbol):
            case nameof(PlayerWithOnlyNumberAndCircleShineSymbol):
            case nameof(PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol):
            case nameof(PlayerWithJerseySymbol):
            case nameof(PlayerCircleAnimationSymbol):
            case nameof(PlayerWithOnlyNumberAndArrowSymbol):
            case nameof(PlayerWithSleevesSymbol):
            case nameof(DashedPlayerCrossSymbol):
            case nameof(PlayerAreaSymbol):
            case nameof(PlayerFormationSymbol):
            case nameof(PlayerCrossSymbol):
            case nameof(PlayerWithOnlyTextSymbol):
                return true;
            default:
                return false;
        }
    }

    private static bool IsLineSymbol(string dbElementType)
    {
        switch (dbElementType)
        {
            case nameof(LineSymbol):
            case nameof(DashedLineSymbol):
            case nameof(LineArrowSymbol):
            case nameof(DashedLineArrowSymbol):
            case nameof(CurvedLineArrowSymbol):
            case nameof(DoubleLineArrowSymbol):
            case nameof(PickAndRollSymbol):
            case nameof(DashedPickAndRollSymbol):
            case nameof(DashedRoundedLineSymbol):
            case nameof(DoubleDashedLineArrowSymbol):
            case nameof(SemicircleLineSymbol):
            case nameof(RoundedLineArrowSymbol):
            case nameof(DashedRoundedLineArrowSymbol):
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Only the exact EquipmentSymbol type name counts here; other equipment types are recognised
    /// in GetElementZPriority through DrawingSymbol.GetEquipmentName.
    /// </summary>
    private static bool IsEquipmentSymbol(string dbElementType)
    {
        switch (dbElementType)
        {
            case nameof(EquipmentSymbol):
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Ranks a stored element for stacking: images 0, unmatched types 1, non-ball equipment 2,
    /// players and team symbols 3, text 4, ball equipment 5. Player areas and formations skip the
    /// player rank and end at 1 unless they carry a team suffix.
    /// </summary>
    private static int GetElementZPriority(DBDrawingElement element)
    {
        // A null type becomes empty so the string checks below cannot throw; such an element ends
        // at rank 1.
        string type = element.Type ?? string.Empty;

        if (IsEquipmentSymbol(type))
        {
            // Named equipment is ranked by its name; unnamed equipment stays at rank 1.
            string equipmentName = element.GetValueOrDefault<string>("EquipmentName");
            if (string.IsNullOrEmpty(equipmentName))
                return 1;
            return EquipmentSymbol.IsBallEquipmentName(equipmentName) ? 5 : 2;
        }

        // Types that map to an equipment name are ranked like equipment. This check runs before
        // the text and player checks, so a match here decides the rank.
        string nameByType = DrawingSymbol.GetEquipmentName(type);
        if (!string.IsNullOrEmpty(nameByType))
            return EquipmentSymbol.IsBallEquipmentName(nameByType) ? 5 : 2;

        if (type == nameof(TextSymbol))
            return 4;
        if (IsPlayerSymbol(type) && type != nameof(PlayerAreaSymbol) && type != nameof(PlayerFormationSymbol))
            return 3;

        // Team variants are recognised only by their name suffix; for example, any type ending in
        // "Team1Symbol" ranks with players.
        if (type.EndsWith("Team1Symbol")
            || type.EndsWith("Team2Symbol"))
        return 3;

        if (type == nameof(ImageSymbol))
            return 0;

        return 1;
    }

    /// <summary>
    /// Mirrors one change of the visible symbol collection into the stored frames, then refreshes
    /// Symbols, updates the presentation window and saves. Only the first item of NewItems or
    /// OldItems is handled, and the early returns below skip that final refresh and save.
    /// </summary>
    void OnDrawingSymbolsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        CanvasViewControl?.NotifyCommittedMutation();

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                DrawingSymbol symbol = e?.NewItems?[0] as DrawingSymbol;

                int GetInsertPosition(DBCoachBoard frame)
                {
                    int priority = SKCanvasViewControl.GetZPriority(symbol);
                    return frame.DrawingElements.Count(o => GetElementZPriority(o) > priority);
                }

                VisibleDrawingSymbols ??= new();

                // A symbol without a backing element is stored in no frame, and the handler
                // returns before the refresh and save at the end.
                if (symbol?.Element == null) return;
                // An element without its own camera gets a new snapshot of the current camera with
                // type 0, so it holds its own values instead of sharing the board's camera object.
                if (symbol.Element.CameraInfo == null)
                {
                    symbol.Element.CameraInfo = new DBCameraInfo(
                        0,
                        CameraInfo.Distance,
                        CameraInfo.Height,
                        CameraInfo.FieldOfView,
                        CameraInfo.TiltAngle,
                        CameraInfo.Rotation);
                }

                // While video plays, the symbol stays only in the visible collection and no frame
                // receives its element, though the refresh and save below still run.
                if (VideoPlayerState != VideoPlayerState.PLAYING)
                {
                    // Apply to the current frame AND every later frame instead of dropping the drawing.
                    // The dropped-on frame gets the live element; each later frame gets a COPY.
                    bool matched = false;
                    // Frames are visited in TacticalBoards order, and matched turns true at the
                    // selected frame. Frames before it are skipped; it and every frame after it
                    // are candidates. If the selected frame is not in the list, no frame is.
                    foreach (DBCoachBoard frame in TacticalBoards)
                    {
                        if (ReferenceEquals(frame, SelectedFrame)) matched = true;
                        if (!matched) continue;
                        DBDrawingElement elementToAdd = ReferenceEquals(frame, SelectedFrame)
                            ? symbol.Element
                            : CopyForLaterFrame(symbol.Element);
                        int insertPosition = GetInsertPosition(frame);
                        if (insertPosition < 0) return;
                        // A frame that already holds an element with the same Id is left
                        // unchanged, which stops a repeated Add from stacking duplicates.
                        if (!frame.DrawingElements.Any(x => x.Id == elementToAdd.Id))
                        {
                            // The element is inserted before being recorded, and only newly
                            // inserted copies are recorded. With no open session, or a session
                            // belonging to another frame, the copy keeps its state as of this
                            // moment.
                            frame.DrawingElements.Insert(insertPosition, elementToAdd);
                            // Record the applied copy so EndDrawing can refresh it on pointer-up.
                            if (!ReferenceEquals(frame, SelectedFrame)
                                && _openDrawing is { } added
                                && ReferenceEquals(added.Frame, SelectedFrame))
                            {
                                added.Copies.Add((symbol.Element, frame, elementToAdd));
                            }
                        }
                    }
                    // Logged once per added symbol, not once per frame.
                    CoachBoardLog.TryLogToRemote("CoachBoardView.DrawingSymbols.Add",symbol.Element.Type);
                }

                break;
            }

            case NotifyCollectionChangedAction.Remove:
            {
                // Removal touches only the selected frame; copies in later frames remain.
                DrawingSymbol deletedSymbol = e?.OldItems?[0] as DrawingSymbol;

                List<DBDrawingElement> deletedElements = new List<DBDrawingElement>();

                // If the selected frame is not in TacticalBoards, the handler returns without the
                // refresh and save.
                int selectedIndex = TacticalBoards.IndexOf(SelectedFrame);
                if (selectedIndex < 0)
                    return;

                // Elements are matched by Id rather than by reference and collected first, so
                // every element sharing that Id is removed without DrawingElements changing while
                // it is enumerated.
                foreach (DBDrawingElement SharedElement in TacticalBoards[selectedIndex].DrawingElements)
                {
                    if (SharedElement.Id == deletedSymbol?.Element?.Id)
                        deletedElements.Add(SharedElement);
                }

                foreach (DBDrawingElement element in deletedElements)
                {
                    TacticalBoards[selectedIndex].DrawingElements.Remove(element);
                }

                break;
            }

            case NotifyCollectionChangedAction.Reset:
            {
                // A reset clears only the selected frame's stored elements; later frames keep
                // theirs.
                SelectedFrame.DrawingElements.Clear();

                break;
            }
        }

        // Symbols gets a fresh list copy of the collection after every handled change.
        Symbols = this.DrawingSymbols.ToList();
        UpdateWindowPresentationContent();
        SaveChanges();
    }

    /// <summary>
    /// Builds the version of an element placed in frames after the selected one: a deep copy of
    /// source, with some properties then replaced by the source's values.
    /// </summary>
    private static DBDrawingElement CopyForLaterFrame(DBDrawingElement source)
    {
        DBDrawingElement elementShowIn = DBDrawingElement.CreateDeepCopy(source, true);

        // A point-shaped property still at {0,0} and every list/collection property are taken from the source.
        List<KeyValuePair<string, object>> CopyFromSource = [];
        // Replacements are gathered first and applied after the loop, so Properties is not
        // modified while this loop enumerates it.
        foreach (KeyValuePair<string, object> prop in elementShowIn.Properties)
        {
            // A two-element point still at exactly 0,0 in the copy takes the source's value for
            // that key, meaning the source's own array object rather than a duplicate. For
            // example, a copied [0,0] whose source holds [12.5, 40] ends as [12.5, 40].
            if (prop.Value is double[] doublePoint && doublePoint[0] == 0 && doublePoint[1] == 0)
            {
                KeyValuePair<string, object> firstOrDefault =
                    source.Properties.FirstOrDefault(x => x.Key == prop.Key);
                // When source lacks the key, FirstOrDefault returns a default pair whose Key is
                // null, and such a property is left as copied.
                if (!string.IsNullOrEmpty(firstOrDefault.Key))
                    CopyFromSource.Add(new KeyValuePair<string, object>(firstOrDefault.Key, firstOrDefault.Value));
            }

            if (prop.Value is List<double[]> || prop.Value is ObservableCollection<string>)
                CopyFromSource.Add(new KeyValuePair<string, object>(prop.Key, prop.Value));
        }

        foreach (KeyValuePair<string, object> key in CopyFromSource)
        {
            // Remove followed by Add replaces the value; Add on its own would reject a key that is
            // already present.
            elementShowIn.Properties.Remove(key.Key);
            elementShowIn.Properties.Add(key.Key, key.Value);
        }

        return elementShowIn;
    }

    // Collection values are captured COPIED.
    internal static Dictionary<string, object> SnapshotForLaterFrames(DBDrawingElement element)
        => element.Properties.ToDictionary(p => p.Key, p => p.Value is ObservableCollection<string> c
            ? new ObservableCollection<string>(c) as object
            : p.Value);

    /// <summary>
    /// Reads 200 when no camera is set. Setting it moves the board camera and then either stamps
    /// the selected symbols with a snapshot or shifts each visible symbol's own height by the
    /// change since OldCameraInfo.
    /// </summary>
    public double CameraHeight
    {
        get => CameraInfo?.Height ?? 200;
        set
        {
            if (CameraInfo != null)
            {
                CameraInfo.Height = value;

                // Unlike the other camera setters, this one asks the canvas to redraw instead of
                // calling NotifyCommittedMutation.
                CanvasViewControl?.RequestRedraw();

                // With a selection, each selected symbol that does not already share the board's
                // camera object gets a new snapshot of it, keeping the symbol's own Rotation.
                if (SelectedDrawingSymbols.Any())
                {
                    foreach (DrawingSymbol drawingSymbol in SelectedDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo != CameraInfo)
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                CameraInfo.Type,
                                CameraInfo.Distance,
                                CameraInfo.Height,
                                CameraInfo.FieldOfView,
                                CameraInfo.TiltAngle,
                                drawingSymbol.Rotation);
                    }
                }
                else
                {
                    // Without a selection, symbols lacking a camera get a snapshot, and the rest
                    // move by the step since the last set, which keeps their offsets from one
                    // another.
                    foreach (DrawingSymbol drawingSymbol in VisibleDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo == null)
                        {
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                0,
                                cameraInfo.Distance,
                                cameraInfo.Height,
                                cameraInfo.FieldOfView,
                                cameraInfo.TiltAngle,
                                CameraInfo.Rotation);
                        }
                        else
                        {
                            // The shift is relative and unclamped: with the board going from 200
                            // to 220, a symbol at 180 becomes 200.
                            drawingSymbol.Element.CameraInfo.Height += CameraInfo.Height - OldCameraInfo.Height;
                        }
                    }
                }
            }

            // OldCameraInfo is rebuilt after every set, so the next call's step covers only that
            // change.
            OldCameraInfo = new DBCameraInfo(
                0,
                cameraInfo.Distance,
                cameraInfo.Height,
                cameraInfo.FieldOfView,
                cameraInfo.TiltAngle,
                CameraInfo.Rotation);

            OnPropertyChanged("CameraHeight");
        }
    }

    /// <summary>
    /// Reads 50 when no camera is set.
    /// </summary>
    public double CameraFOV
    {
        get => CameraInfo?.FieldOfView ?? 50;
        set
        {
            // Compared before the assignment, because the getter reads the camera that is about to
            // change.
            bool notify = value != CameraFOV;
            if (CameraInfo != null)
            {
                CameraInfo.FieldOfView = value;
                if (SelectedDrawingSymbols.Any())
                {
                    foreach (DrawingSymbol drawingSymbol in SelectedDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo != CameraInfo)
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                CameraInfo.Type,
                                CameraInfo.Distance,
                                CameraInfo.Height,
                                CameraInfo.FieldOfView,
                                CameraInfo.TiltAngle,
                                drawingSymbol.Rotation);
                    }
                }
                else
                {
                    foreach (DrawingSymbol drawingSymbol in VisibleDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo == null)
                        {
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                0,
                                cameraInfo.Distance,
                                cameraInfo.Height,
                                cameraInfo.FieldOfView,
                                cameraInfo.TiltAngle,
                                CameraInfo.Rotation);
                        }
                        else
                        {
                            // The symbol's field of view moves by the step and is held between -90
                            // and 120. A symbol at 110 with a step of +15 reaches 125 and is
                            // stored as 120; one at -85 with a step of -10 reaches -95 and is
                            // stored as -90.
                            drawingSymbol.Element.CameraInfo.FieldOfView =
                                drawingSymbol.Element.CameraInfo.FieldOfView +
                                (CameraInfo.FieldOfView - OldCameraInfo.FieldOfView) > 120
                                    ? 120
                                    : drawingSymbol.Element.CameraInfo.FieldOfView +
                                      (CameraInfo.FieldOfView - OldCameraInfo.FieldOfView) < -90
                                        ? -90
                                        : drawingSymbol.Element.CameraInfo.FieldOfView +
                                          (CameraInfo.FieldOfView - OldCameraInfo.FieldOfView);
                        }
                    }
                }

            }

            OldCameraInfo = new DBCameraInfo(0, CameraInfo.Distance,
                CameraInfo.Height, CameraInfo.FieldOfView, CameraInfo.TiltAngle, CameraInfo.Rotation);
            // The view model's NotifyCommittedMutation runs only when the new value actually
            // differed.
            if (notify) NotifyCommittedMutation();
            OnPropertyChanged("CameraFOV");
        }
    }

    /// <summary>
    /// Reads 25 when no camera is set.
    /// </summary>
    public double CameraDistance
    {
        get => CameraInfo?.Distance ?? 25;
        set
        {
            bool cameraGeometryChanged = value != CameraDistance;
            if (CameraInfo != null)
            {
                CameraInfo.Distance = value;
                if (SelectedDrawingSymbols.Any())
                {
                    foreach (DrawingSymbol drawingSymbol in SelectedDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo != CameraInfo)
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                CameraInfo.Type,
                                CameraInfo.Distance,
                                CameraInfo.Height,
                                CameraInfo.FieldOfView,
                                CameraInfo.TiltAngle,
                                drawingSymbol.Rotation);
                    }
                }
                else
                {
                    foreach (DrawingSymbol drawingSymbol in VisibleDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo == null)
                        {
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                0,
                                cameraInfo.Distance,
                                cameraInfo.Height,
                                cameraInfo.FieldOfView,
                                cameraInfo.TiltAngle,
                                CameraInfo.Rotation);
                        }
                        else
                        {
                            // The same relative step applies, held between 5 and 200. Moving the
                            // board from 25 to 20 is a step of -5, so a symbol at 8 would reach 3
                            // and is stored as 5.
                            drawingSymbol.Element.CameraInfo.Distance = drawingSymbol.Element.CameraInfo.Distance +
                                                                        (CameraInfo.Distance - OldCameraInfo.Distance) >
                                                                        200
                                ? 200
                                : drawingSymbol.Element.CameraInfo.Distance +
                                  (CameraInfo.Distance - OldCameraInfo.Distance) < 5
                                    ? 5
                                    : drawingSymbol.Element.CameraInfo.Distance + (CameraInfo.Distance - OldCameraInfo.Distance);
                        }
                    }
                }

            }

            OldCameraInfo = new DBCameraInfo(
                0,
                CameraInfo.Distance,
                CameraInfo.Height,
                CameraInfo.FieldOfView,
                CameraInfo.TiltAngle,
                CameraInfo.Rotation);

            if (cameraGeometryChanged) NotifyCommittedMutation();
            OnPropertyChanged("CameraDistance");
        }
    }

    /// <summary>
    /// Reads 0 when no camera is set.
    /// </summary>
    public double CameraTiltAngle
    {
        get => CameraInfo?.TiltAngle ?? 0;
        set
        {
            bool notify = value != CameraTiltAngle;
            if (CameraInfo != null)
            {
                CameraInfo.TiltAngle = value;
                // Only the single SelectedDrawingSymbol is considered here, not the whole
                // selection, and its snapshot takes the board camera's Rotation rather than the
                // symbol's.
                if (SelectedDrawingSymbol != null)
                {
                    if (SelectedDrawingSymbol.Element.CameraInfo != CameraInfo)
                        SelectedDrawingSymbol.Element.CameraInfo = new DBCameraInfo(
                            CameraInfo.Type,
                            CameraInfo.Distance,
                            CameraInfo.Height,
                            CameraInfo.FieldOfView,
                            CameraInfo.TiltAngle,
                            CameraInfo.Rotation);
                }
                else
                {
                    foreach (DrawingSymbol drawingSymbol in VisibleDrawingSymbols)
                    {
                        if (drawingSymbol.Element.CameraInfo == null)
                        {
                            drawingSymbol.Element.CameraInfo = new DBCameraInfo(
                                0,
                                cameraInfo.Distance,
                                cameraInfo.Height,
                                cameraInfo.FieldOfView,
                                cameraInfo.TiltAngle,
                                CameraInfo.Rotation);
                        }
                        else
                        {
                            // Tilt moves by the step with no limit.
                            drawingSymbol.Element.CameraInfo.TiltAngle = drawingSymbol.Element.CameraInfo.TiltAngle +
                                                                         (CameraInfo.TiltAngle - OldCameraInfo.TiltAngle);
                        }
                    }


                }

            }

            OldCameraInfo = new DBCameraInfo(
                0,
                CameraInfo.Distance,
                CameraInfo.Height,
                CameraInfo.FieldOfView,
                CameraInfo.TiltAngle,
                CameraInfo.Rotation);
            if (notify) NotifyCommittedMutation();
            OnPropertyChanged("CameraTiltAngle");
        }
    }

    /// <summary>
    /// Opens a drawing session on the selected frame, first closing any previous session so its
    /// copies are finished. Without a selected frame no session opens, so copies made by later Adds
    /// are not tracked.
    /// </summary>
    public void BeginDrawing(IDrawingSymbol continuedSymbol = null)
    {
        EndDrawing();
        if (SelectedFrame == null)
            return;
        OpenDrawing drawing = new() { Frame = SelectedFrame };
        DBDrawingElement continued = (continuedSymbol as DrawingSymbol)?.Element;
        // A continued symbol is remembered only if its element is in the selected frame by
        // reference. Its properties are snapshotted now so that EndDrawing can later push the
        // edits made from this state onward.
        if (continued?.Properties != null
            && SelectedFrame.DrawingElements.Any(e => e == continued)) // continued == element already in this frame
        {
            drawing.Continued = continued;
            drawing.ContinuedBefore = SnapshotForLaterFrames(continued);
        }
        _openDrawing = drawing;
    }

    /// <summary>
    /// Pushes edits of already stored elements to later frames; before maps each edited element to
    /// its properties as they were prior to the edit. SaveChanges runs once, and only if some push
    /// reported a change.
    /// </summary>
    public void PushChangeToLaterFrames(IReadOnlyDictionary<DBDrawingElement, Dictionary<string, object>>? before)
    {
        int selectedIndex = TacticalBoards?.IndexOf(SelectedFrame) ?? -1;
        if (before == null || selectedIndex < 0) return;
        bool changed = false;
        foreach ((DBDrawingElement element, Dictionary<string, object> priorProperties) in before)
        {
            // Elements no longer in the selected frame are skipped. The non-short-circuit |= means
            // every element is pushed even after one has reported a change.
            if (SelectedFrame.DrawingElements.Any(e => e == element))
                changed |= Once.CoachBoard.UI.DrawingSymbols.Tools.DrawingSymbolEditElement.PushToLaterFrames(
                    TacticalBoards!, selectedIndex, element, priorProperties);
        }
        if (changed) SaveChanges();
    }

    /// <summary>
    /// Closes the current session. The field is cleared before any work, so a second call, or a
    /// call with no session, does nothing.
    /// </summary>
    public void EndDrawing()
    {
        OpenDrawing drawing = _openDrawing;
        _openDrawing = null;
        if (drawing == null) return;
        // Uses the frame the session started on, not the one selected now; if that frame is no
        // longer in TacticalBoards, nothing is refreshed or pushed.
        int selectedIndex = TacticalBoards?.IndexOf(drawing.Frame) ?? -1;
        if (selectedIndex < 0) return;
        // Pointer-up: refresh every drawn copy.
        bool anything = false;
        foreach ((DBDrawingElement source, DBCoachBoard frame, DBDrawingElement copy) in drawing.Copies)
        {
            // A copy is rebuilt only while its source is still in the session's frame and the copy
            // is still in its target frame; removed ones are skipped.
            if (drawing.Frame.DrawingElements.Any(e => e == source)
                && frame.DrawingElements.Any(e => e == copy))
            {
                DBDrawingElement refreshed = CopyForLaterFrame(source);
                // Properties are replaced in place, so the same copy object stays in its frame's
                // list instead of being swapped for a new element.
                copy.Properties.Clear();
                foreach (KeyValuePair<string, object> property in refreshed.Properties)
                    copy.Properties.Add(property.Key, property.Value);
                anything = true;
            }
        }
        // The continued element's edits are pushed forward against the snapshot taken in
        // BeginDrawing.
        if (drawing.Continued != null
            && drawing.Frame.DrawingElements.Any(e => e == drawing.Continued))
        {
            anything |= Once.CoachBoard.UI.DrawingSymbols.Tools.DrawingSymbolEditElement.PushToLaterFrames(
                TacticalBoards!, selectedIndex, drawing.Continued, drawing.ContinuedBefore);
        }
        // One save covers all refreshed copies and the push.
        if (anything) SaveChanges();
    }
}
