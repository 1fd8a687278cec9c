/*
 * Shows a bitmap chosen by a source string, loading it either as an application asset URI or as an
 * embedded resource, and stores each loaded bitmap in AssetCacheManager under that string. Only
 * changes to Source made after construction trigger loading.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace Once.CoachBoard.UI.Controls
{
    public class ImageControl : UserControl
    {
        public static readonly StyledProperty<string?> SourceProperty = 
            AvaloniaProperty.Register<ImageControl, string?>(nameof(Source), null);

        public string? Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private readonly Avalonia.Controls.Image image = new Avalonia.Controls.Image
        {
            Stretch = Stretch.Uniform
        };

        private bool _propReady = false;

        public ImageControl()
        {
            this.Content = image;
            _propReady = true;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (_propReady && change.Property == SourceProperty)
            {
                T_PropertyChanged(change);
            }
        }

        /// <summary>
        /// A null or empty source clears the image. A cached entry is reused without loading again;
        /// the `as` cast yields null if the cached object is not a Bitmap.
        /// </summary>
        private void T_PropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Sender == this)
            {
                if (string.IsNullOrEmpty(e.NewValue?.ToString()))
                {
                    image.Source = null;
                    return;
                }

                var cachedBitmap = AssetCacheManager.Get(e.NewValue.ToString());
                if (cachedBitmap != null)
                {
                    image.Source = cachedBitmap as Bitmap;
                    return;
                }

                // The string must form an absolute URI; AssetLoader.Exists decides which branch
                // loads it.
                var uri = new Uri(e.NewValue.ToString());

                if (AssetLoader.Exists(uri))
                {
                    // Image has uri such as 'avares://Once.VideoAnalyser/UI/Assets/logo.png'.
                    var bitmap = new Bitmap(AssetLoader.Open(uri));
                    image.Source = bitmap;
                    AssetCacheManager.Add(e.NewValue.ToString(), bitmap);
                }
                else
                {
                    // Image should be an embedded resource such as 'Once.MediaHandling.UI.Assets.Icons.cam.png'.
                    var bitmap = Once.CoachBoard.UI.Helper.BitmapExtensions.LoadAvaloniaBitmap(GetType(), e.NewValue.ToString().Substring(9).Replace('/', '.'));
                    image.Source = bitmap;
                    AssetCacheManager.Add(e.NewValue.ToString(), bitmap);
                }
            }
        }
    }
}
