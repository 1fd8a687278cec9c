/*
 * Supplies font lists for UI pickers and resolves SkiaSharp typefaces for drawing text. A fixed
 * short list and a filtered, sorted list of installed system fonts are available. LoadSKTypeface
 * reads the current language code through a replaceable delegate. For simplified Chinese it loads
 * a bundled CJK font file and ignores the requested family and style. Otherwise it loads bundled
 * Inter files for the Inter family, falling back to a system family lookup. Loaded Inter typefaces
 * are cached per style under a lock.
 */
using Avalonia.Media;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Once.CoachBoard.UI.Helper
{
    public static class FontHelper
    {
        public const string InterFontFamilyName = "Inter";

        /// <summary>
        /// Builds a fresh list of eight fixed family names on every call, whether or not each one
        /// is installed.
        /// </summary>
        public static List<FontFamily> GetFontFamilies()
        {
            return [
                new FontFamily("Segoe UI Emoji"),
                new FontFamily("Segoe UI"),
                new FontFamily("Segoe UI Symbol"),
                new FontFamily("Arial"),
                new FontFamily("Times New Roman"),
                new FontFamily("Courier New"),
                new FontFamily("Verdana"),
                new FontFamily("Tahoma"),
            ];
        }

        public static List<FontFamily> GetAllInstalledFonts()
        {
            // Names containing quotes or commas are dropped before any FontFamily is built from
            // them. The rest must also pass IsRenderable and are sorted by name.
            return FontManager.Current.SystemFonts
                .Where(x => !string.IsNullOrEmpty(x.Name) && x.Name.IndexOfAny(['\'', '"', ',']) < 0)
                .Select(x => new FontFamily(x.Name))
                .Where(IsRenderable)
                .OrderBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// A family counts as renderable when Avalonia can normalise a typeface for it without
        /// throwing. Any exception excludes the family.
        /// </summary>
        private static bool IsRenderable(FontFamily fontFamily)
        {
            try
            {
                new Typeface(fontFamily).Normalize(out _);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A replaceable delegate that defaults to "en-GB". Assigning a new function changes which
        /// language LoadSKTypeface uses on its next call.
        /// </summary>
        public static Func<string> GetLanguageCode = () => { return "en-GB"; };

        public static SKTypeface LoadSKTypeface(string fontFamilyName = "", bool isBold = false, bool isItalic = false)
        {
            var languageCode = GetLanguageCode();
            return getFontByLanguageCode(languageCode, fontFamilyName, isBold, isItalic);
        }

        /// <summary>
        /// Only the code "zh-Hans", in any letter case, selects the bundled font. Every other code
        /// uses the family-name path.
        /// </summary>
        private static SKTypeface getFontByLanguageCode(string languageCode, string fontFamilyName = "", bool isBold = false, bool isItalic = false)
        {
            var fontPath = "";
            var skTypeFace = SKTypeface.Default;
            if (languageCode.ToUpper() == "ZH-HANS")
            {
                fontPath = "avares://Once.CoachBoard/UI/Resources/Common/Fonts/wqy-microhei.ttc";                
            }

            if (!string.IsNullOrEmpty(fontPath))
            {
                // If the asset stream turns out null, the method keeps the default typeface and
                // logs a message to the console.
                using var fileStream = Avalonia.Platform.AssetLoader.Open(new Uri(fontPath));
                if (fileStream == null)
                {
                    Console.WriteLine("Font file not found");
                    skTypeFace = SKTypeface.Default;
                }
                else
                {
                    using var skStream = new SKManagedStream(fileStream);
                    skTypeFace = SKTypeface.FromStream(skStream);

                }
            }
            else
            {
                // For Inter, a null from LoadInterTypeface falls through to the system lookup
                // below by the same family name.
                if (string.Equals(fontFamilyName, InterFontFamilyName, StringComparison.OrdinalIgnoreCase) && LoadInterTypeface(isBold, isItalic) is { } interTypeFace)
                {
                    skTypeFace = interTypeFace;
                }
                else
                {
                    skTypeFace = SKTypeface.FromFamilyName(fontFamilyName, GetFontStyle(isBold, isItalic));
                }
            }

            return skTypeFace!;
        }

        /// <summary>
        /// Maps the two flags to one of four fixed styles. Bold plus italic gives BoldItalic.
        /// </summary>
        private static SKFontStyle GetFontStyle(bool isBold, bool isItalic)
        {
            return isBold && isItalic ? SKFontStyle.BoldItalic :
                   isBold ? SKFontStyle.Bold :
                   isItalic ? SKFontStyle.Italic :
                   SKFontStyle.Normal;
        }

        /// <summary>
        /// Keyed by Inter file name, so it holds at most four entries, one per style.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SKTypeface> interTypefaceCache = new();
        private static readonly object interCacheLock = new();

        /// <summary>
        /// The style flags select one of four Inter font files.
        /// </summary>
        private static SKTypeface? LoadInterTypeface(bool isBold, bool isItalic)
        {
            string fileName = (isBold, isItalic) switch
            {
                (true, true) => "Inter-BoldItalic.ttf",
                (true, false) => "Inter-Bold.ttf",
                (false, true) => "Inter-Italic.ttf",
                _ => "Inter-Regular.ttf",
            };

            // The lock makes the cache check, the load and the store one step, so concurrent
            // callers load each file at most once.
            lock (interCacheLock)
            {
                if (interTypefaceCache.TryGetValue(fileName, out var cached) && cached is not null)
                    return cached;

                SKTypeface? loaded = null;
                try
                {
                    using var inputStream = Avalonia.Platform.AssetLoader.Open(new Uri($"avares://AlraLia/Resources/Common/Fonts/{fileName}"));
                    if (inputStream is not null)
                    {
                        using var memoryStream = new MemoryStream();
                        inputStream.CopyTo(memoryStream);
                        // The asset is copied into memory and into Skia-owned data, so the
                        // typeface remains usable after the asset streams are disposed.
                        loaded = SKTypeface.FromData(SKData.CreateCopy(memoryStream.ToArray()));
                    }
                }
                catch
                {
                    loaded = null;
                }

                // Only successful loads are cached, so a missing or failing file is attempted
                // again on the next call.
                if (loaded is not null)
                    interTypefaceCache[fileName] = loaded;

                return loaded;
            }
        }
    }
}
