/*
 * Holds the bindable state of the coach board view model and the command that imports an image
 * onto the board. An import takes its image from one of three places on desktop: a file or bitmap
 * on the clipboard, a given path, or an open dialog. On the web it uses the browser's file picker.
 * In both cases the image bytes are stored as Base64 on a new ImageSymbol. The symbol is added to
 * the current tool's target between BeginDrawing and EndDrawing, and the UI thread then selects it
 * with the resize tool on. Most setters raise change notifications by string name, and some also
 * raise notifications for dependent names or refresh whether StepForward and StepBackward can run.
 * Rotation and Duration call NotifyCommittedMutation only when the value really changes. The
 * CameraInfo setter and the Rotation setter both refresh the OldCameraInfo snapshot, which
 * Rotation uses to compute how far each visible symbol turns.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Helper;
using Once.VideoAnalyser.Localization;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    public DBCoachBoard? RightClickSelectedFrame { get; set; }
    public WndPresentationWindow WndPresentationWindow { get; set; }

    /// <summary>
    /// Raises a change notification on every set, even when the value is unchanged.
    /// </summary>
    public float PulseRadius
    {
        get { return pulseRadius; }
        set
        {
            pulseRadius = value;
            OnPropertyChanged("PulseRadius");
        }
    }

    /// <summary>
    /// Does nothing outside edit mode or without a canvas. The parameter picks the source: a Visual
    /// means the clipboard, a string is a path, and null opens the dialog. Any other type leaves
    /// the path empty, so nothing is imported. Being async void, it catches every failure and logs
    /// it remotely rather than letting it escape to the caller.
    /// </summary>
    private async void ExecuteImportImage(object? parameter)
    {
        if(!IsInEditMode)
            return;
        if (CanvasViewControl == null)
            return;
        try
        {
            if (!CommonViewModel.ApplicationTypeIsWeb)
            {
                string filePath = string.Empty;

                if (parameter != null)
                {
                    // The visual only serves to find its TopLevel, whose clipboard is read.
                    if (parameter is Visual visual)
                    {
                        var topLevel = TopLevel.GetTopLevel(visual);
                        if (topLevel == null)
                            return;

                        var clipboard = topLevel.Clipboard;
                        if (clipboard == null)
                            return;

                        // Files on the clipboard are tried first, so a copied file is used as it
                        // is. Only when none fits is a bitmap on the clipboard written to a
                        // temporary PNG.
                        filePath = await TryGetImageFileFromClipboardAsync(clipboard);

                        if (string.IsNullOrEmpty(filePath))
                            filePath = await TrySaveClipboardBitmapAsync(clipboard);
                    }
                    else if (parameter is string p)
                    {
                        filePath = p;
                    }
                }
                else
                {
                    filePath = await CommonViewModel.DialogService.ShowOpenImageDialog(Labels.GetLabel("Toolbar_ToolImportImage_Tooltip"));
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    // The Uri constructor needs an absolute path or URI; a relative one throws and
                    // ends in the catch block below.
                    Uri uri = new Uri(filePath);
                    // The extension test ignores case, so a path ending in ".PNG" counts as PNG.
                    // The flag goes to the resize helper together with the local path.
                    bool isPng = Path.GetExtension(uri.AbsolutePath).Equals(".png", StringComparison.CurrentCultureIgnoreCase);

                    IDrawingTarget target = CurrentToolbarTool.GetTarget();

                    ImageSymbol symbol = new ImageSymbol(null)
                                         {
                                             ImageFilepath = filePath,
                                             AspectRatioLocked = true,
                                             Position = new SKPoint(0.5f, 0.5f)
                                         };

                    // decode image, resize it if needed
                    byte[] resizedImageBytes = BitmapExtensions.ResizeImageIfNeeded(uri.LocalPath, 1, isPng);
                    // The decoded and possibly resized bytes are kept inline on the symbol as
                    // Base64, next to the original file path.
                    symbol.Base64Content = Convert.ToBase64String(resizedImageBytes);

                    // The finally block keeps BeginDrawing and EndDrawing paired even when adding
                    // or sizing the symbol throws.
                    BeginDrawing(null);
                    DrawingSymbol? drawingSymbol;
                    try
                    {
                        // The target returns the symbol it actually placed, or null; only that
                        // returned instance gets its size set from its CanvasSize.
                        drawingSymbol = target.AddDrawingSymbol(symbol, this);

                        if (drawingSymbol != null)
                        {
                            // Item1 of the computed size and position becomes the absolute size,
                            // and LockedAspectRatio is then reset to 0 on the symbol built here.
                            var val = symbol.SetInitialSizeAndPosition(drawingSymbol.CanvasSize);
                            drawingSymbol.SetAbsoluteSize(val.Item1);
                            symbol.LockedAspectRatio = 0;

                            if (drawingSymbol is ImageSymbol ds)
                                ds.CenterSymbol();
                        }
                    }
                    finally
                    {
                        EndDrawing();
                    }

                    // A null result means the target did not take the symbol, so there is nothing
                    // to select.
                    if (drawingSymbol == null)
                        return;

                    // Runs on the UI thread, switches to the Selection tool and selects the symbol
                    // built here. It also turns the resize tool on, which the IsResizeToolActive
                    // getter reports only while edit mode lasts.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        Task.Delay(100);
                        CanvasViewControl.SetToolbarTool("Selection");
                        CanvasViewControl.SetSelectedDrawingSymbol(symbol);
                        IsResizeToolActive = true;
                    });
                }
            }
            else
            {
                // The browser picker comes from the TopLevel of ModalContainer and is limited to
                // the types returned by GetPngFileTypes.
                var topLevel = TopLevel.GetTopLevel(ModalContainer);
                var storageProvider = topLevel.StorageProvider;

                var options = new FilePickerOpenOptions
                              {
                                  Title = "Import image",
                                  FileTypeFilter = GetPngFileTypes()
                              };

                var file = await storageProvider.OpenFilePickerAsync(options);
                // An empty or null selection ends the import without any change to the board.
                if (file == null || file.Count == 0)
                {
                    Console.WriteLine("No file selected");
                    return;
                }

                Console.WriteLine($"file: {file}");
                Console.WriteLine($"filePath: {file?.FirstOrDefault()?.Path}");
                Console.WriteLine($"name: {file?.FirstOrDefault()?.Name}");

                // The whole file is read into memory. Unlike the desktop path, these bytes are not
                // resized, and the same array feeds both the Base64 content and the size decode.
                await using var stream = await file[0].OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var content = memoryStream.ToArray();


                IDrawingTarget target = CurrentToolbarTool.GetTarget();

                // Only the picked file's name is stored as ImageFilepath, and LockedAspectRatio is
                // set to 0 from the start.
                ImageSymbol symbol = new ImageSymbol(null)
                                     {
                                         ImageFilepath = file[0].Name,
                                         AspectRatioLocked = true,
                                         Position = new SKPoint(0.5f, 0.5f), 
                                         Base64Content = Convert.ToBase64String(content),
                                         LockedAspectRatio = 0,
                                     };


                BeginDrawing(null);
                DrawingSymbol? drawingSymbol;
                try
                {
                    drawingSymbol = target.AddDrawingSymbol(symbol, this);

                    if (drawingSymbol != null)
                    {
                        int width = 0, height = 0;
                        // SKBitmap.Decode returns null for data it cannot decode, in which case
                        // width and height stay 0. For example, an 800×600 PNG gives
                        // SetAbsoluteSize(800, 600) before InitFit runs.
                        using var bitmap = SKBitmap.Decode(content);
                        if (bitmap != null)
                        {
                            width = bitmap.Width;
                            height = bitmap.Height;
                            Console.WriteLine($"Width: {width}, Height: {height}");
                        }

                        drawingSymbol.SetAbsoluteSize(new SKPoint(width, height));

                        if (drawingSymbol is ImageSymbol ds)
                            ds.InitFit();


                    }
                }
                finally
                {
                    EndDrawing();
                }

                if (drawingSymbol == null)
                    return;

                    // Post queues the selection step and returns at once, without awaiting it as
                    // the desktop path does.
                    Dispatcher.UIThread.Post(() =>
                      {
                          Task.Delay(40);
                          CanvasViewControl.SetToolbarTool("Selection");
                          CanvasViewControl.SetSelectedDrawingSymbol(symbol);
                          IsResizeToolActive = true;
                      });
            }
        }
        catch (Exception ex)
        {
            // Failures from both branches end up here, including picker, stream, Uri and decode
            // errors; nothing is shown to the user from this method.
            CoachBoardLog.TryLogToRemote("CoachBoard.ImportImage.Error", ex.ToString());
        }
    }

    /// <summary>
    /// Walks the clipboard files in order and returns the first one that has a local path and
    /// passes IsSupportedImageFile. Items without a local path are skipped. A null file list, or no
    /// match, gives an empty string.
    /// </summary>
    private static async Task<string> TryGetImageFileFromClipboardAsync(IClipboard clipboard)
    {
        var files = await clipboard.TryGetFilesAsync();
        if (files == null)
            return string.Empty;

        foreach (var file in files)
        {
            string filePath = file.TryGetLocalPath() ?? string.Empty;
            if (string.IsNullOrEmpty(filePath))
                continue;

            if (IsSupportedImageFile(filePath))
                return filePath;
        }

        return string.Empty;
    }

    /// <summary>
    /// Writes the clipboard bitmap to a randomly named PNG in a subfolder of the temp directory and
    /// returns its path, or an empty string when the clipboard holds no bitmap. CreateDirectory has
    /// no effect when the folder already exists, and the bitmap is disposed after saving. This
    /// method does not delete the files it writes.
    /// </summary>
    private static async Task<string> TrySaveClipboardBitmapAsync(IClipboard clipboard)
    {
        using var bitmap = await clipboard.TryGetBitmapAsync();
        if (bitmap == null)
            return string.Empty;

        string imagesDirectory = Path.Combine(Path.GetTempPath(), "AlraLia", "ClipboardImages");
        Directory.CreateDirectory(imagesDirectory);

        // GetRandomFileName yields a name such as "x1y2z3ab.c4d", and ChangeExtension swaps its
        // extension for ".png".
        string filePath = Path.Combine(imagesDirectory, Path.ChangeExtension(Path.GetRandomFileName(), ".png"));
        bitmap.Save(filePath);

        return filePath;
    }

    /// <summary>
    /// Requires the file to exist, then compares the extension in lower case. For example,
    /// "photo.JPEG" is accepted, while ".gif" files and names without an extension are rejected.
    /// </summary>
    internal static bool IsSupportedImageFile(string filePath)
    {
        if (!File.Exists(filePath))
            return false;

        string extension = Path.GetExtension(filePath).ToLowerInvariant();
        return extension is ".png" or ".jpg" or ".jpeg";
    }


    public event EventHandler? EnableHotkeysEvent;
    public event EventHandler? DisableHotkeysEvent;

    /// <summary>
    /// Most commands can only be assigned within this class; those with public setters can also be
    /// replaced from outside.
    /// </summary>
    public Command GoBackCommand { get; private set; }
    public Command ToggleDrawingToolCommand { get; private set; }
    public Command DeleteSymbolCommand { get; set; }
    public Command ShowColorsDialogCommand { get; private set; }
    public Command ShowEquipmentDialogCommand { get; private set; }
    public Command MakeScreenshotCommand { get; private set; }
    public Command ShowEditTrainingCommand { get; private set; }
    public Command ShowDesignPlayerDialogCommand { get; private set; }
    public Command RotateEquipmentSymbolCommand { get; set; }
    public Command CloseContextMenu { get; set; }
    public Command ToggleFullScren { get; set; }
    public Command PresentationWindowCommand { get; set; }
    public Command ResizeElementsCommand { get; set; }
    public Command AddNewFrameCommand { get; private set; }
    public Command InsertAfterNewFrameCommand { get; private set; }
    public Command InsertBeforeNewFrameCommand { get; private set; }
    public Command RightClickDeleteFrameCommand { get; private set; }
    public Command RemoveCurrentFrameCommand { get; private set; }
    public Command SelectFrameCommand { get; private set; }
    public Command StepBackwardCommand { get; private set; }
    public Command StepForwardCommand { get; private set; }
    public Command PlayAnimationCommand { get; private set; }
    public Command PauseAnimationCommand { get; private set; }
    public Command IncreaseTransitionDurationCommand { get; private set; }
    public Command DecreaseTransitionDurationCommand { get; private set; }
    public Command PulsatePlayerCommand { get; set; }
    public Command ImportImageCommand { get; set; }
    public Command GroupSelectedElementsCommand { get; set; }
    public Command UngroupSelectedElementsCommand { get; set; }
    public Command CopySelectedSymbolsCommand { get; set; }
    public Command PasteSelectedSymbolsCommand { get; set; }
    public Command SetDesignPlayerCommand { get; set; }

    /// <summary>
    /// Static, so a single edit element is shared by every instance of this view model.
    /// </summary>
    public static DrawingSymbolEditElement? DSEditElement { get; set; }
    public CommonViewModel CommonViewModel
    {
        get { return commonViewModel; }
    }

    public CoachBoardView CoachBoardView
    {
        get { return _coachBoardView; }
    }

    /// <summary>
    /// Asks the view for a generator on each read, and gives null when no view is attached.
    /// </summary>
    public Action<SKCanvas>? BackgroundTextureGenerator
    {
        get
        {
            return _coachBoardView?.GetBackgroundTextureGenerator();
        }
    }
    /// <summary>
    /// Captures the current view in a local, so the returned function keeps calling that view even
    /// if the field is later reassigned.
    /// </summary>
    public Func<SKRect, Action<SKCanvas>>? BackgroundTextureGeneratorForFrame
    {
        get
        {
            var view = _coachBoardView;
            return view == null
                       ? null
                       : frame => view.GetBackgroundTextureGenerator(frame);
        }
    }

    public DispatcherTimer DispatcherTimer
    {
        get { return dispatcherTimer; }
    }

    public Stopwatch AnimationStopwatch
    {
        get { return animationStopwatch; }
    }
    
    public SKCanvasViewControl CanvasViewControl
    {
        get { return canvasViewControl; }
    }

    public ToolbarToggleButton? ToggleEquipmentButton
    {
        get { return toggleEquipmentButton; }
    }

    public ToolbarToggleButton? ToggleEditTrainingButton
    {
        get { return toggleEditTrainingButton; }
    }

    public ToolbarToggleButton? ToggleColorsButton
    {
        get { return toggleColorsButton; }
    }

    public ToolbarToggleButton? TogglePlayerDesignButton
    {
        get { return togglePlayerDesignButton; }
    }

    public ToolbarToggleButton? ToggleExportOptionsButton
    {
        get { return toggleExportOptionsButton; }
    }

    public Panel? ModalContainer
    {
        get { return modalContainer; }
    }

    public Slider? Slider
    {
        get { return slider; }
    }

    /// <summary>
    /// The getter reads from CameraInfo and not from the rotation field, and returns 0 when no
    /// camera info is set.
    /// </summary>
    public double Rotation
    {
        get
        {
            if (CameraInfo?.Rotation != null)
                return CameraInfo.Rotation;
            return 0;
        }
        set
        {
            // Change is judged before anything is written, against the rotation the camera
            // currently holds.
            bool notify = value != Rotation;
            rotation = value;

            // The symbol selected on the canvas receives the new absolute angle.
            if (CanvasViewControl != null && CanvasViewControl.SelectedDrawingSymbol != null)
                CanvasViewControl.SelectedDrawingSymbol.Rotation = rotation;

            if (CameraInfo != null)
            {
                CameraInfo.Rotation = value;

                // When a symbol is selected and its element's camera info differs from the
                // board's, the element gets a fresh copy of the board camera, new rotation
                // included, keeping the camera type.
                if (SelectedDrawingSymbol != null)
                {
                    if (SelectedDrawingSymbol.Element.CameraInfo != CameraInfo)
                    {
                        SelectedDrawingSymbol.Element.CameraInfo = new DBCameraInfo(CameraInfo.Type, CameraInfo.Distance,
                                                                                    CameraInfo.Height,
                                                                                    CameraInfo.FieldOfView,
                                                                                    CameraInfo.TiltAngle, CameraInfo.Rotation);
                    }
                }
                else
                {
                    // With nothing selected, each visible symbol is updated. One without camera
                    // info gets a copy with type 0 and the new rotation. One that has camera info
                    // is turned by the difference between the new and the old rotation: for
                    // example, an old board rotation of 30, a new one of 45 and a symbol at 10
                    // give 25.
                    foreach (var ds in VisibleDrawingSymbols)
                    {
                        if (ds.Element.CameraInfo == null)
                        {
                            ds.Element.CameraInfo = new DBCameraInfo(0, cameraInfo.Distance, cameraInfo.Height,cameraInfo.FieldOfView, cameraInfo.TiltAngle, CameraInfo.Rotation);
                        }
                        else
                        {
                            ds.Element.CameraInfo.Rotation = ds.Element.CameraInfo.Rotation + (CameraInfo.Rotation - OldCameraInfo.Rotation);
                        }
                    }

                    // Through reflection, each canvas symbol's view model gets the new absolute
                    // angle, but only when its Rotation currently holds a non-null value.
                    var symbols = CanvasViewControl?.GetSymbols ?? new List<DrawingSymbol>();
                    foreach (var item in symbols)
                    {
                        if (item != null && item.ViewModel.GetType().GetProperty("Rotation").GetValue(item.ViewModel) != null)
                        {
                            item.ViewModel.GetType().GetProperty("Rotation").SetValue(item.ViewModel, value);
                        }
                    }
                }
            }

            // The snapshot is taken after the update, so the next set measures its difference from
            // this angle; the camera type is fixed at 0.
            OldCameraInfo = new DBCameraInfo(0, cameraInfo.Distance, cameraInfo.Height,
                                             cameraInfo.FieldOfView, cameraInfo.TiltAngle, CameraInfo.Rotation);

            // Only a real change counts as a committed mutation, while the Rotation notification
            // fires on every set.
            if (notify)
            {
                NotifyCommittedMutation();
            }

            OnPropertyChanged("Rotation");
        }
    }

    /// <summary>
    /// The old box is unsubscribed before the new one is subscribed, so only one box drives
    /// DurationBox_TextChanged. Assigning the same box again leaves it with exactly one
    /// subscription.
    /// </summary>
    public TextBox? DurationBox
    {
        get { return durationBox; }
        set
        {
            if (durationBox != null)
                durationBox.TextChanged -= DurationBox_TextChanged;
            durationBox = value;
            if (durationBox != null)
                durationBox.TextChanged += DurationBox_TextChanged;
        }
    }

    /// <summary>
    /// Open editors are committed before the field changes, so their edits land on the frame being
    /// left.
    /// </summary>
    public DBCoachBoard? SelectedFrame
    {
        get { return selectedFrame; }
        set
        {
            if (value != selectedFrame)
            {
                // Commit any open editor onto the current frame before switching frames.
                CanvasViewControl?.CommitOpenEditors();
                selectedFrame = value;
                // Duration now reads from the new frame, so this writes back that frame's own
                // duration, or the default when it held 0. Notifications below fire even if the
                // frame did not change.
                if (selectedFrame != null)
                    selectedFrame.TransitionDuration = Duration;
                StepBackwardCommand.RaiseCanExecuteChanged();
                StepForwardCommand.RaiseCanExecuteChanged();
            }

            OnPropertyChanged("SelectedFrame");
            OnPropertyChanged("Duration");
            OnPropertyChanged("DurationText");
            OnPropertyChanged("ButtonPadding");
        }
    }

    /// <summary>
    /// A frame duration of 0, or no frame at all, falls back to
    /// DBCoachBoard.DefaultTransitionDuration.
    /// </summary>
    public double Duration
    {
        get
        {
            if (selectedFrame != null)
            {
               if (selectedFrame?.TransitionDuration != 0)
                    return selectedFrame.TransitionDuration;
            }

            return DBCoachBoard.DefaultTransitionDuration;
        }
        set
        {
            // A committed mutation is reported only for a different value. Reassigning
            // TacticalBoards from the training afterwards raises that setter's notifications and
            // refreshes the step commands.
            if (selectedFrame.TransitionDuration != value)
            {
                NotifyCommittedMutation();
            }
            selectedFrame.TransitionDuration = value;
            TacticalBoards = CommonViewModel?.Training.TacticalBoards.ToList();

            OnPropertyChanged("Duration");
            OnPropertyChanged("DurationText");
            OnPropertyChanged("SelectedFrame");
        }
    }

    public string DurationText
    {
        get
        {
            // Formatted with one decimal in the current culture, for example 2 gives "2.0".
            return Duration.ToString("F1");
        }
        set
        {
            // The text passes through FormatInput before parsing. Text that still fails to parse
            // leaves Duration unchanged, but the notifications still fire, so bindings re-read the
            // current value.
            value = FormatInput(value);


            if (double.TryParse(value, out var duration))
            {
                Duration = duration;
            }

            OnPropertyChanged("DurationText");
            OnPropertyChanged("Duration");
            OnPropertyChanged("SelectedFrame");
            OnPropertyChanged("TacticalBoards");
        }
    }

    public List<DBCoachBoard>? TacticalBoards
    {
        get { return tacticalBoards; }
        set
        {
            // Any new list may change which frames can be stepped to, so both step commands
            // re-check whether they can run before the dependent names are raised.
            tacticalBoards = value;

            StepBackwardCommand.RaiseCanExecuteChanged();
            StepForwardCommand.RaiseCanExecuteChanged();

            OnPropertyChanged("TacticalBoards");
            OnPropertyChanged("Duration");
            OnPropertyChanged("VideoPlayerState");
            OnPropertyChanged("PlayAnimationCommandIsActivated");
            OnPropertyChanged("PauseAnimationCommandIsActivated");
            OnPropertyChanged("SelectedFrame");
            OnPropertyChanged("ButtonPadding");
        }
    }

    public Thickness ButtonPadding { get; set; }

    public VideoPlayerState VideoPlayerState
    {
        get { return videoPlayerState; }
        set
        {
            // Selection is cleared only when the state changes into PLAYING, not when PLAYING is
            // set again.
            if (value == VideoPlayerState.PLAYING && videoPlayerState != VideoPlayerState.PLAYING)
            {
                CanvasViewControl?.ClearSelection();
            }

            videoPlayerState = value;
            OnPropertyChanged("VideoPlayerState");
            OnPropertyChanged("PlayAnimationCommandIsActivated");
            OnPropertyChanged("PauseAnimationCommandIsActivated");
            // The null-conditional calls let this setter run while the step commands are still
            // unassigned.
            StepForwardCommand?.RaiseCanExecuteChanged();
            StepBackwardCommand?.RaiseCanExecuteChanged();
        }
    }

    public DBCameraInfo CameraInfo
    {
        get { return cameraInfo; }
        set
        {
            // Null is replaced by DBCameraInfo.Default2D, so the field never holds null through
            // this setter.
            if (value == null)
                value = DBCameraInfo.Default2D;

            cameraInfo = value;

            // Resets the rotation baseline to the new camera, so the next Rotation change measures
            // its difference from this camera and not the old one.
            OldCameraInfo = new DBCameraInfo(0, value.Distance, value.Height, value.FieldOfView,
                                             value.TiltAngle, value.Rotation);

            OnPropertyChanged("CameraInfo");
        }
    }

    public DrawingSymbol? DrawingSymbol
    {
        get { return SelectedDrawingSymbol; }
    }

    public string? SelectedPlayerDesign
    {
        get { return selectedPlayerDesign; }
        set
        {
            selectedPlayerDesign = value;
            OnPropertyChanged("SelectedPlayerDesign");
        }
    }

    public string? TrainingTitle
    {
        get { return trainingTitle; }
        set
        {
            trainingTitle = value;
            OnPropertyChanged("TrainingTitle");
        }
    }

    public SidebarContextType SidebarContext
    {
        get
        {
            return sidebarContext;
        }
        set
        {
            sidebarContext = value;
            OnPropertyChanged("SidebarContext");
        }
    }

    public string? SelectedSidebarSymbol
    {
        get
        {
            return selectedSidebarSymbol;
        }
        set
        {
            selectedSidebarSymbol = value;
            OnPropertyChanged("SelectedSidebarSymbol");
        }
    }

    public bool IsFootballSportSelected
    {
        get
        {
            // A null SportIndex or "0" counts as football, and so does a missing CommonViewModel,
            // because the whole chain then yields null.
            return (CommonViewModel?.Training.SportIndex == null || CommonViewModel?.Training.SportIndex == "0");
        }
    }

    public List<DrawingToolCategory>? DrawingToolCategories
    {
        get
        { return drawingToolCategories; }
        set
        {
            drawingToolCategories = value;
            OnPropertyChanged("DrawingToolCategories");
        }
    }

    public bool IsResizeToolActive
    {
        get
        {
            // The stored flag is kept, but it is reported only while edit mode is on.
            return isResizeToolActive && IsInEditMode;
        }
        set
        {
            isResizeToolActive = value;
            OnPropertyChanged("IsResizeToolActive");
        }
    }

    public bool IsInEditMode
    {
        get
        {
            return isInEditMode;
        }
        set
        {
            isInEditMode = value;
            OnPropertyChanged("IsInEditMode");
            OnPropertyChanged("PlayAnimationCommandIsActivated");
            OnPropertyChanged("PauseAnimationCommandIsActivated");
        }
    }

    public bool IsEquipmentSymbolSelected
    {
        get
        {
            return isEquipmentSymbolSelected;
        }
        set
        {
            isEquipmentSymbolSelected = value;
            OnPropertyChanged("IsEquipmentSymbolSelected");
        }
    }

    public bool PlayAnimationCommandIsActivated
    {
        // Play can run in STOPPED, PAUSED or ENDED, and Pause only in PLAYING; in any other state
        // both report false.
        get { return VideoPlayerState == VideoPlayerState.STOPPED || VideoPlayerState == VideoPlayerState.PAUSED || VideoPlayerState == VideoPlayerState.ENDED; }
    }
    public bool PauseAnimationCommandIsActivated
    {
        get { return VideoPlayerState == VideoPlayerState.PLAYING; }
    }

    public bool TelevisionMode
    {
        get
        {
            // Stored on CommonViewModel, so the value is shared with whatever else reads it there.
            return CommonViewModel.TelevisionMode;
        }
        set
        {
            CommonViewModel.TelevisionMode = value;
            OnPropertyChanged("TelevisionMode");
        }
    }

    public MovementPathDisplay MovementPathDisplay
    {
        get { return movementPathDisplay; }
        set
        {
            movementPathDisplay = value;
            OnPropertyChanged("MovementPathDisplay");
        }
    }

    public bool CurvedMovementEnabled
    {
        get
        {
#pragma warning disable CA1416
            return MovementPathFeature.CurvedMovementEnabled;
#pragma warning restore CA1416
        }
        set
        {
#pragma warning disable CA1416
            MovementPathFeature.CurvedMovementEnabled = value;
#pragma warning restore CA1416
            OnPropertyChanged("CurvedMovementEnabled");
        }
    }

    public bool IsPlayerDesignSymbolSelected
    {
        get
        {
            return isPlayerDesignSymbolSelected;
        }
        set
        {
            isPlayerDesignSymbolSelected = value;
            OnPropertyChanged("IsPlayerDesignSymbolSelected");
        }
    }

    public bool IsToggleEditTrainingButtonSelected
    {
        get
        {
            return isToggleEditTrainingButtonSelected;
        }
        set
        {
            isToggleEditTrainingButtonSelected = value;
            OnPropertyChanged("IsToggleEditTrainingButtonSelected");
        }
    }

    public bool IsToggleColorButtonSelected
    {
        get
        {
            return isToggleColorButtonSelected;
        }
        set
        {
            isToggleColorButtonSelected = value;
            OnPropertyChanged("IsToggleColorButtonSelected");
        }
    }

    public bool IsToggleExportOptionsButtonSelected
    {
        get
        {
            return isToggleExportOptionsButtonSelected;
        }
        set
        {
            isToggleExportOptionsButtonSelected = value;
            OnPropertyChanged("IsToggleExportOptionsButtonSelected");
        }
    }

    public string? MainColor
    {
        get
        {
            return mainColor;
        }
        set
        {
            mainColor = value;
            OnPropertyChanged("MainColor");
        }
    }

    public string? FillColor
    {
        get
        {
            return fillColor;
        }
        set
        {
            fillColor = value;
            OnPropertyChanged("FillColor");
        }
    }
    public string? ToolbarSelectValue
    {
        get
        {
            // The web build shows fixed English text, and other builds look up the localized
            // label. The same rule holds for the toolbar captions below.
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Select" : Labels.GetLabel("TacticalBoard_Toolbar_Select");
        }
    }
    public string? ToolbarEquipmentSymbols
    {
        get
        {
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Equipment" : Labels.GetLabel("TacticalBoard_Toolbar_Equipment");
        }
    }
    public string? ToolbarEditTraining
    {
        get
        {
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Notes" : Labels.GetLabel("TacticalBoard_Toolbar_Notes");
        }
    }
    public string? ToolbarExportOptions
    {
        get
        {
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Export" : Labels.GetLabel("TacticalBoard_Toolbar_ExportToPng");
        }
    }
    public string? ToolbarImportTraining
    {
        get
        {
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Import" : Labels.GetLabel("Training_TrainingsView_Import");
        }
    }
    public string? ToolbarColors
    {
        get
        {
            return CommonViewModel != null && CommonViewModel.ApplicationTypeIsWeb ? "Colors" : Labels.GetLabel("TacticalBoard_Toolbar_Colors");
        }
    }
}
