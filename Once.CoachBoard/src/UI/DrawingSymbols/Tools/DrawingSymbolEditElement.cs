using Avalonia;
using Avalonia.Controls.Primitives;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Avalonia.Controls;
using System.Collections;
using System.Collections.ObjectModel;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Provides edit functionality for a drawing symbol element, including position tracking and bounds calculation.
/// </summary>
public class DrawingSymbolEditElement : UserControl
{
    /// <summary>
    /// Absolute (canvas) position; DrawingSymbol.Position keeps the relative one. SetPosition and
    /// SetAbsolutePosition update both together.
    /// </summary>
    private SKPoint position;
    private ICommand? deleteSymbolCommand;

    #region Properties
    
    /// <summary>
    /// Gets the drawing symbol being edited.
    /// </summary>
    public DrawingSymbol DrawingSymbol { get; set; }

    /// <summary>
    /// Gets the outline path of the drawing symbol.
    /// </summary>
    public SKPath OutlinePath { get; set; }
    
    /// <summary>
    /// Gets the width of the drawing symbol.
    /// </summary>
    public float Width { get; set; }

    /// <summary>
    /// Gets the height of the drawing symbol.
    /// </summary>
    public float Height { get; set; }
    
    /// <summary>
    /// Gets or sets the drawing target for UI operations.
    /// </summary>
    public IDrawingTarget DrawingTarget { get; set; }

    public SKPath EditElementOutline { get; set; }

    /// <summary>
    /// True while an in-place editor is open. Default: false.
    /// </summary>
    public virtual bool IsEditorOpen => false;

    /// <summary>
    /// Commits any open inline editor into the model. Default: nothing to commit.
    /// </summary>
    public virtual void CommitOpenEditor()
    {
    }
    
    /// <summary>
    /// True while a pointer-drag interaction is in progress. Default: false.
    /// </summary>
    public virtual bool IsPointerDragActive => false;

    /// <summary>
    /// Aborts an in-progress pointer-drag interaction without committing. Default: nothing.
    /// </summary>
    public virtual void CancelPointerDrag()
    {
    }

    /// <summary>
    /// The context menu shown on right-click. Null by default (no menu).
    /// </summary>
    public virtual Avalonia.Controls.ContextMenu SymbolContextMenu => null;

    /// <summary>
    /// Shows the symbol's context menu at the given canvas-space point. No-op by default.
    /// </summary>
    public virtual void OpenSymbolContextMenu(double x, double y)
    {
    }

    /// <summary>
    /// Captures this symbol's current property dictionary for later comparison — the before
    /// snapshot of an edit transaction. The values are copied by reference.
    /// </summary>
    protected Dictionary<string, object?> SnapshotEditedValues()
    {
        // Returns an empty dictionary when the symbol has no view model, element or properties, so
        // a later push finds nothing to compare.
        var before = new Dictionary<string, object?>();
        IDictionary<string, object>? properties = DrawingSymbol?.ViewModel?.Element?.Properties;
        if (properties == null)
        {
            return before;
        }
        foreach (KeyValuePair<string, object> pair in properties)
        {
            // Only the references are copied; a collection value that is changed in place
            // afterwards also changes in this snapshot and then compares as unchanged.
            before[pair.Key] = pair.Value;
        }
        return before;
    }

    /// <summary>
    /// Propagates values changed in this symbol's (just-committed) edit to every LATER
    /// frame — each value per-key against <paramref name="before"/>: a key that ended up
    /// identical in a later frame is treated as in sync and updated too; one the later
    /// frame already changed its own way is part of that version and left alone.
    /// </summary>
    protected void PushEditedValues(CoachBoardViewModel? viewModel, IReadOnlyDictionary<string, object?> before)
    {
        // The redraw is requested before the frame checks, so the edited frame repaints even when
        // nothing is pushed on.
        if (viewModel == null || before == null)
        {
            return;
        }
        viewModel.CanvasViewControl?.RequestRedraw();
        DBDrawingElement? edited = DrawingSymbol?.ViewModel?.Element;
        if (edited?.Properties == null)
        {
            return;
        }
        // The edited element must belong to the selected frame; otherwise its index in
        // TacticalBoards would not say which frames come later.
        if (viewModel.SelectedFrame?.DrawingElements.Contains(edited) != true)
        {
            return;
        }
        PushToLaterFrames(viewModel.TacticalBoards, viewModel.TacticalBoards.IndexOf(viewModel.SelectedFrame), edited, before);
    }

    /// <summary>
    /// Returns true if at least one value in a later frame was replaced. A negative index, null
    /// frames, null properties or a null snapshot change nothing.
    /// </summary>
    internal static bool PushToLaterFrames(IReadOnlyList<DBCoachBoard>? frames, int index, DBDrawingElement? edited, IReadOnlyDictionary<string, object?>? before)
    {
        bool propagated = false;
        if (frames == null || index < 0 || edited?.Properties == null || before == null)
        {
            return propagated;
        }
        // Only frames after index are touched; earlier frames and the edited frame keep their
        // values.
        for (int i = index + 1; i < frames.Count; i++)
        {
            foreach (DBDrawingElement candidate in frames[i].DrawingElements)
            {
                // The same element is matched across frames by Id, as each frame holds its own
                // copy.
                if (candidate.Id != edited.Id || candidate.Properties == null)
                {
                    continue;
                }
                List<KeyValuePair<string, object?>> changes = new List<KeyValuePair<string, object?>>();
                foreach (string key in before.Keys)
                {
                    // EntryPath is never carried over, and a key removed from the edited element
                    // is skipped.
                    if (key == EntryPathProperty.Key || !edited.Properties.TryGetValue(key, out object? newValue))
                    {
                        continue;
                    }
                    object? oldValue = before[key];
                    // A key is pushed only if the edit changed it and the later frame still holds
                    // the old value. E.g. Color red to blue: a frame with red becomes blue, one
                    // with green stays green.
                    if (SameValue(oldValue, newValue) || !candidate.Properties.TryGetValue(key, out object? candidateValue) || !SameValue(oldValue, candidateValue))
                    {
                        continue;
                    }
                    // Changes are gathered first so the candidate's dictionary is not modified
                    // while its keys are read.
                    changes.Add(new KeyValuePair<string, object?>(key, newValue));
                }
                foreach (KeyValuePair<string, object?> change in changes)
                {
                    candidate.Properties.Remove(change.Key);
                    // Each frame gets its own clone, so later edits in one frame do not leak into
                    // another through a shared object.
                    candidate.Properties.Add(change.Key, DBDrawingElement.ClonePropertyValue(change.Value));
                    propagated = true;
                }
            }
        }
        return propagated;
    }

    private static bool SameValue(object? a, object? b)
    {
        // String collections (player names and numbers) are compared item by item, since two
        // separate collections would not count as equal by reference.
        if (a is ObservableCollection<string> listA && b is ObservableCollection<string> listB)
        {
            return listA.SequenceEqual(listB);
        }
        return DragTransaction.ValuesEqual(a, b);
    }
    
    /// <summary>
    /// Gets or sets the position offset applied when rendering.
    /// </summary>
    public SKPoint PositionOffset { get; set; }

    /// <summary>
    /// Gets the absolute position of the drawing symbol.
    /// </summary>
    public SKPoint Position
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
        }
    }
    
    /// <summary>
    /// Gets or sets the index of the edit point.
    /// </summary>
    public int EditIndex { get; set; }
    
    /// <summary>
    /// Gets or sets the command to delete the symbol.
    /// </summary>
    public ICommand? DeleteSymbolCommand
    {
        get
        {
            return deleteSymbolCommand;
        }
        set
        {
            deleteSymbolCommand = value;
        }
    }
    
    #endregion
    #region Methods

    /// <summary>
    /// Sets the position of the drawing symbol. The position is relative.
    /// </summary>
    /// <param name="position"></param>
    public void SetPosition(SKPoint position)
    {
        Position = DrawingSymbol.ConvertToAbsolutePoint(position);
        DrawingSymbol.Position = position;
    }

    /// <summary>
    /// Sets the position of the drawing symbol using absolute coordinates.
    /// </summary>
    /// <param name="position"></param>
    public void SetAbsolutePosition(SKPoint position)
    {
        Position = position;
        DrawingSymbol.Position = DrawingSymbol.ConvertToRelativePoint(position);
    }

    /// <summary>
    /// Gets the absolute position of the drawing symbol.
    /// </summary>
    /// <returns></returns>
    public SKPoint GetAbsolutePosition()
    {
        return Position;
    }
    
    /// <summary>
    /// Checks if the drawing symbol contains a given point.
    /// </summary>
    /// <param name="point"></param>
    /// <returns>True if the point is within the symbol bounds, false otherwise.</returns>
    public virtual bool ContainsPoint(SKPoint point)
    {
        var pos = Position;
        var size = new SKPoint(Width, Height);
        var rect = new SKRect(pos.X - size.X / 2, pos.Y - size.Y / 2, pos.X + size.X / 2, pos.Y + size.Y / 2);

        // A symbol with no size gets a 20x20 hit box around its position, so it can still be
        // clicked.
        if (Width == 0 && Height == 0)
        {
            size = new SKPoint(20, 20);
            rect = new SKRect(pos.X - size.X / 2, pos.Y - size.Y / 2, pos.X + size.X / 2, pos.Y + size.Y / 2);
        }

        SKRect rotationRect;
        SKPoint transformPoint;
        // For equipment and player symbols the box is mapped through the inverse transform while
        // the point is left as is; MapRect gives the axis-aligned bounds of the mapped box.
        if ((DrawingSymbol.IsEquipmentSymbol || DrawingSymbol.IsPlayerSymbol))
        {
            var matrix = DrawingSymbol.TransformationMatrix;
            matrix = matrix.Invert();
            rotationRect = matrix.MapRect(rect);
            transformPoint = point;
        }
        else
        {
            rotationRect = rect;
            transformPoint = point;
        }
        return rotationRect.Contains(transformPoint);
    }

    /// <summary>
    /// Handles pointer movement for the drawing symbol edit element.
    /// </summary>
    /// <param name="x">The x-coordinate of the pointer.</param>
    /// <param name="y">the y-coordinate of the pointer.</param>
    public virtual void OnPointerMoved(double x, double y)
    {
    }

    /// <summary>
    /// Handles pointer pressed interaction for the drawing symbol edit element.
    /// </summary>
    /// <param name="x">The x-coordinate of the pointer.</param>
    /// <param name="y">The y-coordinate of the pointer.</param>
    public virtual void OnPointerPressed(double x, double y)
    {
    }

    /// <summary>
    /// Handles the release of a pointer event.
    /// </summary>
    /// <param name="x">The x-coordinate of the pointer.</param>
    /// <param name="y">The y-coordinate of the pointer.</param>
    public virtual void OnPointerReleased(double x, double y)
    {
    }
    
    /// <summary>
    /// Once the model changes (e.g. frame change loads a new drawing), this is called to bring the state of the edit element
    /// in sync with the new drawing symbol model.
    /// </summary>
    public virtual void SyncOverlayFromModel(bool rebuildOutlines)
    {
    }

    /// <summary>
    /// Once the model changes within the editing element (e.g. the control point moved), this is called to bring the state
    /// of the edit element in sync with the new drawing symbol model.
    /// </summary>
    public virtual void Update()
    {
    }

    #endregion
}
