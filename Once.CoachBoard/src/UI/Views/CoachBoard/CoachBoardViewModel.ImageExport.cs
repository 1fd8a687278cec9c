/*
 * Produces PNG and JPEG images of the current training and lays out its text details into a Skia
 * bitmap that can be stacked under another bitmap. The export entry points post work to the UI
 * thread, ask for a target path, call RenderExportBitmap and hand the result to
 * SaveBitmapAndNotifyAsync. RenderTrainingDetails records every text section into an SKPicture on
 * a very tall canvas, tracks how far down the text reached, and then replays the picture onto a
 * bitmap cut to that height. The view hands its controls to the view model through the Get*
 * setters, and later methods read those fields and skip their work while a needed one is still
 * null. The remaining members are frame and tool-category predicates, small selection and slider
 * helpers, and a factory for selection tool categories.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Dialogs;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Animation.Easings;
using Avalonia;
using MigraDoc;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using DrawingSymbol = Once.CoachBoard.Drawings.DrawingSymbols.DrawingSymbol;
using Avalonia.Threading;
using MigraDocCore.DocumentObjectModel;
using Avalonia.Animation;
using MigraDocCore.Rendering;
using Label = Avalonia.Controls.Label;


namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    /// <summary>
    /// Web variant of the PNG export: it opens the Avalonia storage provider's save picker directly
    /// instead of going through DialogService, and it does not check IsInEditMode. A cancelled
    /// picker returns null and ends the method after a console message.
    /// </summary>
    public async Task ExportToPngForWeb()
    {
        // Öffne einen SaveFileDialog
        var topLevel = TopLevel.GetTopLevel(ModalContainer);
        var storageProvider = topLevel.StorageProvider;

        var filePickerSaveOptions = new FilePickerSaveOptions
        {
            Title = "Export to png",
            FileTypeChoices = GetPngFileTypes(),
            SuggestedFileName = TrainingTitle,
            DefaultExtension = "png",
            ShowOverwritePrompt = true
        };

        var file = await storageProvider.SaveFilePickerAsync(filePickerSaveOptions);
        if (file == null)
        {
            Console.WriteLine("No file selected");
            return; // Benutzer hat den Dialog abgebrochen
        }

        // The write stream is opened before rendering and stays open until the method returns,
        // when await using disposes it, so the file is created even if encoding later fails.
        await using var ioStream = await file.OpenWriteAsync();
        using var resultBitmap = RenderExportBitmap(true);
        // Kodieren als PNG
        using var data = resultBitmap.Encode(SKEncodedImageFormat.Png, 100);
        // Encode can return null, and that case only logs a message, so the caller gets no error
        // and the opened file stays empty.
        if (data != null)
        {
            var buffer = data.ToArray();
            Console.WriteLine("buffer: " + buffer);

            // Speichere die Datei mit der Datei-API
            await ioStream.WriteAsync(buffer);
            await ioStream.FlushAsync();
            Console.WriteLine("File written successfully");
        }
        else
        {
            Console.WriteLine("Failed to encode PNG data.");
        }
    }

    public void ExportToPng()
    {
        // This posts to the UI thread so the save dialog and rendering run there. A failure is
        // shown by RunExportSafelyAsync, not seen by the caller.
        Dispatcher.UIThread.Post(async () => { await RunExportSafelyAsync(ExportToPngAsync); });
    }

    /// <summary>
    /// Does nothing outside edit mode. A null or empty path from the dialog means it was cancelled.
    /// The using declaration disposes the rendered bitmap once SaveBitmapAndNotifyAsync has
    /// finished with it.
    /// </summary>
    public async Task ExportToPngAsync()
    {
        if (!IsInEditMode) return;

#pragma warning disable CA1416
        var filePath = await CommonViewModel.DialogService.ShowSavePngImageDialog(Labels.GetLabel("ExportOptionsDialog_ExportToPNG"), TrainingTitle);
#pragma warning restore CA1416
        if (string.IsNullOrEmpty(filePath)) return; // Benutzer hat den Dialog abgebrochen

        using var resultBitmap = RenderExportBitmap(true);
        await SaveBitmapAndNotifyAsync(resultBitmap, filePath, SKEncodedImageFormat.Png, Labels.GetLabel("ExportOptionsDialog_ExportToPNG"));
    }

    /// <summary>
    /// Same dispatch pattern as ExportToPng, but for JPEG. The string argument is ignored, so any
    /// value can be passed.
    /// </summary>
    public void ExportToJPEG(string _ = null)
    {
        Dispatcher.UIThread.Post(async () => { await RunExportSafelyAsync(ExportToJpegAsync); });
    }

    /// <summary>
    /// Mirrors ExportToPngAsync step for step, with a JPEG dialog, label and encoding format.
    /// </summary>
    public async Task ExportToJpegAsync()
    {
        if (!IsInEditMode) return;

#pragma warning disable CA1416
        var filePath = await CommonViewModel.DialogService.ShowSaveJpegImageDialog(Labels.GetLabel("ExportOptionsDialog_ExportToJPEG"), TrainingTitle);
#pragma warning restore CA1416

        if (string.IsNullOrEmpty(filePath))
            return;

        using var resultBitmap = RenderExportBitmap(true);
        await SaveBitmapAndNotifyAsync(resultBitmap, filePath, SKEncodedImageFormat.Jpeg, Labels.GetLabel("ExportOptionsDialog_ExportToJPEG"));
    }

    /// <summary>
    /// Wraps text to a pixel width measured with the detail text size. Each hard line break in the
    /// input starts a new output line. A null input yields a single empty line, and an empty source
    /// line stays as an empty entry.
    /// </summary>
    internal static string[] SplitDetailLines(string text, float maxWidth = DetailWrapWidth)
    {
        using var paint = new SKPaint { TextSize = DetailTextSize, IsAntialias = true };
        var lines = new List<string>();
        foreach (var source in (text ?? string.Empty).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
        {
            var remaining = source;
            // Each pass removes at least one character from remaining, so the loop always ends,
            // even when a single character is wider than maxWidth.
            while (paint.MeasureText(remaining) > maxWidth)
            {
                // BreakText gives how many characters fit. For example, with "aaa bbb" and room
                // for 5 characters, take is 5, the last space at or before index 5 is at 3, so
                // "aaa" is emitted and "bbb" remains.
                var take = Math.Max(1, (int)paint.BreakText(remaining, maxWidth));
                var breakAt = remaining.LastIndexOf(' ', Math.Min(take, remaining.Length - 1));
                // A space at index 0 or no space at all forces a hard cut at take, so a word
                // longer than the width is split mid-word.
                var cut = breakAt > 0 ? breakAt : take;
                // Steps back one char so a surrogate pair is never split between two lines. The
                // cut > 1 check keeps cut at least 1, so progress is kept.
                if (cut > 1 && char.IsHighSurrogate(remaining[cut - 1]))
                    cut--;
                lines.Add(remaining.Substring(0, cut).TrimEnd());
                remaining = remaining.Substring(cut).TrimStart();
            }
            lines.Add(remaining);
        }
        return lines.ToArray();
    }

    /// <summary>
    /// The live drawing bitmap's width is used only to space the columns of the
    /// players/space/duration/intensity row, not as the output width.
    /// </summary>
    private SKBitmap RenderTextToSKBitmap()
    {
        var width = CanvasViewControl.GetDrawingBitmap().Width;
        return RenderTrainingDetails(CommonViewModel.Training, CommonViewModel.ApplicationTypeIsWeb, width);
    }

    /// <summary>
    /// Vertical positions are offsetY (40 px) times lineOffRatio. Each wrapped text line adds 0.4
    /// (16 px), and each new section first adds 0.8 (32 px). Empty fields are skipped completely
    /// and leave no space.
    /// </summary>
    internal static SKBitmap RenderTrainingDetails(DBTraining training, bool isWeb, int width)
    {
        var hasTrainingObjectives = !string.IsNullOrEmpty(training.TrainingObjectives);
        var hasPlayers = !string.IsNullOrEmpty(training.Players);
        var hasSpace = !string.IsNullOrEmpty(training.Space);
        var hasDuration = !string.IsNullOrEmpty(training.Duration);
        var hasIntensity = !string.IsNullOrEmpty(training.Intensity);
        var hasDescription = !string.IsNullOrEmpty(training.Description);
        var hasIntroduction = !string.IsNullOrEmpty(training.Introduction);
        var hasMainPart = !string.IsNullOrEmpty(training.MainPart);
        var hasFinishing = !string.IsNullOrEmpty(training.Finishing);
        var hasEquipment = !string.IsNullOrEmpty(training.Equipment);
        var offsetX = 40.0F;
        var offsetY = 40.0F;
        var lineOffRatio = 2.2F;

        // Reihenfolge:
        // title
        // training objectives
        // players | space | duration | intensity
        // description
        // introduction
        // mainPart
        // finishing
        // equipment
        var detailsHeight = 0.0f;
        // The recording bounds are 1,000,000 px tall so every line can be drawn before the final
        // height is known. The picture is then replayed onto a bitmap cut to the measured height.
        using var recorder = new SKPictureRecorder();
        using (var detailsCanvas = recorder.BeginRecording(new SKRect(0, 0, 1554, 1_000_000)))
        {
            // The recorded Clear is replayed onto the target bitmap, which gives the transparent
            // bitmap a white background.
            detailsCanvas.Clear(SKColors.White);

            // Define the paint for the text
            var textPaint = new SKPaint
            {
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = DetailTextSize
            };

            var textPaintDetailsTitle = new SKPaint
            {
                Color = SKColors.Black,
                TextSize = 14,
                IsAntialias = true,
                FakeBoldText = true
            };

            // In web mode every header is a fixed English string, and otherwise it comes from
            // localized labels. This choice repeats for each section.
            if (isWeb)
            {
                detailsCanvas.DrawText("Title", offsetX, offsetY, textPaintDetailsTitle);
            }
            else
            {
                detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Title"), offsetX, offsetY, textPaintDetailsTitle);
            }
            // The title label sits at 40 px and the title at 56 px (40 * 1.4). The title is not
            // wrapped, unlike the sections below.
            detailsCanvas.DrawText(training.Title, offsetX, offsetY * 1.4F, textPaint);

            // The objectives header sits at ratio 2.2 (88 px), and its first text line at 2.6 (104
            // px).
            if (hasTrainingObjectives)
            {
                if (isWeb)
                {
                    detailsCanvas.DrawText("Training objectives / goals", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_TrainingObjectives"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.TrainingObjectives, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }

            // Players, space, duration and intensity share one row. Each one present moves the
            // next column right by width / 4, so absent fields leave no gap. The value baseline is
            // one line step (0.4) below the header baseline.
            if (hasPlayers || hasSpace || hasDuration || hasIntensity)
            {
                var dx = 0;
                lineOffRatio += 0.8F;
                if (hasPlayers)
                {
                    if (isWeb)
                    {
                        detailsCanvas.DrawText("Players", offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    else
                    {
                        detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Players"), offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    // The value baseline is one line step further down than the header. For example, a
                    // header at ratio 3.0 gives 120 px, and the value goes to 136 px.
                    detailsCanvas.DrawText(training.Players, offsetX + dx, offsetY * (lineOffRatio + 0.4F), textPaint);
                    dx += width / 4;
                }

                if (hasSpace)
                {
                    if (isWeb)
                    {
                        detailsCanvas.DrawText("Space", offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    else
                    {
                        detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Space"), offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    detailsCanvas.DrawText(training.Space, offsetX + dx, offsetY * (lineOffRatio + 0.4F), textPaint);
                    dx += width / 4;
                }

                if (hasDuration)
                {
                    if (isWeb)
                    {
                        detailsCanvas.DrawText("Duration", offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    else
                    {
                        detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Duration"), offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    detailsCanvas.DrawText(training.Duration, offsetX + dx, offsetY * (lineOffRatio + 0.4F), textPaint);
                    dx += width / 4;
                }

                if (hasIntensity)
                {
                    if (isWeb)
                    {
                        detailsCanvas.DrawText("Intensity", offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    else
                    {
                        detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Intensity"), offsetX + dx, offsetY * lineOffRatio, textPaintDetailsTitle);
                    }
                    detailsCanvas.DrawText(training.Intensity, offsetX + dx, offsetY * (lineOffRatio + 0.4F), textPaint);
                    dx += width / 4;
                }
                // detailsHeight records the lowest point of the row. The final height takes the
                // larger of this and offsetY * lineOffRatio.
                detailsHeight = offsetY * (lineOffRatio + 0.4F);
                // Moves lineOffRatio to the value baseline so the next section's 0.8 gap is
                // measured from the values, not the headers. For example, with no objectives the
                // header is at 3.0 (120 px), the values at 3.4 (136 px), and a following
                // description header at 4.2 (168 px).
                lineOffRatio += 0.4F;
            }

            if (hasDescription)
            {
                lineOffRatio += 0.8F;
                if (isWeb)
                {
                    detailsCanvas.DrawText("Description", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Description"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.Description, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }

            if (hasIntroduction)
            {
                lineOffRatio += 0.8F;
                if (isWeb)
                {
                    detailsCanvas.DrawText("Introduction / Warm up", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Introduction"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.Introduction, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }

            if (hasMainPart)
            {
                lineOffRatio += 0.8F;
                if (isWeb)
                {
                    detailsCanvas.DrawText("Main part", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_MainPart"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.MainPart, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }

            if (hasFinishing)
            {
                lineOffRatio += 0.8F;
                if (isWeb)
                {
                    detailsCanvas.DrawText("Finishing", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Finishing"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.Finishing, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }
            
            if (hasEquipment)
            {
                lineOffRatio += 0.8F;
                if (isWeb)
                {
                    detailsCanvas.DrawText("Equipment", offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                else
                {
                    detailsCanvas.DrawText(Labels.GetLabel("NewTrainingDialog_Equipment"), offsetX, offsetY * lineOffRatio, textPaintDetailsTitle);
                }
                foreach (var line in SplitDetailLines(training.Equipment, DetailWrapWidth))
                {
                    lineOffRatio += 0.4F;
                    detailsCanvas.DrawText(line, offsetX, offsetY * lineOffRatio, textPaint);
                }
            }
        }
        // The last drawn baseline decides the height. For example, a training with only a title
        // ends at ratio 2.2, so the height is 88 + 40 = 128 px after the offsetY margin is added
        // below.
        var canvasHeight = Math.Max(offsetY * lineOffRatio , detailsHeight);
        
        var picture = recorder.EndRecording();
        try
        {
            // The output width is fixed at 1554 px, matching the recording bounds, whatever width
            // was passed in.
            const int canvasWidth = 1466 + 88;
            var bitmap = new SKBitmap(
                width: canvasWidth ,
                height: (int)Math.Ceiling(canvasHeight + offsetY) ,
                isOpaque: false);
            using var canvas = new SKCanvas(bitmap);
            canvas.DrawPicture(picture);
            return bitmap;
        }
        finally
        {
            // The picture is disposed in finally, so it is released even when allocating the
            // bitmap throws. The caller owns the returned bitmap.
            picture?.Dispose();
        }
    }

    /// <summary>
    /// Stacks additionalBitmap under baseBitmap. The result takes the base width, so a wider
    /// additional bitmap is clipped on the right, and any area it does not cover stays transparent.
    /// The inputs are not disposed, and the caller owns the result.
    /// </summary>
    public static SKBitmap CombineBitmaps(SKBitmap baseBitmap, SKBitmap additionalBitmap)
    {
        var combinedBitmap = new SKBitmap(baseBitmap.Width, baseBitmap.Height + additionalBitmap.Height, isOpaque: false);
        using var canvas = new SKCanvas(combinedBitmap);
        canvas.Clear(SKColors.Transparent);
        canvas.DrawBitmap(baseBitmap, 0, 0);
        canvas.DrawBitmap(additionalBitmap, x: 0, y: baseBitmap.Height);
        return combinedBitmap;
    }

    /// <summary>
    /// The view passes in this control and the setters below it. Each one only stores the
    /// reference, and a later call replaces it.
    /// </summary>
    public void GetCanvasViewControl(SKCanvasViewControl canvasViewControl)
    {
        this.canvasViewControl = canvasViewControl;
    }
    public void GetFrameScrollViewer(ScrollViewer scrollViewer)
    {
        frameScrollViewer = scrollViewer;
    }
    
    public void GetEquipmentButton(ToolbarToggleButton toggleEquipmentBtn)
    {
        toggleEquipmentButton = toggleEquipmentBtn;
    }
    
    public void GetEditTrainingButton(ToolbarToggleButton toggleEditTrainingBtn)
    {
        toggleEditTrainingButton = toggleEditTrainingBtn;
    }
    
    public void GetExportOptionsButton(ToolbarToggleButton toggleExportOptionsBtn)
    {
        toggleExportOptionsButton = toggleExportOptionsBtn;
    }

    public void GetColorsButton(ToolbarToggleButton toggleColorsBtn)
    {
        toggleColorsButton = toggleColorsBtn;
    }

    public void GetPlayerDesignButton(ToolbarToggleButton togglePlayerDesignBtn)
    {
        togglePlayerDesignButton = togglePlayerDesignBtn;
    }
    
    public void GetModalContainer(Panel modalContainer)
    {
        this.modalContainer = modalContainer;
    }
    
    /// <summary>
    /// Silently does nothing until both the modal container and CommonViewModel exist. The host is
    /// created on the first call and reused on later ones, so it keeps its CommonViewModel and
    /// container from that first call.
    /// </summary>
    public void ShowStandaloneTrainingDialog()
    {
        if (ModalContainer == null || CommonViewModel == null)
        {
            return;
        }

        standaloneTrainingDialogHost ??= new Dialogs.NewTrainingDialog.StandaloneTrainingDialogHost(CommonViewModel, ModalContainer);
        standaloneTrainingDialogHost.ShowNotes();
    }
    
    public void GetDurationSlider(Slider slider)
    {
        this.slider = slider;
    }

    public void GetDurationBox(TextBox durationBox)
    {
        this.durationBox = durationBox;
    }


    public void GetBoardView(CoachBoardView boardView)
    {
        _coachBoardView = boardView;
    }

    #region Document Methods

    /// <summary>
    /// After a 10 ms delay, clears the edit elements and the selected symbols and then asks the
    /// canvas to redraw. Callers are not awaited, because the method is async void.
    /// </summary>
    private async void SelectAll()
    {
        await Task.Delay(10);
        CanvasViewControl.ClearEditElements();
        CanvasViewControl.SelectedDrawingSymbols?.Clear();
        CanvasViewControl.RequestRedraw();
    }
    #endregion

    #region Frames Methods

    // Nach dem Zufügen des neuen Frames finde aus der Frames-Liste des Detailviews den korrespondierenden Frame per Order
    private bool FindFrameByOrder(DBCoachBoard x)
    {
        return x.Order == SelectedFrame.Order;
    }

    /// <summary>
    /// Reads SelectedFrame anew on each call, so the match follows whichever frame is selected when
    /// the predicate runs.
    /// </summary>
    private bool RedactorFindFrameByOrder(DBCoachBoard x)
    {
        return x.Order == SelectedFrame.Order;
    }

    /// <summary>
    /// After a 20 ms delay, disables the duration slider, and does nothing while no slider has been
    /// handed over.
    /// </summary>
    private async void FramesDown()
    {
        await Task.Delay(20);
        if (slider == null) return;
        slider.IsEnabled = false;
    }
    /// <summary>
    /// Counterpart of FramesDown that enables the slider again after the same delay.
    /// </summary>
    private async void FramesUp()
    {
        await Task.Delay(20);
        if (slider == null) return;
        slider.IsEnabled = true;
    }
    #endregion

        /// <summary>
        /// Groups a frame, an optional continued element with a dictionary of values, and a list of
        /// (original, frame, clone) triples. Because Frame is required, every object initializer
        /// must set it.
        /// </summary>
        private sealed class OpenDrawing
        {
            public required DBCoachBoard Frame;
            public DBDrawingElement? Continued;
            public Dictionary<string, object>? ContinuedBefore;
            public readonly List<(DBDrawingElement original, DBCoachBoard frame, DBDrawingElement clone)> Copies = new();
        }

        private bool FindFrameByOrder2(DBCoachBoard x)
    {
        return x.Order == SelectedFrame.Order;
    }

    /// <summary>
    /// When no toolbar tool is set, the comparison is against null, so only a category whose Name
    /// is null matches.
    /// </summary>
    private bool FindDrawingToolCategoryByName(DrawingToolCategory a)
    {
        return a.Name == currentToolbarTool?.Category;
    }

    private bool FindFrameByOrder3(DBCoachBoard x)
    {
        return x.Order == SelectedFrame.Order;
    }

    /// <summary>
    /// Creates a "selection" drawing tool category and adds an optional default symbol,
    /// which can be used to create a new symbol of the given type.
    /// </summary>
    /// <param name="name">The name of the category.</param>
    /// <param name="toolFactory">Factory creating the drawing tool from the category name.</param>
    /// <param name="symbolFactory">Optional symbol factory for creating a default symbol associated with the tool.</param>
    /// <returns>The created tool category.</returns>
    internal static DrawingToolCategory GenericSelectionToolCategoryFactory(
        string name,
        Func<string, DrawingTool> toolFactory,
        Func<DrawingSymbol>? symbolFactory)
    {
       var result = new DrawingToolCategory
        {
            Name = name,
            IsConfigurable = false,
        };
        // The name is assigned before the tool factory runs, so the factory receives the same name
        // the category carries.
        result.DrawingTool = toolFactory(result.Name);
        // A null symbol factory leaves AvailableSymbols null rather than empty. Otherwise exactly
        // one newly created symbol is added to the existing collection.
        if (symbolFactory == null)
            result.AvailableSymbols = null;
        else
            result.AvailableSymbols.Add(symbolFactory());
        return result;
    }
}
