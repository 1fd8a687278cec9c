using Avalonia;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Windows.Input;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Base class for drawing tools.
/// </summary>
public abstract class DrawingTool
{
    #region Properties

    /// <summary>
    /// Gets or Sets the number of steps for the tool.
    /// </summary>
    public int StepCount = 0;
    private int currentStep = 0;

    /// <summary>
    /// A category this tool belongs to.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// Gets the name of the drawing tool.
    /// </summary>
    public string? Name { get; protected set; }

    /// <summary>
    /// Gets the drawing symbol used by the drawing tool.
    /// </summary>
    public DrawingSymbol DrawingSymbol { get; set; }

    /// <summary>
    /// Gets or Sets the current drawing symbol.
    /// </summary>
    public IDrawingSymbol? CurrentDrawingSymbol { get; set; }

    /// <summary>
    /// Gets or Sets the command for deleting the drawing symbol.
    /// </summary>
    public ICommand? DeleteSymbolCommand { get; set; }

    /// <summary>
    /// Occurs when the tool status changes.
    /// </summary>
    public event EventHandler? OnToolStatusChange;

    /// <summary>
    /// Gets or sets the index of the current step in the drawing process.
    /// </summary>
    /// <remarks>Each call of OnPointerPressed increments this value. 
    /// OnPointerReleased does not return it to its previous value. 
    /// Used for understanding how far we've gone in the drawing. 
    /// Step count helps in determining when the current symbol has been drawn and we need to stop adding points with mouse pointer
    /// and we need to redraw it that includes the dash (PolylineSymbol).
    /// </remarks>
    public int CurrentStep 
    {
        get
        {
            return currentStep;
        }
        set
        {
            currentStep = value;
        }
    }

    #endregion

    #region Private Properties
    private IDrawingTarget DrawingTarget { get; set; }
    private bool IsPointerPressed { get; set; }
    private bool IsDragging { get; set; }
    private Avalonia.Point DragOriginPoint { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the drawing target for the drawing tool.
    /// </summary>
    public void SetTarget(IDrawingTarget target)
    {
        this.DrawingTarget = target;
    }

    /// <summary>
    /// Gets the drawing target for the drawing tool.
    /// </summary>
    public IDrawingTarget GetTarget()
    {
        return this.DrawingTarget;
    }

    /// <summary>
    /// Called to draw the current drawing onto the canvas.
    /// </summary>
    public virtual void OnDraw(SKCanvas canvas)
    {
    }

    /// <summary>
    /// Handles pointer press events. Called in SKCanvasControl.
    /// </summary>
    public void OnPointerPressed(ClickArgs args)
    {
        // The press point is stored so a later move can tell a drag from a click.
        IsPointerPressed = true;
        DragOriginPoint = args.ClickPoint;
        OnClick(args);
        // The step is raised after OnClick, so OnClick sees the count before this press.
        CurrentStep++;
    }

    /// <summary>
    /// Handles pointer release events. Called in SKCanvasControl.
    /// </summary>
    public void OnPointerReleased(ClickArgs args)
    {
        // OnEndDragging is called with null args, so overrides must not read them.
        if (IsDragging)
        {
            OnEndDragging(null);
        }
        IsPointerPressed = false;
        IsDragging = false;
        OnPointerReleased();
    }

    /// <summary>
    /// Handles pointer move events. Called in SKCanvasControl.
    /// </summary>
    public void OnPointerMoved(MouseMoveArgs args)
    {
        if (IsPointerPressed && !IsDragging)
        {
            DragArgs dragArgs = new DragArgs();
            dragArgs.DragOrigin = DragOriginPoint;
            dragArgs.CurrentPoint = args.PointerPosition;
            // A drag starts only once the pointer has moved off the press point; a press and
            // release in place stays a click.
            if (dragArgs.DragOrigin != dragArgs.CurrentPoint)
            {
                IsDragging = true;
                OnStartDragging(dragArgs);
            }
        }
        if (IsDragging)
        {
            // This second args object has no DragOrigin; OnDragging only gets the current point.
            DragArgs dragArgs = new DragArgs();
            dragArgs.CurrentPoint = args.PointerPosition;
            OnDragging(dragArgs);
        }
        OnMouseMove(args);
    }

    /// <summary>
    /// Finishes the drawing tool operation.
    /// </summary>
    public virtual void Finish()
    {
    }

    /// <summary>
    /// Ends the edit.
    /// </summary>
    /// <param name="force"></param>
    public virtual void EndEdit(bool force)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when the user clicks on the drawing area.
    /// </summary>
    /// <param name="point"></param>
    public virtual void OnClick(ClickArgs args)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when an ongoing pointer drag interaction has finished.
    /// </summary>
    public virtual void OnPointerReleased()
    {
    }

    /// <summary>
    /// Called when dragging starts.
    /// </summary>
    /// <param name="origin"></param>
    public virtual void OnStartDragging(DragArgs args)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when an ongoing drag occurs.
    /// </summary>
    /// <param name="current"></param>
    public virtual void OnDragging(DragArgs args)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when dragging ends.
    /// </summary>
    /// <param name="origin"></param>
    public virtual void OnEndDragging(DragArgs args)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when the user double-clicks on the drawing area.
    /// </summary>
    /// <param name="point"></param>
    public virtual void OnDblClick(ClickArgs args)
    {
        OnToolStatusChange?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Called when the mouse overs over the control.
    /// </summary>
    /// <param name="point"></param>
    public virtual void OnMouseMove(MouseMoveArgs args)
    {
    }

    /// <summary>
    /// Hides the resize tool.
    /// </summary>
    public virtual void HideResizeTool()
    {
        var viewModel = (GetTarget() as SKCanvasViewControl)?.GetDataContext() as CoachBoardViewModel;
        if (viewModel == null)
        {
            return;
        }
        viewModel.IsResizeToolActive = false;
    }

    /// <summary>
    /// Displays the resize tool.
    /// </summary>
    public virtual void ShowResizeTool()
    {
        var viewModel = (GetTarget() as SKCanvasViewControl)?.GetDataContext() as CoachBoardViewModel;
        if (viewModel != null)
        {
            // The flag is only set when false, so listeners to its change are not triggered again.
            if (!viewModel.IsResizeToolActive)
            {
                viewModel.IsResizeToolActive = true;
            }
        }
    }
    #endregion
}
