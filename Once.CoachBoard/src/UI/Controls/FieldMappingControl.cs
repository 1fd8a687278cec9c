using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;

using System.Diagnostics.CodeAnalysis;
using System.Reactive;

namespace Once.CoachBoard.UI.Controls
{
    /// <summary>
    /// Represents a control with sliders for adjusting the camera of a field mapping view.
    /// </summary>
    /// <remarks>
    /// The <see cref="FieldMappingControl"/> class exposes the camera tilt angle, rotation, distance and field of view
    /// as two-way bindable properties, each edited by a slider laid out in XAML. Setting <see cref="CameraType"/>
    /// updates <see cref="IsCamera3D"/>, which is true only for camera type 0.
    /// </remarks>
    public partial class FieldMappingControl : UserControl
    {
        // ── Styled properties ────────────────────────────────────────────────

        public static readonly StyledProperty<bool> IsCamera3DProperty =
            AvaloniaProperty.Register<FieldMappingControl, bool>(nameof(IsCamera3D), true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Default 0 matches the default true of IsCamera3D, so the two agree before any camera
        /// type is set.
        /// </summary>
        public static readonly StyledProperty<int> CameraTypeProperty =
            AvaloniaProperty.Register<FieldMappingControl, int>(nameof(CameraType), 0, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Edited by a slider over 0 to 359, small step 1, large step 10.
        /// </summary>
        public static readonly StyledProperty<int> RotationProperty =
            AvaloniaProperty.Register<FieldMappingControl, int>(nameof(Rotation), 0, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Edited by a slider over -5 to 5 in steps of 1.
        /// </summary>
        public static readonly StyledProperty<int> CameraTiltAngleProperty =
            AvaloniaProperty.Register<FieldMappingControl, int>(nameof(CameraTiltAngle), 0, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Edited by a slider over 5 to 200, small step 5, large step 10.
        /// </summary>
        public static readonly StyledProperty<int> CameraDistanceProperty =
            AvaloniaProperty.Register<FieldMappingControl, int>(nameof(CameraDistance), 0, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Edited by a slider over -90 to 120, small step 5, large step 10.
        /// </summary>
        public static readonly StyledProperty<int> CameraFOVProperty =
            AvaloniaProperty.Register<FieldMappingControl, int>(nameof(CameraFOV), 0, defaultBindingMode: BindingMode.TwoWay);

        // ── CLR properties ───────────────────────────────────────────────────
        // _propReady is set at the end of the constructor; camera type changes
        // made while the XAML is still loading are ignored.

        private bool _propReady;

        public bool IsCamera3D
        {
            get => GetValue(IsCamera3DProperty);
            set => SetValue(IsCamera3DProperty, value);
        }

        public int CameraType
        {
            get => GetValue(CameraTypeProperty);
            set => SetValue(CameraTypeProperty, value);
        }

        public int Rotation
        {
            get => GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        public int CameraTiltAngle
        {
            get => GetValue(CameraTiltAngleProperty);
            set => SetValue(CameraTiltAngleProperty, value);
        }

        public int CameraDistance
        {
            get => GetValue(CameraDistanceProperty);
            set => SetValue(CameraDistanceProperty, value);
        }

        public int CameraFOV
        {
            get => GetValue(CameraFOVProperty);
            set => SetValue(CameraFOVProperty, value);
        }

        // ── Constructor ──────────────────────────────────────────────────────

        public FieldMappingControl()
        {
            InitializeComponent();
            // Set only after loading, so IsCamera3D stays true for any camera type applied during
            // the load.
            _propReady = true;
        }

        // ── Event handlers ───────────────────────────────────────────────────

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // The base call runs first for every change; only CameraType changes go further.
            if (_propReady && change.Property == CameraTypeProperty)
                OnCameraTypePropertyChanged(change);
        }

        private void OnCameraTypePropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            // The pattern match skips a null or non-int new value, leaving IsCamera3D as it was.
            if (e.Sender == this && e.NewValue is int newValue)
            {
                // Any nonzero type, negatives included, gives false. Writing IsCamera3D directly
                // leaves CameraType unchanged, and the next camera type change overwrites it.
                IsCamera3D = newValue == 0;
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
