/*
 * Provides the on-canvas editing overlay for a player or equipment symbol, with a context menu,
 * overlay buttons, drag handling and clipboard support for its text boxes. The constructor wires
 * each button and menu item to a handler, and most handlers forward to a command on the board view
 * model or to a z-order method on the canvas control. During a drag, the PointerPosition setter
 * first passes each pointer point through getClampedValueForEditElement. It then either shifts
 * every symbol in initialSymbolPositions by the same offset or moves the single selected handle.
 * CopyText, PasteText and CutText act on whichever of the two edit text boxes has focus.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using Avalonia.Platform;
using Avalonia.Threading;
using System.Diagnostics;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Clipboard = Avalonia.Input.Platform.IClipboard;
using System.Collections.ObjectModel;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements
{
	public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
	{
		/// <summary>
		/// Handle or symbol element being dragged; while it is null, the PointerPosition setter
		/// ignores pointer moves.
		/// </summary>
		private DrawingSymbolEditElement SelectedEditElement;
		private CoachBoardViewModel _coachBoardViewModel;
		private bool isDragging;
		private SKPoint dragStartPoint;
		private float rotationStartAngle;
		private bool isHovered;
		private SKPoint hoverPointPosition;
		private SKPoint pointerEnteredPosition;
		private bool isEditModeIsOn;
		private SKPoint pointerPressedPosition;

		public PlayerAndEquipmentEditElement()
		{
			InitializeComponent();
			HideOverlayParts();
		}

		/// <summary>
		/// The delete and rotate overlay buttons share their handlers with the matching context
		/// menu items, so both routes behave the same. The canvas's SelectedSymbol is set only when
		/// both the view model and its canvas control exist.
		/// </summary>
		public PlayerAndEquipmentEditElement(DrawingSymbol drawingSymbol,
			CoachBoardViewModel boardViewModel)
		{
			InitializeComponent();
			HideOverlayParts();
			LayoutUpdated += OnLayoutUpdated;
			KeyUp += PlayerAndEquipmentEditElement_KeyUp;
			PointerEntered += OnPointerEntered;
			deleteButtonGrid.PointerPressed += DeleteButtonGrid_PointerPressed;
			buttonGrid.PointerPressed += ButtonGrid_PointerPressed;
			rotateButtonGrid.PointerPressed += RotateButtonGrid_PointerPressed;
			DrawingSymbol = drawingSymbol;
			_coachBoardViewModel = boardViewModel;
			Initialized += PlayerAndEquipmentEditElement_Initialized;

			deleteMI.PointerPressed += DeleteButtonGrid_PointerPressed;
			rotateMI.PointerPressed += RotateButtonGrid_PointerPressed;
			editMI.PointerPressed += EditMI_PointerPressed;
			pulsateMI.PointerPressed += PulsateMI_PointerPressed;
			ungroupMI.PointerPressed += UngroupMI_PointerPressed;
			groupMI.PointerPressed += GroupMI_PointerPressed;
			copyMI.PointerPressed += CopyMI_PointerPressed;
			moveToFrontMI.PointerPressed += MoveToFrontMI_PointerPressed;
			moveBehindMI.PointerPressed += MoveBehindMI_PointerPressed;
			moveBackwardMI.PointerPressed += MoveBackwardMI_PointerPressed;
			moveForwardMI.PointerPressed += MoveForwardMI_PointerPressed;
			
			if (_coachBoardViewModel != null && _coachBoardViewModel.CanvasViewControl != null)
			{
				_coachBoardViewModel.CanvasViewControl.SelectedSymbol = DrawingSymbol;
			}
		}
		/// <summary>
		/// These four z-order handlers do nothing when DrawingTarget is not an SKCanvasViewControl.
		/// </summary>
		private void MoveForwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
		{
			(DrawingTarget as SKCanvasViewControl)?.MoveForward();
		}

		private void MoveBackwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
		{
			(DrawingTarget as SKCanvasViewControl)?.MoveBackward();
		}

		private void MoveBehindMI_PointerPressed(object sender, PointerPressedEventArgs e)
		{
			(DrawingTarget as SKCanvasViewControl)?.MoveBehind();
		}

		private void MoveToFrontMI_PointerPressed(object sender, PointerPressedEventArgs e)
		{
			(DrawingTarget as SKCanvasViewControl)?.MoveToFront();
		}

		private void CopyMI_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			e.Handled = true;
			CoachBoardViewModel.CopySelectedSymbolsCommand.Execute(null);
			contextMenu.IsVisible = false;
		}

		private void UngroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			CoachBoardViewModel.UngroupSelectedElementsCommand.Execute(null);

			// Hiding the menu is posted to the UI thread after a 10 ms delay, so it runs after the
			// ungroup command and after this handler has returned.
			Dispatcher.UIThread.Post(async () =>
			{
			    await Task.Delay(10);
			    contextMenu.IsVisible = false;
			    e.Handled = true;
			});
		}

		private void GroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			contextMenu.IsVisible = false;
			CoachBoardViewModel.GroupSelectedElementsCommand.Execute(null);
			e.Handled = true;
			// Grouping can change the selection's bounds, so the buttons are repositioned at the
			// symbol's current absolute position.
			UpdateButtonsPosition(DrawingSymbol.AbsolutePosition);
		}

		private void PulsateMI_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			contextMenu.IsVisible = false;
			// Passes the symbol's Pulsate property value, read through reflection, as the command
			// parameter.
			CoachBoardViewModel.PulsatePlayerCommand.Execute(Pulsate);
			e.Handled = true;
		}

		private void EditMI_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			EnterEditMode();
			contextMenu.IsVisible = false;
			e.Handled = true;
		}

		private void PlayerAndEquipmentEditElement_Initialized(object sender, EventArgs e)
		{
		}

		SKPoint PointerPosition
		{
			set
			{
				if (SelectedEditElement is null) return;
				var cv = getClampedValueForEditElement(SelectedEditElement, value);
				// NaN from the clamp means no legal position, so this pointer move is dropped
				// entirely.
				if (float.IsNaN(cv.X) || float.IsNaN(cv.Y)) return;

				// With a selection, index 0 means a group move. Each symbol is offset from its
				// drag-start position rather than moved step by step. Example: dragStartPoint
				// (100,100) and pointer (130,90) give an intended move of (30,-10), which
				// KeepMoveOnBoard may shorten.
				if (SelectedEditElement.EditIndex == 0 && SelectedDrawingSymbols.Count > 0)
				{
					var intendedMove = new SKPoint(value.X - this.dragStartPoint.X,
		    value.Y - this.dragStartPoint.Y);

					var movePoint = SKCanvasViewControl.KeepMoveOnBoard(initialSymbolPositions, intendedMove);

					// New positions are first computed for all symbols, so one non-finite result
					// cancels the whole move and no symbol is left moved on its own.
					var drawingSymbolsWithNewPoint = new List<(DrawingSymbol symbol, SKPoint absolutePoint, SKPoint relativePoint)>(initialSymbolPositions.Count);

					foreach (var symbolPair in initialSymbolPositions)
					{
						var symbol = symbolPair.Key;
						var initialAbsolutePosition = symbolPair.Value;

						var newAbsolutePosition = new SKPoint(initialAbsolutePosition.X + movePoint.X, initialAbsolutePosition.Y + movePoint.Y);
						var relativePoint = symbol.ConvertToRelativePoint(newAbsolutePosition);

						if (!float.IsFinite(newAbsolutePosition.X) || !float.IsFinite(newAbsolutePosition.Y) ||
						    !float.IsFinite(relativePoint.X) || !float.IsFinite(relativePoint.Y))
						{
							return;
						}

						drawingSymbolsWithNewPoint.Add((symbol, newAbsolutePosition, relativePoint));
					}

					foreach ((var symbol, var absolutePoint, var relativePoint) in drawingSymbolsWithNewPoint)
					{
						// The position is written only when it changed, but the parent is notified
						// on every move so group bounds stay current.
						if (symbol.Position != relativePoint)
						{
							symbol.UpdatePosition(relativePoint);
						}

						symbol.ParentSymbol?.OnChildUpdated(symbol);

						// Finds the handle group whose first element belongs to this symbol, so
						// its handles follow the symbol.
						var editElements = EditElementsList.FirstOrDefault(g => g.First().DrawingSymbol == symbol);
						if (editElements != null)
						{
							UpdateEditElementsPositions(editElements, absolutePoint);
						}

						InvalidateVisual();
					}

					InvalidateVisual();

					return;
				}

				SelectedEditElement.SetAbsolutePosition(cv);


				// A single symbol is moved without a selection, and its bounding box is rebuilt
				// from the new relative point.
				if (SelectedEditElement.EditIndex == 0)
				{
					SelectedEditElement.DrawingSymbol.ParentSymbol?.OnChildUpdated(SelectedEditElement.DrawingSymbol);
					UpdateDrawingSymbolPosition(SelectedEditElement.DrawingSymbol, cv);
					CreateBoundingBox(SelectedEditElement.DrawingSymbol.ConvertToRelativePoint(cv));
				}
				else
				{
					// A resize handle keeps its previous position before it takes the clamped
					// point, and UpdatePosition then applies the change.
					previousEditElementPosition = new SKPoint(SelectedEditElement.Position.X, SelectedEditElement.Position.Y);
					SelectedEditElement.Position = cv;
					UpdatePosition(SelectedEditElement);
				}

				InvalidateVisual();
			}
		}

		/// <summary>
		/// Keeps a handle position inside limits set by the canvas and by the opposite handles.
		/// With fewer than five edit elements the value is returned unchanged, even for index 0. An
		/// index outside 0–4 leaves every bound at 0, so the point clamps to (0,0).
		/// </summary>
		SKPoint getClampedValueForEditElement(DrawingSymbolEditElement editElement, SKPoint value)
		{
			if (EditElements == null || EditElements.Count < 5)
			    return value;

			// The canvas size comes from SelectedEditElement's symbol, or from its parent's canvas
			// when the symbol is grouped.
			SKPoint canvasSize = SelectedEditElement.DrawingSymbol.ParentSymbol != null ? SelectedEditElement.DrawingSymbol.ParentSymbol.CanvasSize : SelectedEditElement.DrawingSymbol.CanvasSize;
			

			var topEditElement = EditElements[1];
			var dynamicEditElement = EditElements[2];
			var leftEditElement = EditElements[3];
			var staticEditElement = EditElements[4];

			var minX = 0f;
			var maxX = 0f;
			var minY = 0f;
			var maxY = 0f;
			var minSize = 60;

			switch (editElement.EditIndex)
			{
				case 0: // drawing symbol

					return SKCanvasViewControl.KeepOnBoard(editElement.DrawingSymbol, value);

				// Case 1 stays at least two handle widths or heights before handles 2 and 3, and
				// at most canvas minus 60. Example: handle 2 at X 300 with width 10 gives maxX
				// 280; a canvas 250 wide lowers that to 190.
				case 1:

					minX = 0;
					maxX = dynamicEditElement.Position.X - (2 * dynamicEditElement.Width);
					if (maxX > canvasSize.X - minSize)
					    maxX = canvasSize.X - minSize;
					minY = 0;
					maxY = leftEditElement.Position.Y - (2 * leftEditElement.Height);
					if (maxY > canvasSize.Y - minSize)
					    maxY = canvasSize.Y - minSize;

					break;

				// Handles 2, 3 and 4 mirror case 1: each lower bound is at least 60, and each
				// upper bound is the canvas edge or the opposing handle's limit.
				case 2:

					minX = topEditElement.Position.X + (2 * topEditElement.Width);
					if (minX < minSize)
					    minX = minSize;
					maxX = canvasSize.X;
					minY = 0;
					maxY = staticEditElement.Position.Y - (2 * staticEditElement.Height);
					if (maxY > canvasSize.Y - minSize)
					    maxY = canvasSize.Y - minSize;

					break;

				case 3:

					minX = 0;
					maxX = staticEditElement.Position.X - (2 * staticEditElement.Width);
					if (maxX > canvasSize.X - minSize)
					    maxX = canvasSize.X - minSize;
					minY = topEditElement.Position.Y + (2 * topEditElement.Height);
					if (minY < minSize)
					    minY = minSize;
					maxY = canvasSize.Y;

					break;

				case 4:

					minX = leftEditElement.Position.X + (2 * leftEditElement.Width);
					if (minX < minSize)
					    minX = minSize;
					maxX = canvasSize.X;
					minY = dynamicEditElement.Position.Y + (2 * dynamicEditElement.Height);
					if (minY < minSize)
					    minY = minSize;
					maxY = canvasSize.Y;

					break;
			}

			// An inverted range has no valid position. A NaN point is returned as a "reject"
			// marker that the PointerPosition setter checks for.
			if (minX > maxX)
			{
				Trace.WriteLine($"minX > maxX: {editElement.EditIndex.ToString()} min {minX} max {maxX}");
				return new SKPoint(float.NaN, float.NaN);
			}

			if (minY > maxY)
			{
				Trace.WriteLine($"minY > maxY: {editElement.EditIndex.ToString()} min {minY} max {maxY}");
				return new SKPoint(float.NaN, float.NaN);
			}

			// After the range checks min ≤ max on both axes, so the clamp is well defined.
			return new SKPoint(Math.Clamp(value.X, minX, maxX), Math.Clamp(value.Y, minY, maxY));
		}		

		/// <summary>
		/// Selection list kept by the canvas control that hosts this overlay.
		/// </summary>
		public ObservableCollection<DrawingSymbol> SelectedDrawingSymbols => (DrawingTarget as Controls.SKCanvasViewControl)
			.SelectedDrawingSymbols;

		CoachBoardViewModel CoachBoardViewModel => _coachBoardViewModel;

		/// <summary>
		/// Read through reflection, because only some symbol types have a PlayerDesign property; it
		/// is null when the property is absent.
		/// </summary>
		string PlayerDesign => DrawingSymbol.GetType().GetProperty("PlayerDesign")?.GetValue(DrawingSymbol).ToString();
		bool HasSeparateNumberBox =>
			PlayerDesign == "PlayerWithNumberAndText" ||
			PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
			PlayerDesign == "PlayerWithJerseyAndText";

		/// <summary>
		/// Also true when no design is available, as for equipment without the property.
		/// </summary>
		bool CarriesNumberInTextBox =>
			string.IsNullOrEmpty(PlayerDesign) ||
			PlayerDesign == "PlayerWithOnlyNumber" ||
			PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" ||
			PlayerDesign == "PlayerWithOnlyNumberWithinSquare" ||
			PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" ||
			PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ||
			PlayerDesign == "PlayerWithJersey" ||
			PlayerDesign == "PlayerCircleAnimation" ||
			PlayerDesign == "PlayerWithOnlyNumberAndArrow" ||
			PlayerDesign == "PlayerWithSleeves";

		string Pulsate => DrawingSymbol.GetType().GetProperty("Pulsate")?.GetValue(DrawingSymbol).ToString();

		/// <summary>
		/// Index 0 is the symbol itself and indices 1 to 4 are the handles that
		/// getClampedValueForEditElement reads.
		/// </summary>
		private List<DrawingSymbolEditElement> EditElements = new();
		SKPoint pointPositionDifference = new SKPoint(0, 0);
		/// <summary>
		/// One list of edit elements per symbol; the first element of each list identifies its
		/// symbol.
		/// </summary>
		private readonly List<List<DrawingSymbolEditElement>> EditElementsList = new();

		SKPoint HoverPointPosition
		{
			set
			{
				hoverPointPosition = value;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Absolute positions captured at drag start. Group moves add the total offset to these, so
		/// rounding does not build up over many pointer events.
		/// </summary>
		private readonly Dictionary<DrawingSymbol, SKPoint> initialSymbolPositions =
			new Dictionary<DrawingSymbol, SKPoint>();

		SKPoint previousEditElementPosition = SKPoint.Empty;

		/// <summary>
		/// The number box is used if it has focus, otherwise the text box. The clipboard write is
		/// not awaited.
		/// </summary>
		private void CopyText(object? sender, RoutedEventArgs e)
		{    
			if (EditArea == null) return;

			var p = EditArea.FindControl<TextBox>("txtEditNumber").IsFocused 
				? EditArea.FindControl<TextBox>("txtEditNumber") 
				: EditArea.FindControl<TextBox>("txtEditText");
		    if (!string.IsNullOrEmpty(p.SelectedText)) 
		    {
				var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
				if (clipboard == null) return;
		        _ = clipboard.SetTextAsync(p.SelectedText).ConfigureAwait(false);
		    }
		}

		private async void PasteText(object? sender, RoutedEventArgs e)
		{
			try 
			{
				if (TopLevel.GetTopLevel(this)?.Clipboard is not {} cbd) return;
				string text = await cbd.TryGetTextAsync();
				if (!string.IsNullOrEmpty(text) && EditArea != null)
				{
					var textBox = EditArea.FindControl<TextBox>("txtEditNumber").IsFocused
						? EditArea.FindControl<TextBox>("txtEditNumber")
						: EditArea.FindControl<TextBox>("txtEditText");

				    // Selection ends can be in either order. Example: start 5 and end 2 give start
				    // 2 and length 3, so those three characters are replaced and the caret lands
				    // after the pasted text.
				    int start = Math.Min(textBox.SelectionStart, textBox.SelectionEnd);
				    int length = Math.Max(textBox.SelectionStart, textBox.SelectionEnd) - start;
				    textBox.Text = textBox.Text.Remove(start, length);
				    textBox.Text = textBox.Text.Insert(start, text);
				    textBox.CaretIndex = start + text.Length;

					// Only the text box changes the element's size, so only pasting there triggers
					// ModifySizeToContent.
					if (EditArea.FindControl<TextBox>("txtEditText").IsFocused) 
					{
						ModifySizeToContent();
					}
				}
			}
			catch (Exception exception)
			{
				// Clipboard or text errors are logged rather than raised, because an async void
				// handler has no caller to catch them.
				Infrastructure.CoachBoardLog.TryLogToRemote("CoachBoard.PasteText.Error", exception.ToString());
			}
		}

		private async void CutText(object? sender, RoutedEventArgs e)
		{
			try 
			{
				if (EditArea is not null) 
				{
					var textBox = EditArea.FindControl<TextBox>("txtEditNumber").IsFocused
						? EditArea.FindControl<TextBox>("txtEditNumber")
						: EditArea.FindControl<TextBox>("txtEditText");

				
					if (!string.IsNullOrEmpty(textBox.SelectedText))
					{
						var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
						if (clipboard == null) return;
						// The clipboard write is awaited before the selection is cleared, so the
						// text is removed only after it was copied.
						await clipboard.SetTextAsync(textBox.SelectedText);
						textBox.SelectedText = "";

						if (EditArea.FindControl<TextBox>("txtEditText").IsFocused) {

							ModifySizeToContent();
						}
					}
				}
			}
			catch (Exception exception)
			{
				Infrastructure.CoachBoardLog.TryLogToRemote("CoachBoard.CutText.Error", exception.ToString());
			}
		}

		/// <summary>
		/// Marks the event handled before rotating, so the press does not also reach the canvas
		/// beneath.
		/// </summary>
		private void RotateButtonGrid_PointerPressed(object? sender, PointerPressedEventArgs e)
		{
			e.Handled = true;
			CoachBoardViewModel.RotateEquipmentSymbolCommand.Execute(null);
			contextMenu.IsVisible = false;
		}
	}
}
