/*
 * Draws a clickable image that flips a boolean checked state on press and shows one of five image
 * paths: unchecked, checked, a hover form of each, and disabled. Styled property changes reach
 * OnPropertyChanged, which does nothing until the constructor sets _propReady and then routes each
 * change to a handler. Checked and image changes redraw through ToggleCheckedState, icon size
 * changes resize the inner image, and command changes recompute IsEnabled and subscribe to
 * CanExecuteChanged. Pointer handlers, attached in the Initialized handler, swap between hover and
 * normal images, and a press toggles IsChecked and then runs Command. Image.Source holds a path
 * string that the code compares directly with the image properties.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Once.CoachBoard.UI.Helper;
namespace Once.CoachBoard.UI.Controls
{
public class ToggleButtonControl : UserControl
	{
		#region Declarations

		/// <summary>
		/// Inner image element placed in a transparent Border by the constructor; the state and
		/// pointer handlers swap its Source, and ApplyIconSize sets its size and alignment.
		/// </summary>
		private readonly ImgControl Image;

		#endregion

		public bool IsChecked {
			get {
				return GetValue<bool>(IsCheckedProperty);
			}
			set {
				SetValue<bool>(IsCheckedProperty, value);
			}
		}

		public bool IsAutoToggleOn {
			get {
				return GetValue<bool>(IsAutoToggleOnProperty);
			}
			set {
				SetValue<bool>(IsAutoToggleOnProperty, value);
			}
		}

		public string UncheckedImage {
			get {
				return GetValue<string>(UncheckedImageProperty);
			}
			set {
				SetValue<string>(UncheckedImageProperty, value);
			}
		}
		
		public string UncheckedHoverImage {
			get {
				return GetValue<string>(UncheckedHoverImageProperty);
			}
			set {
				SetValue<string>(UncheckedHoverImageProperty, value);
			}
		}

		public string CheckedImage {
			get {
				return GetValue<string>(CheckedImageProperty);
			}
			set {
				SetValue<string>(CheckedImageProperty, value);
			}
		}
		
		public string CheckedHoverImage {
			get {
				return GetValue<string>(CheckedHoverImageProperty);
			}
			set {
				SetValue<string>(CheckedHoverImageProperty, value);
			}
		}

		public string DisabledImage {
			get {
				return GetValue<string>(DisabledImageProperty);
			}
			set {
				SetValue<string>(DisabledImageProperty, value);
			}
		}

		public ICommand Command {
			get {
				return GetValue<ICommand>(CommandProperty);
			}
			set {
				SetValue<ICommand>(CommandProperty, value);
			}
		}
		
		public object CommandParameter {
			get {
				return GetValue<object>(CommandParameterProperty);
			}
			set {
				SetValue<object>(CommandParameterProperty, value);
			}
		}

		/// <summary>
		/// NaN, the default, means no fixed width; ApplyIconSize shows how it combines with
		/// IconHeight.
		/// </summary>
		public double IconWidth {
			get {
				return (double)GetValue<double>(IconWidthProperty);
			}
			set {
				SetValue<double>(IconWidthProperty, value);
			}
		}

		public double IconHeight {
			get {
				return (double)GetValue<double>(IconHeightProperty);
			}
			set {
				SetValue<double>(IconHeightProperty, value);
			}
		}
		
		/// <summary>
		/// クリック時に待機せずコマンドを即時実行する
		/// </summary>
		public bool IsImmediateCommand {
			get {
				return GetValue<bool>(IsImmediateCommandProperty);
			}
			set {
				SetValue<bool>(IsImmediateCommandProperty, value);
			}
		}
		
        /// <summary>
        /// Raised after OnPointerPressed has run Command, and only when CanExecute passed at that
        /// moment.
        /// </summary>
        public event EventHandler CommandExecuted;

        #region Static properties

		/// <summary>
		/// Starts unchecked and binds two-way by default, so the flip in OnPointerPressed is
		/// written back to a bound source.
		/// </summary>
		public static readonly StyledProperty<bool> IsCheckedProperty =
			AvaloniaProperty.Register<ToggleButtonControl, bool>("IsChecked", false, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

		public static readonly StyledProperty<bool> IsAutoToggleOnProperty =
			AvaloniaProperty.Register<ToggleButtonControl, bool>("IsAutoToggleOn", true, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

		public static readonly StyledProperty<string> UncheckedImageProperty =
			AvaloniaProperty.Register<ToggleButtonControl, string>("UncheckedImage");

		public static readonly StyledProperty<string> UncheckedHoverImageProperty =
			AvaloniaProperty.Register<ToggleButtonControl, string>("UncheckedHoverImage");
		
		public static readonly StyledProperty<string> CheckedImageProperty =
			AvaloniaProperty.Register<ToggleButtonControl, string>("CheckedImage");

		public static readonly StyledProperty<string> CheckedHoverImageProperty =
			AvaloniaProperty.Register<ToggleButtonControl, string>("CheckedHoverImage");

		public static readonly StyledProperty<string> DisabledImageProperty =
			AvaloniaProperty.Register<ToggleButtonControl, string>("DisabledImage");

		public static readonly StyledProperty<ICommand> CommandProperty =
			AvaloniaProperty.Register<ToggleButtonControl, ICommand>("Command");

		public static readonly StyledProperty<object> CommandParameterProperty =
			AvaloniaProperty.Register<ToggleButtonControl, object>("CommandParameter");

		public static readonly StyledProperty<double> IconWidthProperty =
			AvaloniaProperty.Register<ToggleButtonControl, double>("IconWidth", double.NaN);

		public static readonly StyledProperty<double> IconHeightProperty =
			AvaloniaProperty.Register<ToggleButtonControl, double>("IconHeight", double.NaN);
		
		public static readonly StyledProperty<bool> IsImmediateCommandProperty =
			AvaloniaProperty.Register<ToggleButtonControl, bool>("IsImmediateCommand", false);
		
		#endregion

		/// <summary>
		/// Stays false until the constructor has built the content, so OnPropertyChanged ignores
		/// any change raised before then.
		/// </summary>
		private bool _propReady;

		/// <summary>
		/// Builds the content and sets the hand cursor; the pointer handlers and the image
		/// fallbacks are applied later, in ToggleButtonControl_Initialized, not here.
		/// </summary>
		public ToggleButtonControl()
		{
			Image = new ImgControl();
			Initialized += new EventHandler(ToggleButtonControl_Initialized);
			var container = new Border {
				Background       = Brushes.Transparent, // ヒットテスト用
				Child            = Image,
			};
			Content = container;
			_propReady = true;
			DataContextChanged += new EventHandler(ToggleButtonControl_DataContextChanged);
			Cursor = new Cursor(StandardCursorType.Hand);
		}

		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
		{
			base.OnPropertyChanged(change);
			// 初期化中ならバイパス
			if (!_propReady) {
				return;
			}
			// Only the listed properties are routed; a change to DisabledImage or
			// IsImmediateCommand is not, so a new DisabledImage appears only on the next command
			// or pointer event that sets Source.
			if (change.Property == CommandProperty) {
				OnCommandPropertyChanged(change);
			} else if (change.Property == CommandParameterProperty) {
				OnCommandParameterPropertyChanged(change);
			} else if (change.Property == IconWidthProperty || change.Property == IconHeightProperty) {
				OnIconSizePropertyChanged(change);
			} else if (change.Property == IsCheckedProperty ||
					change.Property == UncheckedImageProperty ||
					change.Property == UncheckedHoverImageProperty ||
					change.Property == CheckedImageProperty ||
					change.Property == CheckedHoverImageProperty) {
				OnPropertyChanged_internal(change);
		   }
		}
		
		private void OnIconSizePropertyChanged(AvaloniaPropertyChangedEventArgs e)
		{
			if (e.Sender == this) {
				ApplyIconSize();
			}
		}
		
		/// <summary>
		/// Example: IconWidth 24 with IconHeight NaN gives the image width 24, a free height and
		/// centred alignment; with both NaN the image has no fixed size and stretches to fill the
		/// Border.
		/// </summary>
		private void ApplyIconSize()
		{
			bool hasWidth  = !double.IsNaN(IconWidth);
			bool hasHeight = !double.IsNaN(IconHeight);
			bool hasAnyIcon = hasWidth || hasHeight;
			// 幅・高さ両方 NaN のときは Stretch。どちらかが指定されているときは Center。
			Image.Width  = hasWidth  ? IconWidth : double.NaN;
			Image.Height = hasHeight ? IconHeight : double.NaN;
			Image.HorizontalAlignment = hasAnyIcon ? HorizontalAlignment.Center : HorizontalAlignment.Stretch;
			Image.VerticalAlignment   = hasAnyIcon ? VerticalAlignment.Center : VerticalAlignment.Stretch;
		}

		private void OnCommandPropertyChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Delegates with the same target and method compare equal, so removing before adding
			// keeps a single subscription when the same command is assigned again. A null new
			// value skips the block and leaves IsEnabled as it was.
			if (e.Sender == this && e.NewValue != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
				Command.CanExecuteChanged -= new EventHandler(Command_CanExecuteChanged);
				Command.CanExecuteChanged += new EventHandler(Command_CanExecuteChanged);
			}
		}
		
		private void OnCommandParameterPropertyChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Rechecks availability for the new parameter; setting the parameter to null skips the
			// recheck.
			if (e.Sender == this && e.NewValue != null && Command != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
			}
		}
		private void Command_CanExecuteChanged(object? sender, EventArgs e)
		{
			// Besides updating IsEnabled, switches to DisabledImage when disabled. On re-enable it
			// restores the checked or unchecked image only if the disabled image is still showing,
			// so any other image is left in place. With no DisabledImage set, Source is not
			// touched.
			if (Command != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
				if (!IsEnabled && !string.IsNullOrEmpty(DisabledImage)) {
					Image.Source = DisabledImage;
				} else if (IsEnabled && !string.IsNullOrEmpty(DisabledImage) && Image.Source == DisabledImage) {
					Image.Source = IsChecked ? CheckedImage : UncheckedImage;
				}
			}

		}

		/// <summary>
		/// 外部からの呼び出し用。
		/// 文脈によってToggleButton.IsCheckedの値を使いたい場合この命令を使う。
		/// </summary>
		public void ToggleCheckedState()
		{
			// チェックされている場合
			if (IsChecked) {
				Image.Source = this.CheckedImage;
			} else {
				Image.Source = this.UncheckedImage;
			}
			// MaxWidth follows the chosen image: an empty or null path gives 0 and collapses the
			// control, Width 40 gives 40, and an unset (NaN) Width removes the cap. A Width of 0
			// or less leaves MaxWidth unchanged.
			if (string.IsNullOrEmpty(Image.Source)) {
				MaxWidth = 0;
			} else if (Width > 0) {
				MaxWidth = Width;
			} else if (double.IsNaN(Width)) {
				MaxWidth = double.PositiveInfinity;
			}
		}
		
		private void ToggleButtonControl_DataContextChanged(object? sender, EventArgs e)
		{
		}
		
		private void ToggleButtonControl_Initialized(object? sender, EventArgs e)
		{
			// Fills missing images from the ones given. Example: with only UncheckedImage set,
			// UncheckedHoverImage copies it, the second check does nothing because CheckedImage is
			// null, and the third sets CheckedImage and CheckedHoverImage to that same path. Each
			// of these sets passes through OnPropertyChanged and redraws through
			// ToggleCheckedState.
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
			
			// Sets the initial enabled state from the command; later updates come through
			// Command_CanExecuteChanged, subscribed in OnCommandPropertyChanged.
			if (Command != null) {
				IsEnabled = Command.CanExecute(CommandParameter);
			}
			PointerEntered += OnPointerEnter;
			PointerExited += OnPointerLeave;
			PointerPressed += OnPointerPressed;
			PointerCaptureLost += OnPointerCaptureLost;
		}
		
		private void OnPropertyChanged_internal(AvaloniaPropertyChangedEventArgs e)
		{
			// Copies a newly set normal image into its hover slot while that slot is empty, then
			// redraws. The copy is itself a property change, so it re-enters this method and
			// redraws once more.
			if (e.Sender == this) {
				if (e.Property.Name == "UncheckedImage" && UncheckedHoverImage == null) {
					UncheckedHoverImage = UncheckedImage;
				}
				if (e.Property.Name == "CheckedImage" && CheckedHoverImage == null) {
					CheckedHoverImage = CheckedImage;
				}
				ToggleCheckedState();
			}
		}
		
		private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
		{
			// Restores the non-hover image for the current state when capture is lost; when
			// disabled, DisabledImage wins.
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

		private async void OnPointerPressed(object? sender, PointerPressedEventArgs e)
		{
			PointerPoint pointerPoint = e.GetCurrentPoint(this);
			
			// Right-button presses are ignored, and so are presses positioned beyond the right or
			// bottom edge of Bounds.
			if (pointerPoint.Properties.IsRightButtonPressed) {
				return;
			}
			if (pointerPoint.Position.X > Bounds.Width
				|| pointerPoint.Position.Y > Bounds.Height) {
				return;
			}
			
			// Flips the state first, which redraws through OnPropertyChanged, before the command
			// runs.
			IsChecked = !IsChecked;
			if (Command != null) {
				// Waits 100 ms unless IsImmediateCommand is set. Because the handler is async
				// void, the press event returns before the command runs, and CanExecute is checked
				// only after the wait.
				if (!IsImmediateCommand) {
					await System.Threading.Tasks.Task.Delay(100);
				}
				if (Command.CanExecute(CommandParameter)){
					Command.Execute(CommandParameter);
					CommandExecuted?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void OnPointerLeave(object? sender, PointerEventArgs e)
		{
			// Chooses the image the same way as OnPointerCaptureLost, ending the hover look.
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

		private void OnPointerEnter(object? sender, PointerEventArgs e)
		{
			// The hover image depends only on IsChecked; the Initialized fallbacks give it the
			// normal image when no hover image was set.
			if (IsChecked) {
				Image.Source = CheckedHoverImage;
			} else {
				Image.Source = UncheckedHoverImage;
			}
		}
	}
}
