/*
 * Hosts a SkiaSharp-drawn coaching board inside an Avalonia user control whose visual tree,
 * resources, styles and name scope are built in code rather than loaded from markup. Pointer,
 * double-tap, context-request and file drag-drop events are wired in the constructor, and changes
 * to the Avalonia drawing properties are routed through OnPropertyChanged to per-property
 * handlers. Attaching to the visual tree re-subscribes to the visible symbol collection and the
 * selection tool's cursor event and loads the field bitmap if none is held. Detaching calls
 * TeardownResources, which unsubscribes and disposes the Skia bitmaps, paths and paints under the
 * same lock the render side uses.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Once.CoachBoard.UI.Controls
{
    public partial class SKCanvasViewControl : UserControl, IDrawingTarget
    {
        #region Properties

        /// <summary>
        /// OnAttachedToVisualTree reads this field, not the CurrentDrawingTool backing field, when
        /// deciding whether to resubscribe to cursor changes.
        /// </summary>
        private DrawingTool currentDrawingTool;
        /// <summary>
        /// Returned by reference through GetEditElementsList, so callers mutate this same list.
        /// </summary>
        private readonly List<List<DrawingSymbolEditElement>> EditElementsList = new List<List<DrawingSymbolEditElement>>();
        public bool symbolFound;
        public SKColor SelectedColor { get; set; } = new(0, 0, 0);
        public List<DrawingSymbolProperty> Properties { get; set; } = new List<DrawingSymbolProperty>();
        private readonly List<DrawingSymbol> Symbols = new List<DrawingSymbol>();
        private readonly List<DrawingSymbol> TempSymbols = new List<DrawingSymbol>();
        private readonly List<List<DrawingSymbol>> BoardSymbolsCollection = [];
        public ObservableCollection<DrawingSymbol> SelectedDrawingSymbols { get; } = new ObservableCollection<DrawingSymbol>();
        /// <summary>
        /// A window in milliseconds, the unit that IsDoubleClick's windowMs parameter compares
        /// against.
        /// </summary>
        private readonly ulong DoubleClickTimeMS = 250;
        private readonly int animationFrame;
        private const int FreshTraceLingerMs = 3000;
        private Popup _contextPopup;
        private SKRect fieldDestRect;
        private const float BoardFillFraction = 0.77f;
        /// <summary>
        /// Both bitmaps are disposed and nulled by TeardownResources under _renderSync. The null
        /// _activeBitmap left behind makes the next attach reload the field.
        /// </summary>
        private SKBitmap _activeBitmap;
        private SKBitmap _pendingBitmap;
        /// <summary>
        /// Compared against a lower-cased extension in CheckIfFileExtensionIsAllowed, so entries
        /// must stay lower-case with a leading dot.
        /// </summary>
        string[] allowedFileExtensionsForDrop = new string[] { ".png", ".jpg", ".jpeg" };
        private bool fieldDirty = true;

        public bool _isRotating;
        public bool _isContextMenuOpened = false;
        private bool _isLeftSelectionPressInProgress;
        private bool _isResizing;
        public List<DrawingSymbol> _selectionSnapshot = new List<DrawingSymbol>();
        public float _selectionRotation;
        private float _lastPointerAngle;
        private SKPoint _rotationAnchorCenter;
        private DrawingSymbol _rotationAnchorSymbol;
        private SKPoint _resizeStartPointer;
        private Dictionary<DrawingSymbol, SKPoint> _resizeStartSizes;
        private Dictionary<DrawingSymbol, SKPoint> _resizeStartPositions;
        private Dictionary<DBDrawingElement, Dictionary<string, object>> _resizeStartValues;
        private DragTransaction _dragTransaction;
        private IPointer _dragPointer;
        /// <summary>
        /// A thread-safe queue, so bitmaps can be enqueued and drained without taking _renderSync.
        /// </summary>
        private readonly ConcurrentQueue<SKBitmap> _bitmapsToDispose = new();
        private SecondaryButtonContextGate _contextGate;

        // Group-drag ghost outline.
        private volatile SKPoint[][] _dragGhost;
        private SKPaint _ghostPaint;
        private SKPath _ghostPath;

        private SKPaint _tracePaint;
        private SKPaint _traceHighlightPaint;
        private SKPath _tracePath;

        private volatile FreshTrace _freshTrace;

        // Set by TeardownResources; guards repeated disposal.
        private volatile bool _detached;

        /// <summary>
        /// Set only at the end of the constructor, after Content, the name scope and the selection
        /// handler exist. Until then OnPropertyChanged returns early.
        /// </summary>
        private bool _propertyDispatchReady;

        /// <summary>
        /// These two fields record exactly which tool and which list received handlers.
        /// TeardownResources can then unsubscribe from those instances even if the bound properties
        /// have since changed.
        /// </summary>
        private SelectionTool _cursorSubscribedTool;
        private ObservableCollection<DrawingSymbol> _subscribedSymbolsList;
        private readonly Canvas _canvas;
        private readonly Grid _grid;
        #endregion

        /// <summary>
        /// The order matters: resources and styles come first, then the tree and name scope, and
        /// only then is _propertyDispatchReady set. Property callbacks raised while Content is
        /// assigned therefore do nothing.
        /// </summary>
        public SKCanvasViewControl()
        {
            var resources = new ResourceDictionary();
            var commonResource = new ResourceDictionary();
            // The same avares URI is given as base and as Source, so the include resolves
            // independently of where the control is declared.
            commonResource.MergedDictionaries.Add(new ResourceInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")) { Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml") });
            resources.MergedDictionaries.Add(commonResource);

            Resources = resources;
            this.Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard")) { Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml") });

            // Without this flag Avalonia does not route DragEnter, DragOver or Drop to the
            // control, and file import by dropping never fires.
            DragDrop.SetAllowDrop(this, true);

            var root = new Grid();
            // Two equal star columns. The canvas sets no Grid.Column, so it sits in column 0 and
            // spans only the left half of the host's width.
            var host = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            var canvas = new Canvas { Background = Brushes.Transparent, Name = "canvas" };
            _canvas = canvas;
            host.Children.Add(canvas);
            root.Children.Add(host);
            // Added to root after host in the same cell, so this grid is drawn above the canvas.
            var grid = new Grid { Name = "grid" };
            _grid = grid;
            root.Children.Add(grid);
            Content = root;

            // Names are not registered automatically for controls created in code. Registering
            // them lets lookups of "canvas" and "grid" through this control's scope succeed.
            var scope = new NameScope();
            NameScope.SetNameScope(this, scope);
            scope.Register("canvas", canvas);
            scope.Register("grid", grid);

            _propertyDispatchReady = true;

            // Any add, remove, replace or reset of the selection triggers a redraw, so selection
            // visuals follow the collection without explicit calls.
            SelectedDrawingSymbols.CollectionChanged += (_, _) =>
            {
                RequestRedraw();
            };

            // Mouse events
            PointerPressed += OnPointerPressed;
            PointerReleased += OnPointerReleased;
            PointerMoved += OnPointerMoved;
            PointerCaptureLost += OnPointerCaptureLost;
            DoubleTapped += SKCanvasViewControl_DoubleTapped;
            ContextRequested += OnContextRequested;

            // Drag & Drop events
            AddHandler(DragDrop.DragEnterEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, DropFileOnCanvas, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        #region Overrides

        /// <summary>
        /// The drag cancel and the committed-mutation notice run before BoardViewModel is
        /// reassigned, so both still see the previous view model. A DataContext that is not a
        /// CoachBoardViewModel leaves BoardViewModel null and loads no bitmap.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            CancelActiveDragTransaction();
            NotifyCommittedMutation();

            BoardViewModel = DataContext as CoachBoardViewModel;

            if (BoardViewModel != null)
            {
                LoadFieldBitmap();
            }
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            // Only fills the view model when OnDataContextChanged has not already set it, for
            // example when DataContext was assigned before attachment.
            if (BoardViewModel == null)
            {
                BoardViewModel = DataContext as CoachBoardViewModel;
            }

            // Reconnects after a detach; handlers are removed before being added, so this stays idempotent.
            _detached = false;

            // The pattern match also skips a null collection. In that case nothing is subscribed
            // and TeardownResources has nothing to remove.
            if (VisibleDrawingSymbols is ObservableCollection<DrawingSymbol> bound)
            {
                _subscribedSymbolsList = bound;
                bound.CollectionChanged -= OnDrawingSymbols_CollectionChanged;
                bound.CollectionChanged += OnDrawingSymbols_CollectionChanged;
            }

            // The -= before += keeps a single subscription when attach runs more than once for the
            // same tool.
            if (currentDrawingTool is SelectionTool current)
            {
                _cursorSubscribedTool = current;
                current.ChangeCursorEventHandler -= St_ChangeCursorEventHandler;
                current.ChangeCursorEventHandler += St_ChangeCursorEventHandler;
            }

            // After a teardown _activeBitmap is null, so reattaching reloads the field. An already
            // loaded bitmap is kept.
            if (_activeBitmap == null)
            {
                LoadFieldBitmap();
            }

            RequestRedraw();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);

            TeardownResources();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // The base constructor and its first Content assignment invoke this before the backing fields and subscriptions exist.
            if (!_propertyDispatchReady)
            {
                return;
            }

            if (change.Property == CurrentDrawingToolProperty)
            {
                OnCurrentDrawingToolPropertyChanged(change);
            }
            else if (change.Property == VisibleDrawingSymbolsProperty)
            {
                OnDrawingSymbolsPropertyChanged(change);
            }
            else if (change.Property == DrawingSymbolsProperty)
            {
                // A new symbol collection clears the selection, so symbols from the old collection
                // cannot stay selected.
                DropSelection();
            }
            else if (change.Property == SelectedDrawingSymbolProperty)
            {
                OnSelectedDrawingSymbolPropertyChanged(change);
            }
            else if (change.Property == DrawingToolCategoryProperty)
            {
                OnDrawingToolCategoryChanged(change);
            }
            else if (change.Property == IsInEditModeProperty)
            {
                OnIsInEditModePropertyChanged(change);
            }
        }

        /// <summary>
        /// Called from OnDetachedFromVisualTree. Idempotent.
        /// </summary>
        internal void TeardownResources()
        {
            // _detached is checked before anything else, so a second call neither re-notifies nor
            // double-disposes.
            if (_detached)
            {
                return;
            }

            // Any gesture is cancelled and its commit notice sent before _detached is set and
            // resources are freed. Those calls therefore run against live state.
            CancelActiveDragTransaction();
            NotifyCommittedMutation();
            _detached = true;

            // Paired with the handler registered in the current drawing tool setter, regardless of what that tool has become since.
            if (_cursorSubscribedTool != null)
            {
                _cursorSubscribedTool.ChangeCursorEventHandler -= St_ChangeCursorEventHandler;
                _cursorSubscribedTool = null;
            }

            if (_subscribedSymbolsList != null)
            {
                _subscribedSymbolsList.CollectionChanged -= OnDrawingSymbols_CollectionChanged;
                _subscribedSymbolsList = null;
            }

            // Held while disposing, so rendering code that takes the same lock never uses a
            // bitmap, image or path midway through disposal.
            lock (_renderSync)
            {
                tmpCanvas?.Dispose();
                tmpCanvas = null;
                tmpBitmap?.Dispose();
                tmpBitmap = null;
                _activeBitmap?.Dispose();
                _activeBitmap = null;
                _pendingBitmap?.Dispose();
                _pendingBitmap = null;
                CleanupBitmaps();
                DropLayers();
                _shown?.Dispose();
                _shown = null;

                // Cached icon paths are disposed first and the dictionary is cleared afterwards,
                // so no disposed path stays reachable through the cache.
                foreach (var s in _iconCache.Values)
                {
                    s.Dispose();
                }

                _iconCache.Clear();
                _rotateIconPath = null;
                _ghostPaint?.Dispose();
                _ghostPaint = null;
                _ghostPath?.Dispose();
                _ghostPath = null;
                _tracePaint?.Dispose();
                _tracePaint = null;
                _traceHighlightPaint?.Dispose();
                _traceHighlightPaint = null;
                _tracePath?.Dispose();
                _tracePath = null;
            }
        }

        #endregion

        /// <summary>
        /// Move is offered only when the data carries at least one file. Non-file data gets None,
        /// and Handled is set in every case so parents do not process the event.
        /// </summary>
        private void OnDragOver(object? sender, DragEventArgs e)
        {
            e.Handled = true;
            if (e.DataTransfer.Contains(DataFormat.File))
            {
                var items = e.DataTransfer.TryGetFiles();
                if (items != null && items?.Count() > 0)
                {
                    e.DragEffects = DragDropEffects.Move;
                }
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
            return;
        }

        /// <summary>
        /// The extension is lower-cased before lookup. For example, "pitch.JPG" gives ".jpg" and is
        /// allowed, "notes.txt" gives ".txt" and is rejected, and a name without an extension gives
        /// "" and is rejected, as does a null or empty path.
        /// </summary>
        private bool CheckIfFileExtensionIsAllowed(string filePath)
        {
            bool isAllowed = false;

            if (!string.IsNullOrEmpty(filePath))
            {
                string fileExtensionInFilePath = Path.GetExtension(filePath).ToLower();
                if (allowedFileExtensionsForDrop.Contains(fileExtensionInFilePath))
                {
                    isAllowed = true;
                }
            }

            return isAllowed;
        }

        /// <summary>
        /// Each dropped item is imported separately through ImportImageCommand. Items without a
        /// local path, missing on disk, or with a disallowed extension are skipped, so a mixed drop
        /// imports only its valid images.
        /// </summary>
        private void DropFileOnCanvas(object? sender, DragEventArgs e)
        {
            e.Handled = true;
            if (!e.DataTransfer.Contains(DataFormat.File))
                return;

            var items = e.DataTransfer.TryGetFiles();
            if (items == null) return;

            foreach (var item in items)
            {
                var file = item.TryGetLocalPath();
                if (item != null && file != null && File.Exists(file))
                {
                    if (CheckIfFileExtensionIsAllowed(file))
                    {
                        var filePath = file;
                        (this.DataContext as CoachBoardViewModel)?.ImportImageCommand.Execute(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Any open popup is closed first, so at most one context popup exists at a time. The popup
        /// offers a single Paste action bound to the view model's paste command.
        /// </summary>
        private void ShowContextPopup(PointerPressedEventArgs e)
        {
            Canvas? canvas = _canvas;
            if (canvas is null)
            {
                return;
            }

            CloseContextPopup();

            var panel = new StackPanel { Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(187, 38, 39, 41)) };
            {
                var paste = new Button
                {
                    Content = BoardViewModel?.CoachBoard_MenuItem_Paste,
                    FontSize = 14,
                    Foreground = Brushes.White,
                    Background = Brushes.Transparent,
                    FontWeight = FontWeight.Bold,
                    Padding = new Thickness(5),
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                paste.PointerEntered += (_, __) => { paste.Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(255, 38, 39, 41)); };
                paste.PointerExited += (_, __) => { paste.Background = Brushes.Transparent; };
                // The popup closes after the paste command runs, whether or not a view model was
                // present.
                paste.Click += (s, a) =>
                {
                    (this.DataContext as CoachBoardViewModel)?.PasteSelectedSymbolsCommand?.Execute(null);
                    CloseContextPopup();
                };
                panel.Children.Add(paste);
            }

            var masterBorder = new Border
            {
                Child = panel,
                CornerRadius = new CornerRadius(0, 5, 5, 0),
                BorderBrush = Brushes.Transparent,
                Background = Brushes.Transparent
            };

            // Marking the press handled stops it from reaching the board's own pointer handlers
            // beneath, so clicking the popup chrome only dismisses it.
            masterBorder.PointerPressed += (s, args) =>
            {
                args.Handled = true;
                CloseContextPopup();
            };

            var popup = new Popup
            {
                Child = masterBorder,
                PlacementTarget = canvas,
                IsLightDismissEnabled = true,
                Topmost = true
            };
            _contextPopup = popup;

            // Light-dismiss closes the popup without CloseContextPopup, so this handler is what
            // clears the stored reference in that case.
            popup.Closed += (s, a) =>
            {
                _contextPopup = null;
            };
            popup.IsOpen = true;
            popup.Placement = PlacementMode.Pointer;
        }

        /// <summary>
        /// Does nothing when no popup is open. The field is nulled here as well as in Closed, so it
        /// is cleared even if Closed has not run yet.
        /// </summary>
        private void CloseContextPopup()
        {
            Popup? popup = _contextPopup;
            if (popup is null)
            {
                return;
            }

            popup.IsOpen = false;
            _contextPopup = null;
        }

        /// <summary>
        /// These accessors return the live lists rather than copies. Changes made through them
        /// affect the control's own state.
        /// </summary>
        public List<List<DrawingSymbolEditElement>> GetEditElementsList => EditElementsList;
        public CoachBoardViewModel GetBoardViewModel => BoardViewModel;
        public List<DrawingSymbol> GetSymbols => Symbols;
        public List<DrawingSymbol> GetTempSymbols => TempSymbols;
        /// <summary>
        /// Returns false without consulting the group check when no view model is bound.
        /// </summary>
        public bool IsGroupActive { get => BoardViewModel != null && SelectedSymbolsAreFullyInGroup(); }
        public List<List<DrawingSymbol>> GetBoardSymbolsCollection => BoardSymbolsCollection;
        public List<DrawingSymbolEditElement> GetEditElements => EditElements;

        // Update the EditElements list with a new list
        public void UpdateEditElements(List<DrawingSymbolEditElement> newEditElements)
        {
            EditElements.Clear();
            EditElements = newEditElements;
        }

        #region Mouse Handling

        public SKPoint? LastPointerCanvasPosition { get; set; }
        public bool CopyOperationIsPressed { get; set; }

        /// <summary>
        /// All bounds are inclusive. With a 250 ms window and tolerance 4, presses 200 ms apart at
        /// (10,10) and (13,12) count as a double click, because dx 3 and dy 2 are both at most 4. A
        /// second press at (15,10) does not, because dx 5 exceeds 4.
        /// </summary>
        internal static bool IsDoubleClick(ulong elapsedMs, ulong windowMs, Point previous, Point current, double tolerance = DoubleClickDistance)
            => elapsedMs <= windowMs
            && Math.Abs(current.X - previous.X) <= tolerance
            && Math.Abs(current.Y - previous.Y) <= tolerance;

        /// <summary>
        /// Mouse input always uses the fixed DoubleClickDistance. Other pointer types use half the
        /// smaller side of the platform's double-tap size; for example, a 16 by 12 area gives a
        /// tolerance of 6. Without settings, DefaultDoubleTapSize is used.
        /// </summary>
        internal static double DoubleClickTolerance(PointerType pointerType, IPlatformSettings? settings)
        {
            if (pointerType == PointerType.Mouse)
            {
                return DoubleClickDistance;
            }

            var threshold = settings?.GetDoubleTapSize(pointerType) ?? DefaultDoubleTapSize;
            return Math.Min(threshold.Width, threshold.Height) / 2;
        }

        private KeyModifiers keyModifiers;
        public KeyModifiers KeyModifiers { get => keyModifiers; set => keyModifiers = value; }
        public bool IsPointerPressed;
        public int clickNo;
        private ulong LastTimestamp;

        private const double DoubleClickDistance = 4;
        private Point _lastPressPoint;

        private List<DrawingSymbolEditElement> EditElements;
        private DrawingSymbolEditElement _multiDragOwner;
        private int insertIndex;

        private int _passWanted;
        private int _edited;
        private long _editedAt;
        private long _editSeenByClock;
        private SKRect[] _animatedBoxes;
        private HashSet<DrawingSymbol> _symbolsBeforeGesture;

        private SKPath _rotateIconPath;
        private readonly Dictionary<string, SKPath> _iconCache = new Dictionary<string, SKPath>();
        /// <summary>
        /// The lock taken by TeardownResources around all Skia disposal. Code touching these
        /// bitmaps, layers and paths must take it too.
        /// </summary>
        private readonly object _renderSync = new object();
        private SKBitmap tmpBitmap;
        private SKCanvas tmpCanvas;
        private List<(SKBitmap bitmap, DrawingSymbol symbol)> _layers;
        private List<DrawingSymbol> _layeredSymbols;
        /// <summary>
        /// 60 MiB, which is 62,914,560 bytes.
        /// </summary>
        private const long LayerBytes = 60L * 1024 * 1024;
        private SKImage _shown;
        public PointerPointProperties properties;
        #endregion

        #region Drawing Properties

        /// <summary>
        /// SetAndRaise stores the value and raises a change only when it differs. The change then
        /// reaches OnPropertyChanged, which dispatches to the matching handler.
        /// </summary>
        public DrawingTool CurrentDrawingTool
        {
            get { return this._currentDrawingTool; }
            set { SetAndRaise(CurrentDrawingToolProperty, ref this._currentDrawingTool, value); }
        }
        public ObservableCollection<DrawingSymbol> DrawingSymbols
        {
            get { return this._drawingSymbols; }
            set { SetAndRaise(DrawingSymbolsProperty, ref this._drawingSymbols, value); }
        }

        public ObservableCollection<DrawingSymbol> VisibleDrawingSymbols
        {
            get { return this._visibleDrawingSymbols; }
            set { SetAndRaise(VisibleDrawingSymbolsProperty, ref this._visibleDrawingSymbols, value); }
        }
        public bool IsInEditMode
        {
            get { return this._isInEditMode; }
            set { SetAndRaise(IsInEditModeProperty, ref this._isInEditMode, value); }
        }
        public DrawingSymbol SelectedDrawingSymbol
        {
            get { return this._selectedDrawingSymbol; }
            set { SetAndRaise(SelectedDrawingSymbolProperty, ref this._selectedDrawingSymbol, value); }
        }
        public DrawingSymbolProperty SelectedProperty { get; set; }

        private DrawingTool _currentDrawingTool;
        private ObservableCollection<DrawingSymbol> _drawingSymbols;
        private ObservableCollection<DrawingSymbol> _visibleDrawingSymbols;
        private bool _isInEditMode;
        private DrawingSymbol _selectedDrawingSymbol;
        private DrawingSymbol? _selectedSymbol;
        private DrawingToolCategory _drawingToolCategory;

        private CoachBoardViewModel? BoardViewModel { get; set; }
        public List<DrawingSymbol>? AvailableSymbols { get; set; }
        /// <summary>
        /// A plain CLR property, not an Avalonia one. Assigning the same instance again is ignored
        /// by reference comparison, so OnSelectedSymbolChanged runs only for a different object,
        /// including a change to or from null.
        /// </summary>
        public DrawingSymbol? SelectedSymbol
        {
            get => _selectedSymbol;
            set
            {
                if (ReferenceEquals(_selectedSymbol, value))
                {
                    return;
                }

                _selectedSymbol = value;
                OnSelectedSymbolChanged(value);
            }
        }
        public DrawingToolCategory DrawingToolCategory
        {
            get { return _drawingToolCategory; }
            set { SetAndRaise(DrawingToolCategoryProperty, ref this._drawingToolCategory, value); }
        }
        #endregion

        public Action<int, int> FieldBitmapSizeChanged;
    }
}
