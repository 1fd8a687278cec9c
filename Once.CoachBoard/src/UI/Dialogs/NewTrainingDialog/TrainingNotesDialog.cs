/*
 * Builds a fixed-width dialog for creating or editing a training. It has title and sport inputs, a
 * field section, field appearance options, a collapsed block of extra text fields and a
 * cancel/save footer. Every input binds by property name to the DataContext, and most sections
 * come from static builders on NewProjectDialog. Changing the sport resets the lines option and
 * shows only the grid for that sport. Once attached, the dialog caps its height from its parent
 * and, after layout changes, shifts its translate transform so it stays inside the parent.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Once.CoachBoard.UI.Common;
using Once.VideoAnalyser.Localization;
using System;
using System.Reactive.Linq;

namespace Once.CoachBoard.UI.Dialogs.NewTrainingDialog
{
	public class TrainingNotesDialog : DialogBase
	{
		/// <summary>
		/// Used only as the fixed Width set in SetDialogDimensions.
		/// </summary>
		private const double DialogWidth = 600;
		/// <summary>
		/// Height kept free in the host when capping the dialog. A 700 px host gives MaxHeight 612,
		/// while a 380 px host gives 292, which MinDialogHeight raises to 320.
		/// </summary>
		private const double HostHeightReserve = 88;
		private const double MinDialogHeight = 320;

		/// <summary>
		/// Chooses between the edit and create labels for the dialog title and the save button.
		/// </summary>
		private readonly bool isEdit;
		private TextBox? txtTitle;
		private Border? titleBorder;
		private ComboBox? cmbSelectSport;
		private RadioButton? linesShownRadio;
		/// <summary>
		/// One grid per sport, filled by BuildSportFieldsContainer. SyncSportVisibility treats
		/// position i as matching entry i of ListOfSports.
		/// </summary>
		private Grid[]? sportGrids;
		private IDisposable? hostBoundsSubscription;
		/// <summary>
		/// Dialog and host sizes seen at the last clamp, so layout passes with unchanged sizes skip
		/// the clamp.
		/// </summary>
		private Size lastClampSize;
		private Size lastClampHostSize;

		/// <summary>
		/// Null when the DataContext is any other type, so every use goes through null-conditional
		/// access.
		/// </summary>
		private NewProjectDialogViewModel? Vm => DataContext as NewProjectDialogViewModel;

		protected override Thickness ContentMargin => new Thickness(24, 20, 16, 20);

		public TrainingNotesDialog(bool isEdit = false) : base(Labels.GetLabel(isEdit ? "NewTrainingDialog_Notes" : "Training_TrainingsView_NewTrainingTitle"))
		{
			this.isEdit = isEdit;
		}

		protected override void SetDialogDimensions() => Width = DialogWidth;

		protected override void PopulateHeaderContent(Grid headerContentGrid)
		{
			base.PopulateHeaderContent(headerContentGrid);
			AddCloseButtonToHeaderContent(() => Vm?.CloseDialogCommand?.Execute(null), 1);
		}

		protected override void PopulateDialogContent(Grid contentGrid)
		{
			if (contentGrid == null)
			{
				return;
			}

			// Makes the second row of the base grid take the remaining height, so the scroll
			// viewer gets a bounded height and can scroll. Nothing changes if MainGrid is null or
			// has one row.
			if (MainGrid?.RowDefinitions.Count > 1)
			{
				MainGrid.RowDefinitions[1].Height = GridLength.Star;
			}

			// The star row holds the scrolling content and the Auto row holds the footer, so the
			// buttons stay visible however long the content grows.
			contentGrid.RowDefinitions = new RowDefinitions("*,Auto");

			var content = new StackPanel
			{
				Spacing = 20,
				Children =
				{
					BuildTitleAndSportRow(),
					BuildFieldSection(),
					BuildAppearanceSection(),
					BuildAdditionalInfoExpander()
				}
			};

			contentGrid.Children.Add(new ScrollViewer
			{
				[Grid.RowProperty] = 0,
				VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
				HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
				Content = content
			});
			contentGrid.Children.Add(BuildFooter(1));

			// Escape is bound only if the command exists when the content is built. The pattern
			// captures it once and does not rebind if it changes later.
			if (Vm?.CloseDialogCommand is { } closeCmd)
			{
				contentGrid.KeyBindings.Add(new KeyBinding
				{
					Gesture = new KeyGesture(Key.Escape),
					Command = closeCmd
				});
			}
		}

		private TextBlock InputLabel(string labelKey) => new TextBlock
		{
			Text = Labels.GetLabel(labelKey),
			Foreground = LabelTextBlockForeground,
			FontSize = RegularTextFontSize,
			FontWeight = DefaultFontWeight,
			Margin = new Thickness(0, 0, 0, 6)
		};

		private TextBlock SectionHeading(string labelKey) => new TextBlock
		{
			Text = Labels.GetLabel(labelKey),
			Foreground = HeaderTextBlockForeground,
			FontSize = TitleFontSize,
			FontWeight = DefaultFontWeight,
			VerticalAlignment = VerticalAlignment.Center
		};

		/// <summary>
		/// The fixed height lets the label centre vertically against an option row of that height.
		/// Appearance rows pass 32 for lines and 36 for backgrounds.
		/// </summary>
		private Border OptionLabel(string labelKey, double lineHeight) => new Border
		{
			Height = lineHeight,
			VerticalAlignment = VerticalAlignment.Top,
			Margin = new Thickness(0, 0, 16, 0),
			Child = new TextBlock
			{
				Text = Labels.GetLabel(labelKey),
				Foreground = LabelTextBlockForeground,
				FontSize = RegularTextFontSize,
				TextWrapping = TextWrapping.NoWrap,
				VerticalAlignment = VerticalAlignment.Center
			}
		};

		private Control BuildTitleAndSportRow()
		{
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("*,12,200"),
				RowDefinitions = new RowDefinitions("Auto,Auto")
			};

			grid.Children.Add(InputLabel("NewTrainingDialog_Title"));

			var sportHeader = InputLabel("EditTrainingDialog_Sport_Title");
			sportHeader[Grid.ColumnProperty] = 2;
			grid.Children.Add(sportHeader);

			titleBorder = new Border
			{
				[Grid.RowProperty] = 1,
				CornerRadius = new CornerRadius(5),
				BorderThickness = new Thickness(1),
				BorderBrush = Brushes.Transparent
			};
			// The border turns red while IsTitleValid is false and is transparent otherwise.
			titleBorder.Bind(Border.BorderBrushProperty, new Binding("IsTitleValid")
			{
				Converter = new FuncValueConverter<bool, IBrush>(isValid => isValid ? Brushes.Transparent : Brushes.Red)
			});

			txtTitle = new TextBox
			{
				Classes = { "Once-TextboxDark" },
				Background = InputFieldBackground,
				MinHeight = ButtonMinHeight - 2,
				VerticalContentAlignment = VerticalAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				Foreground = Brushes.White,
				CaretBrush = Brushes.White,
				Focusable = true
			};
			txtTitle.Bind(TextBox.TextProperty, new Binding("Title")
			{
				Mode = BindingMode.TwoWay
			});
			titleBorder.Child = txtTitle;
			grid.Children.Add(titleBorder);

			cmbSelectSport = new ComboBox
			{
				[Grid.RowProperty] = 1,
				[Grid.ColumnProperty] = 2,

				Classes = { "control-ComboBoxDark" },
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Focusable = true,
				Background = InputFieldBackground,
				Foreground = HeaderTextBlockForeground,
				CornerRadius = new CornerRadius(5),
				BorderBrush = LabelTextBlockForeground,
				Height = ButtonMinHeight
			};
			// Adds the dark item style class to each dropdown item container as it is prepared.
			cmbSelectSport.ContainerPrepared += static (_, e) =>
				e.Container.Classes.Add("control-ComboBoxItemDark");

			cmbSelectSport.Bind(ItemsControl.ItemsSourceProperty, new Binding("ListOfSports"));
			cmbSelectSport.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSport") { Mode = BindingMode.TwoWay });
			// Selection changes are handled in SportPickerPropertyChanged, which resets the lines
			// option and updates sport grid visibility.
			cmbSelectSport.PropertyChanged += SportPickerPropertyChanged;
			NewProjectDialog.LockWhenFieldMapped(cmbSelectSport);
			grid.Children.Add(cmbSelectSport);

			return grid;
		}

		private Control BuildFieldSection()
		{
			var headerLabel = SectionHeading("EditTrainingDialog_Field_Title");
			// The heading has its own visibility binding. The whole section is also hidden when
			// IsFieldEditable is false.
			headerLabel.Bind(IsVisibleProperty, new Binding("VisibilityFieldButtons"));

			var importBtn = NewProjectDialog.BuildImportCustomFieldButton();
			importBtn[Grid.ColumnProperty] = 1;

			// The out parameter stores the per-sport grids in the field that SyncSportVisibility
			// walks.
			var sportFieldsContainer = NewProjectDialog.BuildSportFieldsContainer(out sportGrids, true);
			sportFieldsContainer.Margin = new Thickness(0, 8, 0, 0);

			var section = new StackPanel
			{
				Children =
				{
					new Grid
					{
						ColumnDefinitions = new ColumnDefinitions("*,Auto"),
						Children = { headerLabel, importBtn }
					},
					sportFieldsContainer
				}
			};
			section.Bind(IsVisibleProperty, new Binding("IsFieldEditable"));
			return section;
		}

		private Control BuildAppearanceSection()
		{
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("Auto,*"),
				RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
			};

			var header = SectionHeading("EditTrainingDialog_FieldAppearance_Title");
			header.Margin = new Thickness(0, 0, 0, 8);
			Grid.SetColumnSpan(header, 2);
			grid.Children.Add(header);

			var linesLabel = OptionLabel("EditTrainingDialog_Lines_Title", 32);
			linesLabel[Grid.RowProperty] = 1;
			linesLabel.Bind(IsVisibleProperty, new Binding("IsLinesRowVisible"));
			grid.Children.Add(linesLabel);

			// The shown-lines radio button is kept so a sport change can select it again.
			var linesOptions = NewProjectDialog.BuildLinesOptions(out linesShownRadio);
			linesOptions.Margin = new Thickness(0, 0, 32, 0);

			var linesRow = new WrapPanel
			{
				[Grid.RowProperty] = 1,
				[Grid.ColumnProperty] = 1,
				Orientation = Avalonia.Layout.Orientation.Horizontal,
				Margin = new Thickness(0, 0, 0, 8),
				Children =
				{
					linesOptions,
					NewProjectDialog.BuildFieldPatternRow(0, true)
				}
			};
			linesRow.Bind(IsVisibleProperty, new Binding("IsLinesRowVisible"));
			grid.Children.Add(linesRow);

			var bgLabel = OptionLabel("EditTrainingDialog_Background_Title", 36);
			bgLabel[Grid.RowProperty] = 2;
			grid.Children.Add(bgLabel);

			var bgRow = NewProjectDialog.BuildBackgroundSwatchRow(true);
			bgRow[Grid.RowProperty] = 2;
			bgRow[Grid.ColumnProperty] = 1;
			grid.Children.Add(bgRow);

			return grid;
		}

		private Control BuildAdditionalInfoExpander()
		{
			var fieldsGrid = new Grid
			{
				Margin = new Thickness(0, 12, 0, 0)
			};
			// Eight Auto rows match the rows used below: objectives at 0, the four-field row at 1,
			// five text rows at 2 to 6 and the checkbox at 7.
			for (int i = 0; i < 8; i++)
			{
				fieldsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			}

			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(0, "NewTrainingDialog_TrainingObjectives",
				"TrainingObjectives", "txtTrainingObjectives", compact: true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildFourFieldRow(1, true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(2, "NewTrainingDialog_Description",
				"Description", "txtDescription", compact: true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(3, "NewTrainingDialog_Introduction",
				"Introduction", "txtIntroduction", compact: true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(4, "NewTrainingDialog_MainPart",
				"MainPart", "txtMainPart", compact: true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(5, "NewTrainingDialog_Finishing",
				"Finishing", "txtFinishing", compact: true));
			fieldsGrid.Children.Add(NewProjectDialog.BuildLabeledTextBoxRow(6, "NewTrainingDialog_Equipment",
				"Equipment", "txtEquipment", compact: true));

			var televisionModeCheckbox = new CheckBox
			{
				[Grid.RowProperty] = 7,
				Content = new TextBlock
				{
					Text = Labels.GetLabel("EditTrainingDialog_TelevisionModeTextBlock_Title"),
					Foreground = Brushes.White,
					FontSize = RegularTextFontSize
				}
			};
			televisionModeCheckbox.Bind(ToggleButton.IsCheckedProperty, new Binding("TelevisionMode"));
			fieldsGrid.Children.Add(televisionModeCheckbox);

			return new Expander
			{
				Header = SectionHeading("NewTrainingDialog_AdditionalInfo"),
				FontSize = RegularTextFontSize,
				IsExpanded = false,
				Padding = new Thickness(0),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				Content = fieldsGrid
			};
		}

		private StackPanel BuildFooter(int rowIndex)
		{
			var footerPanel = new StackPanel
			{
				[Grid.RowProperty] = rowIndex,
				Orientation = Avalonia.Layout.Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Right,
				Spacing = 8,
				Margin = new Thickness(0, 16, 8, 0)
			};
			var cancelButton = new Button
			{
				Classes = { "Once-ButtonGreyBorder" },
				Content = Labels.GetLabel("NewTrainingDialog_ButtonCancel"),
				MinWidth = ButtonMinWidth,
				Height = ButtonMinHeight
			};
			cancelButton.Bind(Button.CommandProperty, new Binding("CloseDialogCommand"));
			footerPanel.Children.Add(cancelButton);

			var saveButton = new Button
			{
				Classes = { "Once-ButtonGreen" },
				Content = Labels.GetLabel(isEdit ? "NewTrainingDialog_ButtonSave" : "NewTrainingDialog_ButtonCreate"),
				FontWeight = FontWeight.Bold,
				MinWidth = ButtonMinWidth,
				Height = ButtonMinHeight
			};
			saveButton.Bind(Button.CommandProperty, new Binding("CreateTrainingCommand"));
			// A binding with no path passes the DataContext itself as the command parameter.
			saveButton.Bind(Button.CommandParameterProperty, new Binding());
			footerPanel.Children.Add(saveButton);
			return footerPanel;
		}

		private void SportPickerPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			// This handler sees every property change on the combo box, so anything other than the
			// selected item is ignored.
			if (e.Property != SelectingItemsControl.SelectedItemProperty)
			{
				return;
			}

			// The lines option resets only when one selection is replaced by a different one. Null
			// to "A" keeps the current choice, while "A" to "B" checks the shown-lines radio.
			if (e.OldValue != null && !Equals(e.OldValue, e.NewValue))
			{
				if (linesShownRadio is { } r)
				{
					r.IsChecked = true;
				}
			}

			SyncSportVisibility();
		}

		private void SyncSportVisibility()
		{
			// A non-string selection or a missing view model gives -1, so every sport grid is
			// hidden.
			int selectedIndex = cmbSelectSport?.SelectedItem is string name
				? Vm?.ListOfSports.IndexOf(name) ?? -1
				: -1;
			// The null check sits in the loop condition, so the loop does nothing before the grids
			// are built.
			for (int i = 0; sportGrids != null && i < sportGrids.Length; i++)
			{
				sportGrids[i].IsVisible = (i == selectedIndex);
			}
		}

		private void AddOutlineAndShadow()
		{
			if (MainGrid == null)
			{
				return;
			}

			// Inserted at index 0 so it draws behind the content. It spans both rows and ignores
			// hit testing, so it never takes input.
			var shadow = new Border
			{
				CornerRadius = new CornerRadius(7),
				Background = DialogContentBackgroundColor,
				BoxShadow = BoxShadows.Parse("0 8 24 0 #66000000"),
				IsHitTestVisible = false
			};
			Grid.SetRowSpan(shadow, 2);
			MainGrid.Children.Insert(0, shadow);

			// Added last so it draws above the content. It also ignores hit testing, so clicks
			// reach the controls underneath.
			var outline = new Border
			{
				CornerRadius = new CornerRadius(7),
				BorderThickness = new Thickness(1),
				BorderBrush = SeparatorLinesBrush,
				IsHitTestVisible = false
			};
			Grid.SetRowSpan(outline, 2);
			MainGrid.Children.Add(outline);
		}

		protected override void OnCreated()
		{
			SyncSportVisibility();
			AddOutlineAndShadow();

			// Posted to the UI thread with a short delay, so focus is requested after the current
			// dispatch instead of during creation.
			_ = Dispatcher.UIThread.InvokeAsync(async () =>
			{
				await System.Threading.Tasks.Task.Delay(10);
				if (txtTitle == null)
				{
					return;
				}
				txtTitle.Focus(NavigationMethod.Unspecified);
				// Puts the caret after any existing text, so an edited title "Drills" gets caret
				// index 6. An empty title gives 0.
				txtTitle.CaretIndex = txtTitle.Text?.Length ?? 0;
			});
		}

		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);
			// Disposing first and removing the handler before adding it means a reattach never
			// leaves two subscriptions or two handlers.
			hostBoundsSubscription?.Dispose();
			// Recomputes MaxHeight whenever the parent control's bounds change.
			hostBoundsSubscription = (Parent as Control)?.GetObservable(BoundsProperty).Subscribe(_ => ApplyHostHeightLimit());
			ApplyHostHeightLimit();
			LayoutUpdated -= OnLayoutUpdatedClampIntoHost;
			LayoutUpdated += OnLayoutUpdatedClampIntoHost;
		}

		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromVisualTree(e);
			hostBoundsSubscription?.Dispose();
			hostBoundsSubscription = null;
			LayoutUpdated -= OnLayoutUpdatedClampIntoHost;
		}

		private void ApplyHostHeightLimit()
		{
			// Skips the cap until the host has a height, so an unmeasured host does not set
			// MaxHeight.
			if (Parent is not Control host || host.Bounds.Height <= 0)
			{
				return;
			}
			// Math.Max keeps the cap at or above MinDialogHeight even in very short hosts.
			MaxHeight = Math.Max(MinDialogHeight, host.Bounds.Height - HostHeightReserve);
		}

		private void OnLayoutUpdatedClampIntoHost(object? sender, EventArgs e)
		{
			if (Parent is not Control host)
			{
				return;
			}
			// Returns early when neither size has changed, so the clamp runs once per size change
			// and not on every layout pass.
			if (Bounds.Size == lastClampSize && host.Bounds.Size == lastClampHostSize)
			{
				return;
			}
			lastClampSize = Bounds.Size;
			lastClampHostSize = host.Bounds.Size;
			ClampIntoHost(host);
		}

		private void ClampIntoHost(Control host)
		{
			// Only a TranslateTransform is adjusted. With no transform or another type, the
			// position is left as it is.
			if (RenderTransform is not TranslateTransform t)
			{
				return;
			}
			// The visible position is the layout position plus the translation. For example, X 100
			// with t.X 250 gives left 350; with dialog width 600 in an 800-wide host,
			// overflowRight is 150 and t.X becomes 100.
			double left = Bounds.X + t.X;
			double top = Bounds.Y + t.Y;
			double overflowLeft = -left;
			double overflowTop = -top;
			double overflowRight = left + Bounds.Width - host.Bounds.Width;
			double overflowBottom = top + Bounds.Height - host.Bounds.Height;

			// Left and top overflow are checked first, so a dialog larger than its host lines up
			// with the host's left or top edge and overflows the other side.
			if (overflowLeft > 0)
			{
				t.X += overflowLeft;
			}
			else if (overflowRight > 0)
			{
				t.X -= overflowRight;
			}

			if (overflowTop > 0)
			{
				t.Y += overflowTop;
			}
			else if (overflowBottom > 0)
			{
				t.Y -= overflowBottom;
			}
		}
	}
}
