/*
 * Displays an image chosen by a string Source property. An asset URI is loaded through AssetLoader
 * into a Bitmap and shown in an inner Image, and each successful load goes into a cache shared by
 * every instance, so a repeated URI is not opened again. When Source is null or empty, or loading
 * fails, a red vector drawing built from one of two embedded path-data strings is shown instead.
 * The constructor subscribes to Source changes, so every assignment, including the initial null
 * value, flows through UpdateImageSource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Collections.Generic;

namespace Nornevia.Controls
{
    public class ImageControl : UserControl
    {
        /// <summary>
        /// Registered as a styled property, so Source can come from styles, bindings or markup. It
        /// defaults to null, which shows the GEOMETRYSTR_NULLOREMPTY drawing.
        /// </summary>
        public static readonly StyledProperty<string?> SourceProperty =
            AvaloniaProperty.Register<ImageControl, string?>(nameof(Source), null);

        public string? Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Uniform stretch scales both bitmaps and the fallback drawings to fit the control while
        /// keeping their aspect ratio.
        /// </summary>
        protected readonly Image Image = new Image { Stretch = Stretch.Uniform };
        const string GEOMETRYSTR_NULLOREMPTY = "M385.946,126.055c-6.524-6.525-17.102-6.525-23.626,0l-36.278,36.278c-7.82-5.861-16.298-10.691-25.249-14.389 c-14.036-5.803-29.225-8.832-44.792-8.83c-15.572-0.002-30.761,3.027-44.797,8.83c-14.037,5.799-26.917,14.372-37.901,25.36 c-11.376,11.375-19.956,24.598-25.656,38.689c-5.704,14.094-8.547,29.054-8.548,44.007c0,14.954,2.843,29.914,8.548,44.007 c3.693,9.131,8.603,17.892,14.691,26.027l-36.285,36.285c-6.524,6.524-6.524,17.102,0,23.627c6.525,6.524,17.102,6.524,23.627,0 l36.278-36.278c7.82,5.861,16.298,10.691,25.249,14.389c14.036,5.803,29.225,8.832,44.792,8.83 c15.572,0.002,30.761-3.027,44.797-8.83c14.037-5.799,26.917-14.372,37.901-25.359c11.376-11.375,19.955-24.599,25.656-38.689 c5.704-14.094,8.547-29.054,8.548-44.007c0-14.954-2.843-29.914-8.548-44.008c-3.693-9.131-8.603-17.892-14.691-26.027 l36.285-36.285C392.47,143.157,392.47,132.579,385.946,126.055z M178.621,287.472c-4.066-10.044-6.108-20.754-6.107-31.471 c0-10.717,2.042-21.428,6.107-31.472c4.07-10.047,10.146-19.431,18.31-27.599c7.908-7.906,17.06-13.98,27.036-18.106 c9.978-4.122,20.783-6.295,32.033-6.296c11.245,0.002,22.051,2.174,32.03,6.297c4.897,2.025,9.593,4.525,14.044,7.476 L186.305,302.069C183.229,297.418,180.669,292.53,178.621,287.472z M333.38,287.472c-4.07,10.047-10.146,19.431-18.31,27.599 c-7.908,7.906-17.06,13.98-27.036,18.106c-9.978,4.122-20.783,6.295-32.033,6.296c-11.245-0.002-22.05-2.174-32.03-6.297 c-4.897-2.025-9.593-4.526-14.044-7.476l115.769-115.769c3.076,4.651,5.636,9.539,7.684,14.597 c4.066,10.044,6.108,20.754,6.107,31.472C339.488,266.717,337.446,277.427,333.38,287.472z";
        const string GEOMETRYSTR_QUESTIONMARK = "M396.138,85.295c-13.172-25.037-33.795-45.898-59.342-61.03C311.26,9.2,280.435,0.001,246.98,0.001 c-41.238-0.102-75.5,10.642-101.359,25.521c-25.962,14.826-37.156,32.088-37.156,32.088c-4.363,3.786-6.824,9.294-6.721,15.056 c0.118,5.77,2.775,11.186,7.273,14.784l35.933,28.78c7.324,5.864,17.806,5.644,24.875-0.518c0,0,4.414-7.978,18.247-15.88 c13.91-7.85,31.945-14.173,58.908-14.258c23.517-0.051,44.022,8.725,58.016,20.717c6.952,5.941,12.145,12.594,15.328,18.68 c3.208,6.136,4.379,11.5,4.363,15.574c-0.068,13.766-2.742,22.77-6.603,30.442c-2.945,5.729-6.789,10.813-11.738,15.744 c-7.384,7.384-17.398,14.207-28.634,20.479c-11.245,6.348-23.365,11.932-35.612,18.68c-13.978,7.74-28.77,18.858-39.701,35.544 c-5.449,8.249-9.71,17.686-12.416,27.641c-2.742,9.964-3.98,20.412-3.98,31.071c0,11.372,0,20.708,0,20.708 c0,10.719,8.69,19.41,19.41,19.41h46.762c10.719,0,19.41-8.691,19.41-19.41c0,0,0-9.336,0-20.708c0-4.107,0.467-6.755,0.917-8.436 c0.773-2.512,1.206-3.14,2.47-4.668c1.29-1.452,3.895-3.674,8.698-6.331c7.019-3.946,18.298-9.276,31.07-16.176 c19.121-10.456,42.367-24.646,61.972-48.062c9.752-11.686,18.374-25.758,24.323-41.968c6.001-16.21,9.242-34.431,9.226-53.96 C410.243,120.761,404.879,101.971,396.138,85.295z M228.809,406.44c-29.152,0-52.788,23.644-52.788,52.788c0,29.136,23.637,52.772,52.788,52.772 c29.136,0,52.763-23.636,52.763-52.772C281.572,430.084,257.945,406.44,228.809,406.44z";
        /// <summary>
        /// The cache is keyed by the exact Source string and is static, so all ImageControl
        /// instances share the loaded Bitmaps. Failed loads are never added, so setting the same
        /// string again retries the load.
        /// </summary>
        static readonly Dictionary<string, Bitmap> BitmapCache = new Dictionary<string, Bitmap>();

        public ImageControl()
        {
            Content = Image;

            // GetObservable emits the current value on subscription, so UpdateImageSource runs
            // once here with null and the control starts out showing the GEOMETRYSTR_NULLOREMPTY
            // drawing.
            this.GetObservable(SourceProperty)
                .Subscribe(new Avalonia.Reactive.AnonymousObserver<string?>(UpdateImageSource));
        }

        /// <summary>
        /// Overridable; called once for each Source value the observable emits, including repeats
        /// of a cached string.
        /// </summary>
        protected virtual void UpdateImageSource(string? source)
        {
            if (string.IsNullOrEmpty(source))
                Image.Source = CreateImageFromGeometryString(GEOMETRYSTR_NULLOREMPTY, "#FF0000");
            else if (BitmapCache.TryGetValue(source, out Bitmap? bitmap))
                Image.Source = bitmap;
            else
            {
                // Any failure in this block ends in the catch, which shows the
                // GEOMETRYSTR_QUESTIONMARK drawing and leaves the cache unchanged. Examples are a
                // string that new Uri rejects because it is not absolute, or an asset AssetLoader
                // cannot open.
                try
                {
                    bitmap = new Bitmap(AssetLoader.Open(new Uri(source)));
                    Image.Source = bitmap;
                    BitmapCache.Add(source, bitmap);
                }
                catch
                {
                    Image.Source = CreateImageFromGeometryString(GEOMETRYSTR_QUESTIONMARK, "#FF0000");
                }
            }
        }

        /// <summary>
        /// Builds a fresh DrawingImage on each call by parsing path markup into a StreamGeometry
        /// and filling it with a solid brush. colorstr goes through Color.Parse, so "#FF0000" gives
        /// opaque red.
        /// </summary>
        static DrawingImage CreateImageFromGeometryString(string geometrystr, string colorstr)
        {
            return new DrawingImage()
            {
                Drawing = new GeometryDrawing()
                {
                    Brush = new SolidColorBrush(Color.Parse(colorstr)),
                    Geometry = StreamGeometry.Parse(geometrystr)
                }
            };
        }
    }
}
