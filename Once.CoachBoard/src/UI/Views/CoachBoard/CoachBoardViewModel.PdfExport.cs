/*
 * Keeps the board's frame strip scrolled, plays the boards back by mapping elapsed time to one
 * board, and exports boards as PNG images or a PDF. Playback runs from a dispatcher timer: each
 * tick calls DetermineCurrentFrame, which picks a board from the time, loads its symbols into the
 * canvas and scrolls the strip to it. The desktop exports are posted to the UI thread and run
 * inside RunExportSafelyAsync, which calls EndDrawing first and turns any exception into a logged
 * error and a message box. The PDF path builds a MigraDocCore document from an optional
 * training-details page plus one landscape page per board, each rendered through DynamicRenderer.
 * The export methods share ProgressDialogViewModel, and RunExportSafelyAsync closes that dialog
 * when an export fails.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.UI.Helper;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.Dialogs.NewTrainingDialog;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.UI.Common;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Specialized; 
using Avalonia.Threading;
using Avalonia.Skia;
using System.ComponentModel;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;
using Once.VideoAnalyser.Localization;
using Path = System.IO.Path; 

namespace Once.CoachBoard.UI.Views.CoachBoard
{
    public partial class CoachBoardViewModel : ViewModelBase
    {
        #region Helper Methods 
        /// <summary>
        /// if collection is changed, scroll to last item
        /// </summary>
        private void TacticalBoards_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The canvas is told about the new frame structure and the order is refreshed first;
            // the scroll is posted at Background priority, so layout work queued ahead of it can
            // update the scroll viewer's extent before it is read.
            CanvasViewControl?.NotifyFrameStructureChanged();
            RefreshFramesOrder();
            Dispatcher.UIThread.Post(() =>
            {
                //if scroll viewer extent width is greater than viewport width, scroll to last item
                ScrollToLastItem();
            }, DispatcherPriority.Background);
        }
        /// <summary>
        /// Sets the X offset to the full extent width, which asks for the far right end. This only
        /// happens when the content is wider than the viewport and the selected frame's Order is
        /// above 12.
        /// </summary>
        private void ScrollToLastItem()
        {
            if (frameScrollViewer.Extent.Width > frameScrollViewer.Viewport.Width)
            {
                // When the Order is 12 or below, the offset stays where it is even though the
                // strip overflows.
                if(SelectedFrame.Order > 12)
                {
                    frameScrollViewer.Offset = (new Vector(frameScrollViewer.Extent.Width, frameScrollViewer.Offset.Y));
                }
            }
        }
        /// <summary>
        /// Assumes each thumbnail slot is 40 wide plus an 8 margin, so slot n starts at 48 * n.
        /// Example: index 20 with offset 0 and viewport 400 gives targetX 960, which is out of
        /// view, so the new offset is 960 - (400 - 48) / 2 = 784. Only the left bound is clamped.
        /// </summary>
        public void ScrollToCurrentFrame(int frameIndex)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // These fixed sizes must match the real item width in the strip, or the centering
                // lands on the wrong frame.
                double itemWidth = 40;
                double itemMargin = 8;
                double totalItemWidth = itemWidth + itemMargin;
                var targetX = totalItemWidth * frameIndex;
                var currentOffsetX = frameScrollViewer.Offset.X;
                var viewportWidth = frameScrollViewer.Viewport.Width;

                var viewportStartX = currentOffsetX;
                var viewportEndX = currentOffsetX + viewportWidth;

                // A frame that is only partly visible also counts as out of view and is recentred.
                var isTargetFrameOutOfView = targetX < viewportStartX || (targetX + totalItemWidth) > viewportEndX;

                if (isTargetFrameOutOfView)
                {
                    // Calculate a new offset to center the target TacticalBoard
                    double newOffsetX = targetX - (viewportWidth - totalItemWidth) / 2;

                    // Ensure the new offset is within the bounds of the scrollable area
                    newOffsetX = Math.Max(0, newOffsetX);

                    // Update the offset of the ScrollViewer
                    frameScrollViewer.Offset = new Vector(newOffsetX, frameScrollViewer.Offset.Y);
                }
            }, DispatcherPriority.Background);
        }
        #endregion
        
        #region Animation 
        /// <summary>
        /// Runs on every dispatcher timer tick and recomputes the active board from
        /// CurrentVideoTime.
        /// </summary>
        public void OnAnimationTick(object? sender, EventArgs e)
        {
            DetermineCurrentFrame(CurrentVideoTime);
        }
        
        /// <summary>
        /// determines which frame on which time is active
        /// </summary>
        /// <param name="time">time in millisec</param>
        public void DetermineCurrentFrame(double time)
        {
            // The selection colours are reset on every call, including ticks where the frame does
            // not change.
            SelectedColor = SKColors.Transparent;
            SelectedFillColor = SKColors.Turquoise;

            // The loop subtracts each board's TransitionDuration until the remaining time falls
            // inside one board, and i ends up as that board's index. Example: with durations 1000,
            // 2000 and 500, a time of 2500 becomes 1500 after board 0 and stops at board 1; any
            // time of 3500 or more runs past every board.
            int i;
            bool finished = true;
            
            for (i = 0; i < TacticalBoards.Count; i++)
            {
                double transitionDuration = TacticalBoards[i].TransitionDuration;
                if (time < transitionDuration)
                {
                    finished = false;
                    break;
                }
                else
                {
                    time -= transitionDuration;
                }
            }
            // finished also stays true when TacticalBoards is empty. Pausing with ENDED here also
            // keeps TacticalBoards[i] from indexing one past the end.
            if (finished)
            {
                PauseAnimationCommand.Execute(VideoPlayerState.ENDED);
                return;
            }
           
            //switch between frames
            if (SelectedFrame == TacticalBoards[i])
            {
                return;
            }
            SelectedFrame = TacticalBoards[i];
            // The new board's stored drawing elements are converted into symbols. The canvas list
            // is then cleared and refilled from CanvasViewControl.DrawingSymbols, with each symbol
            // stamped with the board index and that board's duration.
            DrawingSymbols = new ObservableCollection<DrawingSymbol>(
                SelectedFrame.DrawingElements.Select(DrawingSymbol.DBDrawingElement2DrawingSymbol).ToList());
            
            CanvasViewControl.GetSymbols.Clear();
            foreach (DrawingSymbol drawingSymbol in CanvasViewControl.DrawingSymbols)
            {
                drawingSymbol.Index = i;
                drawingSymbol.Duration = SelectedFrame.TransitionDuration;
                CanvasViewControl.AddElement(drawingSymbol, false, false); 
            }
            ScrollToCurrentFrame(i);
        }
        
        /// <summary>
        /// The handler is detached before it is attached, so repeated starts never run
        /// DetermineCurrentFrame more than once per tick.
        /// </summary>
        public void StartAnimation()
        {
            AnimationStopwatch.Start();
            dispatcherTimer.Tick -= OnAnimationTick;
            dispatcherTimer.Tick += OnAnimationTick;
            dispatcherTimer.Start();
        }
        
        /// <summary>
        /// Stopwatch.Stop keeps the elapsed time, so a later StartAnimation resumes from the same
        /// point.
        /// </summary>
        public void PauseAnimation()
        {
            AnimationStopwatch.Stop();
            dispatcherTimer.Stop();
        }
        
        /// <summary>
        /// Stopwatch.Reset zeroes and stops the stopwatch, and the new start point is kept in
        /// OffsetTime. The dispatcher timer is not stopped here.
        /// </summary>
        public void ResetAnimation(double offset = 0)
        {
            OffsetTime = offset;
            AnimationStopwatch.Reset();
        }
        #endregion
        
        #region Export Methods 
        /// <summary>
        /// Each picker list pairs one specific file type with the All filter as a fallback.
        /// </summary>
        public static List<FilePickerFileType> GetXmlFileTypes()
        {
            return
            [
                StorageService.Xml,
                StorageService.All
            ];
        }

        public static List<FilePickerFileType> GetPngFileTypes()
        {
            return
            [
                StorageService.Png,
                StorageService.All
            ];
        }

        public static List<FilePickerFileType> GetPDFFileTypes()
        {
            return
            [
                StorageService.PDF,
                StorageService.All
            ];
        }

        public static List<FilePickerFileType> GetMP4FileTypes()
        {
            return
            [
                StorageService.MP4,
                StorageService.All
            ];
        }

        /// <summary>
        /// PNG export through Avalonia's storage provider, taken from the top level that hosts
        /// ModalContainer. It returns without any message when there is no visual or no provider.
        /// It renders the current canvas symbols at 1554 by 874 in NativeAspect mode, with no
        /// previous-board symbols, and writes the encoded PNG to the chosen file's stream.
        /// </summary>
        public async Task MakeScreenshotAsyncForWeb()
        {
            if (ModalContainer is not Visual containerVisual)
            {
                return;
            }

            var topLevel = TopLevel.GetTopLevel(containerVisual);
            if (topLevel?.StorageProvider is not { } storageProvider)
            {
                return;
            }
            
            var sfp = new FilePickerSaveOptions
            {
                Title = "Export to png",
                FileTypeChoices = GetPngFileTypes(),
                SuggestedFileName = TrainingTitle,
                DefaultExtension = "png",
                ShowOverwritePrompt = true
            };
            var file = await storageProvider.SaveFilePickerAsync(sfp);
            // The picker returns null when the user cancels.
            if (file is null)
            {
                Console.WriteLine("No file selected");
                return;
            }
            
            // The stream is opened before the try block, so the finally block disposes it on every
            // path after this point, including the early return when encoding fails.
            var stream = await file.OpenWriteAsync();
            try
            {
                var symbols = CanvasViewControl.GetSymbols;
                
                var newBitmap = DynamicRenderer.RenderExportFrame(
                    canvasViewControl.GetDrawingBitmap(),
                    symbols,
                    1554,
                    874,
                    this,
                    0,
                    0d,
                    BackgroundTextureGenerator,
                    DynamicRenderer.ExportFrameMode.NativeAspect,
                    null);
                
                // SKBitmap.Encode returns null when encoding fails, and that case is checked next.
                var data = newBitmap.Encode(SKEncodedImageFormat.Png, 100);
                    
                if (data is null)
                {
                    Console.WriteLine("Failed to encode PNG data."); 
                    return;
                }
                
                var buffer = data.ToArray();
                Console.WriteLine("buffer: " + buffer);
                
                await stream.WriteAsync(buffer);
                await stream.FlushAsync();
                Console.WriteLine("File written successfully");
            }
            finally
            {
                if (stream is not null)
                    await stream.DisposeAsync();
            }
        }

        /// <summary>
        /// Desktop screenshot. The work is posted to the UI thread and wrapped in
        /// RunExportSafelyAsync, and it runs only in edit mode. After writing the file, it shows a
        /// finished message and opens the folder that holds the file.
        /// </summary>
        public void MakeScreenshot()
        {
            Dispatcher.UIThread.Post(async () => await RunExportSafelyAsync(async () =>
            {
                if (!IsInEditMode)
                {
                    return;
                }
                    
                var result = await CommonViewModel.DialogService.ShowSavePngImageDialog(
                    Labels.GetLabel("Toolbar_ToolScreenshot_Tooltip"), TrainingTitle);
                if (string.IsNullOrEmpty(result))
                {
                    return;
                }
                var symbols = CanvasViewControl.GetSymbols;
                
                var newBitmap = DynamicRenderer.RenderExportFrame(
                    canvasViewControl.GetDrawingBitmap(),
                    symbols,
                    1554,
                    874,
                    this,
                    0,
                    0d,
                    BackgroundTextureGenerator,
                    DynamicRenderer.ExportFrameMode.NativeAspect,
                    null);
                
                WriteImageFile(newBitmap, result, SKEncodedImageFormat.Png);
                await CommonViewModel.DialogService.ShowOkMessageBox(
                    Labels.GetLabel("CoachBoard_ExportOptionsDialog_ExportFinishedMessageBox_Title"),
                    Labels.GetLabel("CoachBoard_ExportToMP4_ProgressDialog_ExportFinishedMessageBox_Message"),
                    CoachBoardView);
                // On .NET, UseShellExecute must be true for a directory path to open in the system
                // file manager; the default is false.
                Process.Start(new ProcessStartInfo(Path.GetDirectoryName(result)!)
                    { UseShellExecute = true }); 
            }), default(DispatcherPriority));
        }

        /// <summary>
        /// Every export passes through here. EndDrawing always runs before the export delegate. Any
        /// exception is logged, the current progress dialog is closed if it is shown, and an error
        /// box appears. When DialogService is null, only the log line is written. An exception
        /// thrown by the error box itself is not caught.
        /// </summary>
        public async Task RunExportSafelyAsync(Func<Task> export)
        {
            if (export == null)
            {
                return;
            }

            try
            {
                EndDrawing();
                await export();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Export failed: {ex.Message}");
                if (CommonViewModel.DialogService == null)
                {
                    return;
                }
                CommonViewModel.DialogService.CloseDialogIf(ProgressDialogViewModel);
                await CommonViewModel.DialogService.ShowOkMessageBox(
                    Labels.GetLabel("CoachBoard_Export_ErrorDuringExport_Title"),
                    Labels.GetLabel("CoachBoard_Export_ErrorDuringExport_Message"),
                    CoachBoardView);
            }
        }

        /// <summary>
        /// Both flags are false for the web application type; otherwise each one depends on its
        /// named feature being enabled.
        /// </summary>
        public bool CanExportVideo => !CommonViewModel.ApplicationTypeIsWeb
                                      && CommonViewModel.IsFeatureEnabled("CoachBoardPRO_ExportToVideo");
        public bool CanExportPdf => !CommonViewModel.ApplicationTypeIsWeb
                                    && CommonViewModel.IsFeatureEnabled("CoachBoardPRO_ExportToPDF");

        /// <summary>
        /// Fire-and-forget: the caller returns at once, and any failure is reported through
        /// RunExportSafelyAsync.
        /// </summary>
        public void ExportToPdf()
        {
            Dispatcher.UIThread.Post(async () =>
            {
                await RunExportSafelyAsync(ExportToPdfAsync);
            }, default(DispatcherPriority));
        }

        /// <summary>
        /// Asks for a target path, shows a progress dialog, then builds the document: the
        /// training-details section if there is one, then one section per board. An empty path,
        /// meaning the dialog was cancelled, ends the export before any dialog or document is
        /// created.
        /// </summary>
        public async Task ExportToPdfAsync()
        {
            if (!CanExportPdf)
            {
                return;
            }

            string filePath = await CommonViewModel.DialogService.ShowSaveToPdfDialog(
                Labels.GetLabel("CoachBoard_ExportOptionsDialog_SaveFileDialog_ExportPDF"), TrainingTitle);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            ProgressDialogViewModel = new VideoExportProgressDialogViewModel(
                Labels.GetLabel("CoachBoard_ExportOptionsDialog_ExportToPDF_Tooltip"));
            // The local copy keeps progress going to this dialog even if ProgressDialogViewModel
            // is replaced while the export awaits.
            var progressVm = ProgressDialogViewModel;
            CommonViewModel.DialogService.ShowVideoExportProgressDialog(progressVm);

            var document = new Document();
            AddDocumentStyle(ref document);
            AddTrainingDataPage(document);

            // Each entry pairs a board's symbols with its time offset. Every board after the first
            // also receives the previous board's symbols, and the first board receives null.
            var symbolsCollection = GetDrawingSymbols();
            int boardIndex = 0;
            foreach (var (symbols, timeOffset) in symbolsCollection)
            {
                var drawingBitmap = CanvasViewControl.GetDrawingBitmap();
                // The drawing bitmap is fetched again for each board, and the rendered bitmap is
                // disposed at the end of each iteration.
                var previousSymbols = boardIndex > 0 ? symbolsCollection[boardIndex - 1].Item1 : null;
                using var newBitmap = DynamicRenderer.RenderExportFrame(
                    drawingBitmap,
                    symbols,
                    1554,
                    874,
                    this,
                    0,
                    timeOffset,
                    BackgroundTextureGenerator,
                    DynamicRenderer.ExportFrameMode.NativeAspect,
                    previousSymbols);

                // The frame is encoded to PNG in memory, and the bytes are handed to the PDF page
                // builder together with the bitmap, which is used for its size.
                using (var memoryStream = new MemoryStream())
                using (var data = newBitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    data.SaveTo(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    AddImageToPdfDocument(newBitmap, document, memoryStream.ToArray());
                }

                boardIndex++;
                // Progress is a percentage of boards done; for example, 3 of 4 boards gives 75.
                // Task.Delay(1) yields to the dispatcher so the dialog can repaint between boards.
                progressVm.Progress = 100d * boardIndex / symbolsCollection.Count;
                await Task.Delay(1);
            }

            // There are no sections only when every training field is empty and there are no
            // boards. The dialog is closed, and no file is written.
            if (document.Sections.Count == 0)
            {
                Console.WriteLine("Export to PDF skipped: training has no boards and no details.");
                CommonViewModel.DialogService.CloseDialogIf(progressVm);
                return;
            }

            // Rendering happens only after all sections are built; the file is then saved and the
            // dialog switches to its completed state with the path.
            var renderer = new PdfDocumentRenderer { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(filePath);
            progressVm.Complete(filePath);
        }

        /// <summary>
        /// Sets only process-wide PdfSharp and MigraDocCore settings, so they apply to every later
        /// PDF render in the process. FailsafeFontResolver is installed only when no resolver is
        /// set yet.
        /// </summary>
        private static void AddDocumentStyle(ref Document document)
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();
            }
            // MigraDocCore reads images through an implementation set once; ImageSharp's is used
            // unless one is set already.
            MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl ??=
                new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
        }

        /// <summary>
        /// Adds a landscape details section. Outside the web app type, the section is skipped when
        /// all eleven training fields are empty; on the web it is always added. Fields appear in a
        /// fixed order: title, objectives, the players/space/duration/intensity table, then
        /// description, introduction, main part, finishing and equipment, and each empty field adds
        /// nothing.
        /// </summary>
        private void AddTrainingDataPage(Document document)
        {
            Console.WriteLine("prepare to add training data... " + document?.ToString());

            if (!CommonViewModel.ApplicationTypeIsWeb
                && string.IsNullOrEmpty(CommonViewModel?.Training.Title)
                && string.IsNullOrEmpty(CommonViewModel?.Training.TrainingObjectives)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Description)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Introduction)
                && string.IsNullOrEmpty(CommonViewModel?.Training.MainPart)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Finishing)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Equipment)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Players)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Space)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Duration)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Intensity))
            {
                return;
            }

            var section = document.AddSection();
            Console.WriteLine("add section... " + section?.ToString());
            section.PageSetup.Orientation = Orientation.Landscape;

            AddTrainingField(section, NewTrainingDialog_Title, CommonViewModel?.Training.Title);
            AddTrainingField(section, NewTrainingDialog_TrainingObjectives, CommonViewModel?.Training.TrainingObjectives);
            AddPlayersSpaceDurationIntensity(section);
            AddTrainingField(section, NewTrainingDialog_Description, CommonViewModel?.Training.Description);
            AddTrainingField(section, NewTrainingDialog_Introduction, CommonViewModel?.Training.Introduction);
            AddTrainingField(section, NewTrainingDialog_MainPart, CommonViewModel?.Training.MainPart);
            AddTrainingField(section, NewTrainingDialog_Finishing, CommonViewModel?.Training.Finishing);
            AddTrainingField(section, NewTrainingDialog_Equipment, CommonViewModel?.Training.Equipment);

            Console.WriteLine("all training data is added: " + section?.ToString());
        }

        /// <summary>
        /// Each board gets its own landscape section with the image centred on the margins. The
        /// name uses the section count, which already includes the new section, so each image name
        /// is distinct within the document.
        /// </summary>
        private void AddImageToPdfDocument(SKBitmap newBitmap, Document document, byte[] imageBytes)
        {
            var section = document.AddSection();
            section.PageSetup.Orientation = Orientation.Landscape;

            // The PNG is embedded from memory through MigraDocCore's binary image source, so no
            // temporary file is written. The renderer keeps images by name, so each page's image
            // is named after its section.
            var image = section.AddImage(MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromBinary(
                $"board{document.Sections.Count}.png", () => imageBytes));
            image.RelativeHorizontal = RelativeHorizontal.Margin;
            image.Left = ShapePosition.Center;
            image.RelativeVertical = RelativeVertical.Margin;
            image.Top = ShapePosition.Center;
            image.WrapFormat.Style = WrapStyle.Through;

            // The threshold equals 16.5 / 24.62, so the side that would overflow first is the one
            // that gets fixed, and the locked aspect ratio scales the other side. Example: 1554 by
            // 874 gives a ratio of 0.562, so the width is 24.62 cm and the height comes out near
            // 13.85 cm. A zero width takes the width branch.
            if (newBitmap.Width > 0 && (double)newBitmap.Height / newBitmap.Width > 0.670186839967506)
            {
                image.Height = Unit.FromCentimeter(16.5);
            }
            else
            {
                image.Width = Unit.FromCentimeter(24.62);
            }
            image.LockAspectRatio = true;
            Console.WriteLine("image data is added: ", image);
        }

        /// <summary>
        /// Produces a borderless one-column table 24.82 cm wide, with a bold label row above a
        /// shaded content row. Empty content adds no table.
        /// </summary>
        private void AddTrainingField(Section section, string label, string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            var table = section.AddTable();
            Console.WriteLine("add table... " + table?.ToString());
            table.Borders.Width = 0;
            table.AddColumn(Unit.FromCentimeter(24.82));

            AddBoldCell(table.AddRow().Cells[0], label);
            AddContentCell(table.AddRow().Cells[0], content, true);
        }

        /// <summary>
        /// Adds one 6.205 cm column for each non-empty field, always in the order players, space,
        /// duration, intensity. Four columns sum to the same 24.82 cm as a single-field table. The
        /// label row and content row follow the same order, so each label sits above its value.
        /// </summary>
        private void AddPlayersSpaceDurationIntensity(Section section)
        {
            if (!CommonViewModel.ApplicationTypeIsWeb
                && string.IsNullOrEmpty(CommonViewModel?.Training.Players)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Space)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Duration)
                && string.IsNullOrEmpty(CommonViewModel?.Training.Intensity))
            {
                return;
            }

            var table = section.AddTable();
            table.Borders.Width = 0;

            int columnIndex = 0;
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Players))
            {
                table.AddColumn(Unit.FromCentimeter(6.205));
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Space))
            {
                table.AddColumn(Unit.FromCentimeter(6.205));
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Duration))
            {
                table.AddColumn(Unit.FromCentimeter(6.205));
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Intensity))
            {
                table.AddColumn(Unit.FromCentimeter(6.205));
                columnIndex++;
            }
            // This check stops the all-empty case when the first check did not return, which
            // happens for the web app type.
            if (columnIndex == 0)
            {
                return;
            }

            var labelRow = table.AddRow();
            columnIndex = 0;
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Players))
            {
                AddBoldCell(labelRow.Cells[columnIndex], NewTrainingDialog_Players);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Space))
            {
                AddBoldCell(labelRow.Cells[columnIndex], NewTrainingDialog_Space);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Duration))
            {
                AddBoldCell(labelRow.Cells[columnIndex], NewTrainingDialog_Duration);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Intensity))
            {
                AddBoldCell(labelRow.Cells[columnIndex], NewTrainingDialog_Intensity);
                columnIndex++;
            }

            var contentRow = table.AddRow();
            columnIndex = 0;
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Players))
            {
                AddContentCell(contentRow.Cells[columnIndex], CommonViewModel.Training.Players, false);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Space))
            {
                AddContentCell(contentRow.Cells[columnIndex], CommonViewModel.Training.Space, false);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Duration))
            {
                AddContentCell(contentRow.Cells[columnIndex], CommonViewModel.Training.Duration, false);
                columnIndex++;
            }
            if (!string.IsNullOrEmpty(CommonViewModel?.Training.Intensity))
            {
                AddContentCell(contentRow.Cells[columnIndex], CommonViewModel.Training.Intensity, false);
                columnIndex++;
            }
        }

        /// <summary>
        /// Labels are bold at 12 pt, above the 10 pt content.
        /// </summary>
        private static void AddBoldCell(Cell cell, string text)
        {
            var paragraph = cell.AddParagraph();
            paragraph.AddFormattedText(text, TextFormat.Bold);
            paragraph.Format.Font.Size = 12;
        }

        /// <summary>
        /// Content is a light-gray shaded 10 pt paragraph inside light-gray borders of width 1.
        /// Cells in the four-column table are centred, while full-width fields are left-aligned
        /// with 0.3 cm line spacing; both get 0.5 cm of space after.
        /// </summary>
        private static void AddContentCell(Cell cell, string content, bool isTheWholeRow = true)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            var paragraph = cell.AddParagraph(content);
            paragraph.Format.Shading.Color = Colors.LightGray;
            paragraph.Format.Font.Size = 10;

            cell.Format.Borders.Width = 1;
            cell.Format.Borders.Left.Width = 1;
            cell.Format.Borders.Right.Width = 1;
            cell.Format.Borders.Top.Width = 1;
            cell.Format.Borders.Bottom.Width = 1;
            cell.Format.Borders.Left.Color = Colors.LightGray;
            cell.Format.Borders.Right.Color = Colors.LightGray;
            cell.Format.Borders.Top.Color = Colors.LightGray;
            cell.Format.Borders.Bottom.Color = Colors.LightGray;
            cell.Format.Borders.Width = 1;
            cell.Format.Borders.Color = Colors.LightGray;

            if (!isTheWholeRow)
            {
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Alignment = ParagraphAlignment.Center;
            }
            else
            {
                cell.Format.LineSpacing = Unit.FromCentimeter(0.3);
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Alignment = ParagraphAlignment.Left;
            }
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(0.5);
        }

        /// <summary>
        /// Renders the current canvas at 1554 by 874. Without details, the caller owns the returned
        /// bitmap. With details, the render and the text bitmap are both disposed when
        /// CombineBitmaps returns, so its result has to be a separate bitmap.
        /// </summary>
        private SKBitmap RenderExportBitmap(bool includeDetails)
        {
            var symbols = CanvasViewControl.GetSymbols;
            var exportBitmap = DynamicRenderer.RenderExportFrame(
                canvasViewControl.GetDrawingBitmap(),
                symbols,
                1554,
                874,
                this,
                0,
                0d,
                BackgroundTextureGenerator,
                DynamicRenderer.ExportFrameMode.NativeAspect,
                null);
            if (!includeDetails)
            {
                return exportBitmap;
            }

            using (exportBitmap)
            using (var detailsBitmap = RenderTextToSKBitmap())
            {
                return CombineBitmaps(exportBitmap, detailsBitmap);
            }
        }

        /// <summary>
        /// Runs synchronously despite returning a Task. It writes the file, then shows a progress
        /// dialog and completes it at once, so the dialog opens directly in its finished state with
        /// the path.
        /// </summary>
        private Task SaveBitmapAndNotifyAsync(SKBitmap bitmap, string filePath, SKEncodedImageFormat format, string dialogTitle)
        {
            WriteImageFile(bitmap, filePath, format);
            ProgressDialogViewModel = new VideoExportProgressDialogViewModel(dialogTitle);
            CommonViewModel.DialogService.ShowVideoExportProgressDialog(ProgressDialogViewModel);
            ProgressDialogViewModel.Complete(filePath);
            return Task.CompletedTask;
        }

        /// <summary>
        /// File.Create replaces any existing file. If Encode returns null, SaveTo throws, and
        /// callers running inside RunExportSafelyAsync turn that exception into the error message
        /// box.
        /// </summary>
        internal static void WriteImageFile(SKBitmap bitmap, string filePath, SKEncodedImageFormat format)
        {
            using var data = bitmap.Encode(format, 100);
            using var fileStream = File.Create(filePath);
            data.SaveTo(fileStream);
        }
        #endregion
    }
}
