/*
 * Builds, in code, the visual tree of a text box template and returns its root. Build_10 puts a
 * rounded Border around a DockPanel that holds a small floating watermark and a three-column grid.
 * The grid's middle column scrolls a panel that layers an inline watermark under the text
 * presenter, and the side columns show the box's inner left and right content. Most values come
 * from the templated TextBox through template bindings, and named parts go into the context's name
 * scope so they can be found by name later.
 */
namespace CompiledAvaloniaXaml
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Presenters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;

    public partial class jx
    {
        private partial class XamlClosure_6
        {
            /// <summary>
            /// Returns the Border as the template root, and every other element hangs beneath it,
            /// so the returned object is the caller's only handle on the tree.
            /// </summary>
            public static object Build_10(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);

                var border = new Border { Name = "border" };
                // Registering the name in the context's name scope is what lets the part be found
                // by name; both watermarks and the text presenter are registered the same way.
                context.AvaloniaNameScope.Register(border.Name, border);
                border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5D, 5D, 5D, 5D), BindingPriority.Template);
                border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());
                border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue());
                // Thickness is fixed at zero, so the bound BorderBrush paints nothing visible
                // unless something else sets a thickness.
                border.SetValue(Border.BorderThicknessProperty, new Thickness(0D, 0D, 0D, 0D), BindingPriority.Template);

                var dockPanel = new DockPanel();
                border.Child = dockPanel;
                // The TextBox's Padding becomes the dock panel's margin, so padding insets both
                // the floating watermark and the grid inside the border.
                dockPanel.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue());
                dockPanel.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(TextBox.HorizontalContentAlignmentProperty).ProvideValue());
                dockPanel.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(TextBox.VerticalContentAlignmentProperty).ProvideValue());

                var floatingWatermark = new TextBlock();
                // It is added first with no dock side set, so it takes the DockPanel's default
                // side, and the grid added after it fills the remaining space.
                dockPanel.Children.Add(floatingWatermark);
                floatingWatermark.Name = "floatingWatermark";
                context.AvaloniaNameScope.Register(floatingWatermark.Name, floatingWatermark);
                // Resource observables keep the brush and font size in step if these resources
                // change at runtime.
                floatingWatermark.Bind(TextBlock.ForegroundProperty, floatingWatermark.GetResourceObservable("ThemeAccentBrush"), BindingPriority.Template);
                floatingWatermark.Bind(TextBlock.FontSizeProperty, floatingWatermark.GetResourceObservable("FontSizeSmall"), BindingPriority.Template);
                floatingWatermark.Bind(TextBlock.TextProperty, new TemplateBinding(TextBox.WatermarkProperty).ProvideValue());
                // Shown only when UseFloatingWatermark is true and Text is non-empty. For example,
                // with Text "abc" and the flag set, both inputs are true and the And converter
                // shows it, while Text "" hides it whatever the flag.
                floatingWatermark.Bind(Visual.IsVisibleProperty, new MultiBinding
                {
                    Converter = BoolConverters.And,
                    Bindings =
                    {
                        new ReflectionBinding
                        {
                            // Reflection bindings resolve these paths by name on the templated
                            // parent at runtime.
                            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                            Path = "UseFloatingWatermark",
                        },
                        new ReflectionBinding
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                            Path = "Text",
                            Converter = StringConverters.IsNotNullOrEmpty,
                        },
                    },
                });

                var grid = new Grid();
                dockPanel.Children.Add(grid);
                // Auto, Star, Auto: the side presenters take only the width their content needs,
                // and the scroll viewer gets all the width left between them.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0D, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1D, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0D, GridUnitType.Auto)),
                };

                var leftContent = new ContentPresenter();
                grid.Children.Add(leftContent);
                leftContent.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                leftContent.SetValue(Grid.ColumnSpanProperty, 1, BindingPriority.Template);
                leftContent.Bind(ContentPresenter.ContentProperty, new TemplateBinding(TextBox.InnerLeftContentProperty).ProvideValue());

                var scrollViewer = new ScrollViewer();
                grid.Children.Add(scrollViewer);
                scrollViewer.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                scrollViewer.SetValue(Grid.ColumnSpanProperty, 1, BindingPriority.Template);
                // These read the ScrollViewer scroll-bar properties set on the TextBox itself, so
                // the text box's own settings decide the scroll bars.
                scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty).ProvideValue());
                scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty).ProvideValue());

                // A Panel places its children in the same space, so the watermark sits directly
                // behind the text presenter, which is added after it and drawn on top.
                var panel = new Panel();
                scrollViewer.Content = panel;

                var watermark = new TextBlock();
                panel.Children.Add(watermark);
                watermark.Name = "watermark";
                context.AvaloniaNameScope.Register(watermark.Name, watermark);
                watermark.SetValue(Visual.OpacityProperty, 0.5D, BindingPriority.Template);
                watermark.Bind(TextBlock.TextProperty, new TemplateBinding(TextBox.WatermarkProperty).ProvideValue());
                watermark.Bind(TextBlock.TextAlignmentProperty, new TemplateBinding(TextBox.TextAlignmentProperty).ProvideValue());
                watermark.Bind(TextBlock.TextWrappingProperty, new TemplateBinding(TextBox.TextWrappingProperty).ProvideValue());
                watermark.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                // This is the inverse of the floating watermark's text test: it is visible only
                // while Text is null or empty, so typing the first character hides it.
                watermark.Bind(Visual.IsVisibleProperty, new TemplateBinding(TextBox.TextProperty)
                {
                    Converter = StringConverters.IsNullOrEmpty
                }.ProvideValue());

                var textPresenter = new TextPresenter();
                panel.Children.Add(textPresenter);
                // The PART_ prefix follows Avalonia's template-part convention, and the TextBox
                // locates its presenter by this exact name, so renaming it breaks that lookup.
                textPresenter.Name = "PART_TextPresenter";
                context.AvaloniaNameScope.Register(textPresenter.Name, textPresenter);
                // Unlike the other template bindings here, this one is two-way, so text changed
                // through the presenter flows back to the TextBox's Text.
                textPresenter.Bind(TextPresenter.TextProperty, new TemplateBinding(TextBox.TextProperty)
                {
                    Mode = BindingMode.TwoWay
                }.ProvideValue());
                // Caret and selection indices pass through from the TextBox, so the presenter
                // draws the caret and highlight at the TextBox's positions.
                textPresenter.Bind(TextPresenter.CaretIndexProperty, new TemplateBinding(TextBox.CaretIndexProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.SelectionStartProperty, new TemplateBinding(TextBox.SelectionStartProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.SelectionEndProperty, new TemplateBinding(TextBox.SelectionEndProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.TextAlignmentProperty, new TemplateBinding(TextBox.TextAlignmentProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.TextWrappingProperty, new TemplateBinding(TextBox.TextWrappingProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.PasswordCharProperty, new TemplateBinding(TextBox.PasswordCharProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.RevealPasswordProperty, new TemplateBinding(TextBox.RevealPasswordProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.SelectionBrushProperty, new TemplateBinding(TextBox.SelectionBrushProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.SelectionForegroundBrushProperty, new TemplateBinding(TextBox.SelectionForegroundBrushProperty).ProvideValue());
                textPresenter.Bind(TextPresenter.CaretBrushProperty, new TemplateBinding(TextBox.CaretBrushProperty).ProvideValue());
                textPresenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(TextBox.VerticalContentAlignmentProperty).ProvideValue());

                var rightContent = new ContentPresenter();
                grid.Children.Add(rightContent);
                rightContent.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);
                rightContent.SetValue(Grid.ColumnSpanProperty, 1, BindingPriority.Template);
                rightContent.Bind(ContentPresenter.ContentProperty, new TemplateBinding(TextBox.InnerRightContentProperty).ProvideValue());

                return border;
            }
        }
    }
}
