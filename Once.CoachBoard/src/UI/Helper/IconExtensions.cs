/*
 * Turns string keys into Avalonia images: either vector icons built from path data in
 * IconDictionary and filled with a color, or bitmaps loaded from avares assets. Resolve parses the
 * key and delegates vector icons to GetIcon. RecolorGeometryIcon later changes the fill of an icon
 * GetIcon built, which animates when its brush came from a theme resource.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Reflection;

namespace Once.CoachBoard.UI.Helper
{
    public static partial class IconExtension
    {
        public static string GetIconDrawingPath(string icon)
        {
            // Unknown names get the question-mark icon's path instead of failing.
            if (IconDictionary.TryGetValue(icon, out string? path))
            {
                return path;
            }

            return IconDictionary["QuestionmarkIcon"];
        }

        public static IImage Resolve(string key)
        {
            if (key == null)
            {
                return GetIcon("NullOrEmptyIcon", "#FF0000", 250);
            }

            // A key of the form "Name|ColorKey" is a vector icon. For "a|b|c", "a" is the icon,
            // "b" the color and the rest is ignored.
            if (key.Contains('|'))
            {
                var splitted = key.Split("|");

                var iconKey = splitted[0];

                string? colorKey = null;

                if (splitted.Length > 1)
                {
                    colorKey = splitted[1];
                }


                // GetIcon returns null for names not in IconDictionary, so this result can be
                // null.
                return GetIcon(iconKey,  colorKey ?? "OnceColor-White", 250);
            }

            try
            {
                Uri uri;

                if (key.StartsWith("avares://"))
                {
                    uri = new Uri(key);
                }
                else
                {
                    var entry = Assembly.GetEntryAssembly()?.GetName()?.Name ?? string.Empty;

                    uri = new Uri($"avares://{entry}{key}");
                }

                return new Bitmap(AssetLoader.Open(uri));
            }
            catch
            {
                return GetIcon("QuestionmarkIcon", "#FF0000", 250);
            }
        }

        public static void RecolorGeometryIcon(Image img, string colorKey)
        {
            if ((img?.Source as DrawingImage)?.Drawing is not GeometryDrawing geo) return;
            // The existing brush is mutated rather than replaced, so its ColorTransition animates
            // the change.
            if (geo.Brush is not SolidColorBrush b) return;

            if (Application.Current?.FindResource(colorKey ?? "OnceColor-White") is SolidColorBrush target)
            {
                b.Color = target.Color;
                img.InvalidateVisual();
            }
        }

        private static DrawingImage? GetIcon(string iconKey, string colorKey,  double transitionDurationInMs = 250)
        {
            if(string.IsNullOrEmpty(iconKey) || !IconDictionary.TryGetValue(iconKey, out string? iconPath) || string.IsNullOrEmpty(iconPath))
            {
                return null;
            }

            string pathData = iconPath;

            SolidColorBrush? brush = null;


            // Hex colors get a plain brush without a transition.
            if (colorKey.StartsWith('#'))
            {
                brush = new SolidColorBrush(Color.Parse(colorKey), 1);
            }
            else
            {
                var fntColor = (SolidColorBrush?)Application.Current?.FindResource(colorKey ?? "OnceColor-White");

                if (fntColor != null)
                {
                    // Copies the resource's color into a new brush so recoloring never changes the
                    // shared application resource. If the resource is not found, the geometry is
                    // left without a fill.
                    var brush1 = new SolidColorBrush(fntColor.Color, fntColor.Opacity);
                    brush1.Transitions = new Transitions()
                    {
                        new ColorTransition()
                        {
                            Duration = TimeSpan.FromMilliseconds((transitionDurationInMs)),
                            Easing = new Avalonia.Animation.Easings.CubicEaseInOut(),
                            Property = SolidColorBrush.ColorProperty
                        }
                    };

                    brush = brush1;
                }
            }


            return new DrawingImage
            {
                Drawing = new GeometryDrawing
                {
                    Brush = brush,
                    Geometry = StreamGeometry.Parse(pathData)
                }
            };

        }


    }


}
