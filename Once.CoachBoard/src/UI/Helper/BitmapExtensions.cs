/*
 * Loads and converts images and fonts for the UI with SkiaSharp and Avalonia. Images can come from
 * a file path, a base64 string, an SVG or an embedded assembly resource. SVG input is rasterised
 * before the method falls back to ordinary bitmap decoding. Photos decoded through DecodeUpright
 * are redrawn by ApplyOrigin so their pixels match the EXIF origin. ResizeImageIfNeeded chains
 * decoding, optional downscaling and EncodeBitmap to produce PNG or JPEG bytes. Typefaces read
 * from embedded resources are cached in a shared dictionary under a lock.
 */
using SkiaSharp;
using Svg.Skia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Once.CoachBoard.UI.Helper
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Serves three purposes: the fallback pixel size for an SVG with an empty bounds
        /// rectangle, the bytes-per-megabyte factor (squared) in ResizeImageIfNeeded, and the
        /// matching 1024 pixel box there.
        /// </summary>
        private const int DefaultSvgSize = 1024;

        /// <summary>
        /// Keyed by the font resource's file name. Access is guarded by locking the dictionary
        /// itself, and a lookup that found no resource is stored as null too.
        /// </summary>
        private static readonly Dictionary<string, SKTypeface> typefaces = new Dictionary<string, SKTypeface>();

        /// <summary>
        /// Tries SVG first, then an image file on disk, then base64-encoded image bytes. A path to
        /// a non-SVG file fails inside LoadSvgFromStream and reaches the File.Exists branch. Input
        /// that is neither valid base64 nor decodable yields null rather than throwing.
        /// </summary>
        public static SKBitmap? LoadSKBitmap(string source)
        {
            if (LoadSvg(source) is { } svgImage)
                return svgImage;

            if (File.Exists(source))
                return SKBitmap.Decode(source);
            
            try
            {
                var assetData = Convert.FromBase64String(source);
                return SKBitmap.Decode(assetData);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The manifest name is resourceID and resourceName joined with a dot. It returns null when
        /// no such resource exists in the assembly that defines the given type.
        /// </summary>
        public static SKBitmap? LoadBitmapResource(Type type, string resourceID, string resourceName)
        {
            Assembly assembly = type.GetTypeInfo().Assembly;
            if (assembly.GetManifestResourceStream(resourceID + "." + resourceName) is Stream stream)
            {
                using (stream)
                {
                    if (stream != null)
                        return SKBitmap.Decode(stream);
                    else
                        return null;
                }
            }
            return null;
        }

        public static SKPath FromGeometryPath(string pathData)
        {
            return SKPath.ParseSvgPathData(pathData);
        }

        /// <summary>
        /// Each font name is read from the assembly only once. Later calls return the cached
        /// typeface, or the cached null if the resource was missing.
        /// </summary>
        public static SKTypeface? GetTypeface(Type type, string fullFontName)
        {
            lock (typefaces)
            {
                if (typefaces.TryGetValue(fullFontName, out var retVal))
                    return retVal;

                // Font resources are expected under this fixed namespace prefix, with fullFontName
                // being the file name including its extension.
                var stream = type.GetTypeInfo().Assembly.GetManifestResourceStream($"Once.CoachBoard.UI.Resources.Views.Fonts.{fullFontName}");
                var result = stream == null ? null : SKTypeface.FromStream(stream);
                typefaces[fullFontName] = result!;
                return result;
            }
        }

        /// <summary>
        /// Unlike LoadBitmapResource, resourceID here is the complete manifest resource name, and
        /// the stream goes to Avalonia's bitmap instead of Skia.
        /// </summary>
        public static Avalonia.Media.Imaging.Bitmap? LoadAvaloniaBitmap(Type type, string resourceID)
        {
            Assembly assembly = type.GetTypeInfo().Assembly;

            if (assembly.GetManifestResourceStream(resourceID) is Stream stream)
            {
                using (stream)
                {
                    if (stream != null)
                        return new Avalonia.Media.Imaging.Bitmap(stream);
                    else
                        return null;
                }
            }
            return null;
        }

        public static string GetImageSourcePath(Type type, string resourceID, string resourceName)
        {
            Assembly assembly = type.GetTypeInfo().Assembly;

            if (assembly.GetManifestResourceStream(resourceID + "." + resourceName) is Stream stream)
            {
                using (stream)
                {
                    if (stream != null)
                        return $"avares:{Path.AltDirectorySeparatorChar}{Path.AltDirectorySeparatorChar}{assembly.GetName().Name}{Path.AltDirectorySeparatorChar}UI{Path.AltDirectorySeparatorChar}Resources{Path.AltDirectorySeparatorChar}Views{Path.AltDirectorySeparatorChar}Images{Path.AltDirectorySeparatorChar}{resourceName}";
                    else
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// maxAllowedSize is compared in megabytes against the file's byte length. For example, 2
        /// gives a limit of 2 * 1024 * 1024 = 2,097,152 bytes. Even a file under the limit is
        /// decoded and re-encoded, so its orientation is corrected and its format matches asPng.
        /// </summary>
        public static byte[] ResizeImageIfNeeded(string path, int maxAllowedSize, bool asPng = true)
        {
            var originalFileSize = new FileInfo(path).Length;

            using var inputStream = File.OpenRead(path);
            using var decodedBitmap = DecodeUpright(inputStream);
            if (originalFileSize <= maxAllowedSize * DefaultSvgSize * DefaultSvgSize)
                return EncodeBitmap(decodedBitmap!, asPng);

            // Scales to fit a 1024 by 1024 box while keeping the aspect ratio. A 4000x3000 photo
            // gets min(0.256, 0.341) = 0.256 and becomes 1024x768.
            var resizeFactor = Math.Min(1024f / decodedBitmap!.Width, 1024f / decodedBitmap.Height);
            var width = (int)(decodedBitmap.Width * resizeFactor);
            var height = (int)(decodedBitmap.Height * resizeFactor);
            using var resizedBitmap = decodedBitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
            return EncodeBitmap(resizedBitmap, asPng);
        }

        /// <summary>
        /// Returns null when the stream holds no recognisable image.
        /// </summary>
        internal static SKBitmap? DecodeUpright(Stream stream)
        {
            using var codec = SKCodec.Create(stream);
            if (codec is null)
                return null;

            var orientedBitmap = SKBitmap.Decode(codec);
            // TopLeft is the normal orientation, so the decoded bitmap is returned untouched.
            if (orientedBitmap is null || codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
                return orientedBitmap;

            // The intermediate bitmap is disposed once ApplyOrigin has drawn it into the new
            // upright bitmap.
            using (orientedBitmap)
                return ApplyOrigin(orientedBitmap, codec.EncodedOrigin);
        }

        /// <summary>
        /// Creates a new bitmap, leaving source unchanged, and draws source through a canvas
        /// transform that undoes the encoded origin. The caller owns and disposes the result.
        /// </summary>
        internal static SKBitmap ApplyOrigin(SKBitmap source, SKEncodedOrigin origin)
        {
            // These four origins store the image rotated a quarter turn, so the output width and
            // height are swapped. A 4000x3000 source becomes 3000x4000.
            var swapsDimensions = origin is
                SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop or
                SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
            var width = swapsDimensions ? source.Height : source.Width;
            var height = swapsDimensions ? source.Width : source.Height;
            var result = new SKBitmap(source.Info.WithSize(width, height));
            using var canvas = new SKCanvas(result);
            // The new bitmap starts fully transparent before the source is drawn over it.
            canvas.Clear(SKColors.Transparent);

            switch (origin)
            {
                case SKEncodedOrigin.TopRight:
                    canvas.Translate(width, 0);
                    canvas.Scale(-1, 1);
                    break;
                case SKEncodedOrigin.BottomRight:
                    canvas.Translate(width, height);
                    canvas.RotateDegrees(180);
                    break;
                case SKEncodedOrigin.BottomLeft:
                    canvas.Translate(0, height);
                    canvas.Scale(1, -1);
                    break;
                // Rotating by 90 degrees after a vertical flip maps each point (x, y) to (y, x), a
                // transpose, so this case needs no translation.
                case SKEncodedOrigin.LeftTop:
                    canvas.RotateDegrees(90);
                    canvas.Scale(1, -1);
                    break;
                // With the translation, each point (x, y) lands at (width - y, x), which is a
                // clockwise quarter turn into the swapped-size bitmap.
                case SKEncodedOrigin.RightTop:
                    canvas.Translate(width, 0);
                    canvas.RotateDegrees(90);
                    break;
                case SKEncodedOrigin.RightBottom:
                    canvas.Translate(width, height);
                    canvas.RotateDegrees(90);
                    canvas.Scale(-1, 1);
                    break;
                case SKEncodedOrigin.LeftBottom:
                    canvas.Translate(0, height);
                    canvas.RotateDegrees(-90);
                    break;
            }

            // Any origin not matched above, including TopLeft, leaves the canvas untransformed, so
            // this becomes a plain copy.
            canvas.DrawBitmap(source, 0, 0);
            return result;
        }

        /// <summary>
        /// PNG is requested at quality 100 and JPEG at quality 90. The encoded bytes are copied
        /// into a managed array before the Skia objects are disposed.
        /// </summary>
        private static byte[] EncodeBitmap(SKBitmap bitmap, bool asPng)
        {
            using var image = SKImage.FromBitmap(bitmap);
            using var data = asPng
                ? image.Encode(SKEncodedImageFormat.Png, 100)
                : image.Encode(SKEncodedImageFormat.Jpeg, 90);
            return data.ToArray();
        }

        /// <summary>
        /// Accepts a path to an SVG file, a base64 "data:image/svg+xml" URI, or bare base64 SVG
        /// text. Empty or whitespace input returns null.
        /// </summary>
        public static SKBitmap? LoadSvg(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return null;
            
            if (File.Exists(source))
            {
                using var fileStream = File.OpenRead(source);
                return LoadSvgFromStream(fileStream);
            }

            var dataString = source;
            // The data URI prefix is matched case-insensitively and removed. Any other string is
            // tried as raw base64 as it stands.
            if (source.StartsWith("data:image/svg+xml;base64,", StringComparison.OrdinalIgnoreCase))
                dataString = source["data:image/svg+xml;base64,".Length..];

            byte[] data;
            try
            {
                data = Convert.FromBase64String(dataString);
            }
            catch
            {
                return null;
            }

            MemoryStream? ms = null;
            try
            {
                ms = new MemoryStream(data);
                return LoadSvgFromStream(ms);
            }
            finally
            {
                ms?.Dispose();
            }
        }

        /// <summary>
        /// Any exception while parsing or drawing is caught and reported as null, which lets
        /// callers such as LoadSKBitmap try other decoders.
        /// </summary>
        public static SKBitmap? LoadSvgFromStream(Stream svgStream)
        {
            try
            {
                using var svg = new SKSvg();
                svg.Load(svgStream);

                if (svg.Picture == null)
                    return null;

                // An SVG whose bounds rectangle has zero or negative size is rendered at 1024
                // pixels on that axis.
                var svgWidth = svg.Picture.CullRect.Width > 0 ? svg.Picture.CullRect.Width : DefaultSvgSize;
                var svgHeight = svg.Picture.CullRect.Height > 0 ? svg.Picture.CullRect.Height : DefaultSvgSize;
                // Fractional sizes are rounded up, so 99.2 becomes 100, and each side is at least
                // one pixel.
                var width = Math.Max(1, (int)Math.Ceiling(svgWidth));
                var height = Math.Max(1, (int)Math.Ceiling(svgHeight));

                var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svg.Picture);
                }

                return bitmap;
            }
            catch
            {
                return null;
            }
        }
    }
}
