/*
 * Draws a toolbar image whose press flips a two-way-bound IsChecked, and shows the checked,
 * unchecked, hover or disabled image path for its state. A press only toggles IsChecked; Command
 * and CommandParameter affect nothing but IsEnabled, through CanExecute and CanExecuteChanged.
 * Once the constructor sets _propReady, OnPropertyChanged redraws on IsChecked and IsEnabled
 * changes, so a command becoming unavailable switches the picture by way of IsEnabled. The image
 * sits in a disabled inner Grid inside a transparent hand-cursor Grid, and TooltipText is bound to
 * the tooltip.
 */
using System;
using System.Windows;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System.Windows.Input;

namespace Once.CoachBoard.UI.Controls
{
    public class ToolbarToggleButton : UserControl
    {
        #region Public properties

        public bool IsChecked
        {
            get { return GetValue<bool>(IsCheckedProperty); }
            set { SetValue<bool>(IsCheckedProperty, value); }
        }
        public string UncheckedImage
        {
            get { return GetValue<string>(UncheckedImageProperty); }
            set { SetValue<string>(UncheckedImageProperty, value); }
        }
        public string UncheckedHoverImage
        {
            get { return GetValue<string>(UncheckedHoverImageProperty); }
            set { SetValue<string>(UncheckedHoverImageProperty, value); }
        }
        public string CheckedImage
        {
            get { return GetValue<string>(CheckedImageProperty); }
            set { SetValue<string>(CheckedImageProperty, value); }
        }
        public string CheckedHoverImage
        {
            get { return GetValue<string>(CheckedHoverImageProperty); }
            set { SetValue<string>(CheckedHoverImageProperty, value); }
        }
        public string DisabledImage
        {
            get { return GetValue<string>(DisabledImageProperty); }
            set { SetValue<string>(DisabledImageProperty, value); }
        }
        public string TooltipText
        {
            get { return GetValue<string>(TooltipTextProperty); }
            set { SetValue<string>(TooltipTextProperty, value); }
        }
        public bool ShowDropdownArrow
        {
            get { return GetValue<bool>(ShowDropdownArrowProperty); }
            set { SetValue<bool>(ShowDropdownArrowProperty, value); }
        }
		
		public ICommand Command
		{
			get { return GetValue<ICommand>(CommandProperty); }
			set { SetValue<ICommand>(CommandProperty, value); }
		}
		
		public object CommandParameter
		{
			get { return GetValue<object>(CommandParameterProperty); }
			set { SetValue<object>(CommandParameterProperty, value); }
		}
		#endregion

		#region Private properties

		private bool _propReady;
		/// <summary>
		/// Centred with no fixed size; the handlers below set its Source to an image path string.
		/// </summary>
		private readonly ImageControl Image = new ImageControl {
			Margin = new Thickness(0),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
		};

		#endregion

		public ToolbarToggleButton()
        {
			BuildControl();

            Initialized += new EventHandler(ToolbarToggleButton_Initialized);
			_propReady = true;
			// Makes a change of IsEnabled invalidate the control's rendering, so the swapped image
			// is drawn.
			AffectsRender<ToolbarToggleButton>(
				IsEnabledProperty
			);
		}

		private void BuildControl()
		{
			var tooltipPopup = new Grid {
				Background = Brushes.Transparent,
				Cursor     = new Cursor(StandardCursorType.Hand)
			};
       		
			// A single star row lets the inner Grid take the full height of the outer Grid.
			tooltipPopup.RowDefinitions       = new RowDefinitions("*");
		
			var visibleContainer = new Grid(); {
				visibleContainer.IsEnabled = false;		// 外側のコントロールを操作可能にするために、ここは無効にしておく
				visibleContainer.Margin = new Thickness(0);
				visibleContainer.Children.Add(Image);
			}
			tooltipPopup.Children.Add(visibleContainer);
			Content = tooltipPopup;
			// Follows TooltipText, so later changes to TooltipText update the tip.
			this.Bind(ToolTip.TipProperty, this.GetObservable(TooltipTextProperty));
		}

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // 初期化中ならバイパス
            if (!_propReady)
            {
                return;
            }
            // Only command, parameter, checked and enabled changes are routed; an image property
            // changed after initialization shows only at the next state or pointer event.
            if (change.Property == CommandProperty)
            {
                OnCommandPropertyChanged(change);
            } else if (change.Property == CommandParameterProperty)
			{
				OnCommandParameterPropertyChanged(change);
			} else if (change.Property == IsCheckedProperty) {
				OnIsCheckedPropertyChanged(change);
            } else if (change.Property == IsEnabledProperty) {
				OnIsEnabledPropertyChanged(change);
			}
        }

        private void ToolbarToggleButton_Initialized(object? sender, EventArgs e)
        {
			// Same image fallbacks as ToggleButtonControl. Image properties are not routed here,
			// so ToggleCheckedState is called below to show the first image. If the command sets
			// IsEnabled from true to false, OnIsEnabledPropertyChanged shows DisabledImage, and
			// ToggleCheckedState then returns without overwriting it.
			if (UncheckedImage != null && UncheckedHoverImage == null) {
				UncheckedHoverImage = UncheckedImage;
			}
			if (CheckedImage != null && CheckedHoverImage == null) {
				CheckedHoverImage = CheckedImage;
			}
			if (UncheckedImage != null && CheckedImage == null) {
				CheckedImage = UncheckedImage;
				CheckedHoverImage = UncheckedHoverImage;
			}
            if (Command != null)
            {
                IsEnabled = Command.CanExecute(CommandParameter);
            }
            ToggleCheckedState();
            PointerEntered += new EventHandler<PointerEventArgs>(ToolbarToggleButton_PointerEnter);
            PointerExited += new EventHandler<PointerEventArgs>(ToolbarToggleButton_PointerLeave);
            PointerPressed += new EventHandler<PointerPressedEventArgs>(ToolbarToggleButton_PointerPressed);
			PointerCaptureLost += new EventHandler<PointerCaptureLostEventArgs>(ToolbarToggleButton_PointerCaptureLost);
		}

		private void ToolbarToggleButton_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
		{
			// Restores the non-hover image for the state, or DisabledImage when disabled.
			if (IsEnabled)
			{
				if (IsChecked)
				{
					Image.Source = CheckedImage;
				}
				else
				{
					Image.Source = UncheckedImage;
				}
			}
			else
			{
				Image.Source = DisabledImage;
			}
		}

		private void ToolbarToggleButton_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
			PointerPoint pointerPoint = e.GetCurrentPoint(this);
			// Presses beyond the right or bottom edge of Bounds are ignored; any button otherwise
			// toggles, and no command is run here.
			if (pointerPoint.Position.X > Bounds.Width || pointerPoint.Position.Y > Bounds.Height) {
				return;
			}
			// With the two-way default binding, this set is written back to the source.
			IsChecked = !IsChecked;
        }

        private void ToolbarToggleButton_PointerLeave(object? sender, PointerEventArgs e)
        {
			if (IsEnabled)
			{
				if (IsChecked)
				{
					Image.Source = CheckedImage;
				}
				else
				{
					Image.Source = UncheckedImage;
				}
			}
			else
			{
				Image.Source = DisabledImage;
			}
		}

        private void ToolbarToggleButton_PointerEnter(object? sender, PointerEventArgs e)
        {
            // The hover image is chosen by IsChecked alone.
            if (IsChecked)
            {
				Image.Source = CheckedHoverImage;
			} else {
				Image.Source = UncheckedHoverImage;
			}
        }

		private void OnIsCheckedPropertyChanged( AvaloniaPropertyChangedEventArgs e )
		{
			if (e.Sender == this) {
				ToggleCheckedState();
			}
		}

		private void OnIsEnabledPropertyChanged( AvaloniaPropertyChangedEventArgs e )
		{
			// Shows DisabledImage when disabled and the normal image for the state otherwise;
			// Command_CanExecuteChanged reaches the picture through this path.
			if (e.Sender == this) {
				if (IsEnabled) {
					if (IsChecked) {
						Image.Source = CheckedImage;
					} else {
						Image.Source = UncheckedImage;
					}
				} else {
					Image.Source = DisabledImage;
				}
			}
		}

		private void OnCommandPropertyChanged( AvaloniaPropertyChangedEventArgs e )
		{
			// Removing before adding keeps a single subscription when the same command is set
			// again; a null command leaves IsEnabled as it was.
			if (e.Sender == this && e.NewValue != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
				Command.CanExecuteChanged -= new EventHandler(Command_CanExecuteChanged);
				Command.CanExecuteChanged += new EventHandler(Command_CanExecuteChanged);;
			}
		}
		private void OnCommandParameterPropertyChanged( AvaloniaPropertyChangedEventArgs e )
		{
			// Rechecks availability for a new non-null parameter.
			if (e.Sender == this && e.NewValue != null && Command != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
			}
		}
		private void Command_CanExecuteChanged(object? sender, EventArgs e)
		{
			// Only updates IsEnabled; OnIsEnabledPropertyChanged then picks the image.
			if (Command != null)
				IsEnabled = Command.CanExecute(CommandParameter);
		}

		public void ToggleCheckedState()
		{
			// Returns while disabled, so the image chosen for the disabled state stays when
			// IsChecked changes.
			if (!IsEnabled)return;

			// チェックされている場合
			if (IsChecked)
			{
				Image.Source = CheckedImage;
			}
			else
			{
				Image.Source = UncheckedImage;
			}
		}

		#region Static properties

		/// <summary>
		/// Provides a dependency property that allows two representations of the state
		/// of the button.
		/// </summary>
		public static readonly StyledProperty<bool> IsCheckedProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, bool>("IsChecked", false, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

		public static readonly StyledProperty<string> UncheckedImageProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("UncheckedImage", null);

		public static readonly StyledProperty<string> UncheckedHoverImageProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("UncheckedHoverImage", null);

		public static readonly StyledProperty<string> CheckedImageProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("CheckedImage", null);

		public static readonly StyledProperty<string> CheckedHoverImageProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("CheckedHoverImage", null);

		public static readonly StyledProperty<string> DisabledImageProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("DisabledImage");

		public static readonly StyledProperty<string> TooltipTextProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, string>("TooltipText");

		public static readonly StyledProperty<bool> ShowDropdownArrowProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, bool>("ShowDropdownArrow", false);

		/// <summary>
		/// Command and CommandParameter bind two-way by default.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CommandProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, ICommand?>("Command", null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

		public static readonly StyledProperty<object?> CommandParameterProperty =
			AvaloniaProperty.Register<ToolbarToggleButton, object?>("CommandParameter", null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);
		#endregion
	}
}
