/*
 * Holds a training: its text fields, an ordered collection of coach boards, and two ways of
 * describing the pitch. One is the legacy SportField and BackgroundTexture strings; the other is
 * the FieldLines group and the BackgroundKind/BackgroundValue group. MigrateLegacyFieldModel fills
 * whichever new group is invalid from the legacy pair, using key predicates and embedded image
 * resources to work out what a legacy key means. GetLegacySportField and
 * GetLegacyBackgroundTexture derive the legacy pair back from the new groups. EffectiveBackground
 * falls back to a sport default when a stored background cannot be used, and CreateNew and
 * CreateTacticalBoard build records with GUID Ids.
 */
using Avalonia.Media.Imaging;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBTraining
    {
        /// <summary>
        /// Built once on first use and then shared. It holds the names of embedded resources under
        /// FieldResourcePrefix with the prefix stripped, so only "{key}.png" remains, which is the
        /// form HasFieldResource looks up. Ordinal comparison makes lookups case-sensitive.
        /// </summary>
        private readonly static Lazy<HashSet<string>> fieldResourceNames = new Lazy<HashSet<string>>(() =>
            typeof(DBTraining).Assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(FieldResourcePrefix, StringComparison.Ordinal))
                .Select(n => n.Substring(FieldResourcePrefix.Length))
                .ToHashSet(StringComparer.Ordinal));

        #region v5 field / background vocabulary

        /// <summary>
        /// The two non-numeric FieldLines values; every other valid FieldLines value is a numeric
        /// built-in key.
        /// </summary>
        public const string FieldLinesNone = "none";
        public const string FieldLinesCustom = "custom";

        /// <summary>
        /// Each kind decides how BackgroundValue is read: as a hex color, as one of the design
        /// names below, or as any non-empty image value.
        /// </summary>
        public const string BackgroundKindDesign = "design";
        public const string BackgroundKindColor = "color";
        public const string BackgroundKindImage = "image";

        /// <summary>
        /// HasValidBackgroundGroup accepts all five design names. EffectiveBackground keeps all but
        /// "default", which it replaces with the sport's default.
        /// </summary>
        public const string BackgroundDesignGrass = "grass";
        public const string BackgroundDesignGrassLegacy = "grass-legacy";
        public const string BackgroundDesignWood = "wood";
        public const string BackgroundDesignIce = "ice";
        public const string BackgroundDesignDefault = "default";

        /// <summary>Light gray written as the legacy background texture for the ice design.</summary>
        public const string IceColor = "#e6e6e6";

        /// <summary>
        /// Must end with the dot before the file name, because names are cut at this length and
        /// then compared as "{key}.png".
        /// </summary>
        private const string FieldResourcePrefix = "Once.CoachBoard.UI.Resources.Views.Images.";

        #endregion

        public string Id { get; set; }

        /// <summary>
        /// File-format version.
        /// </summary>
        public string DbVersion { get; set; }

        public string Title { get; set; }
        public string Sport { get; set; }
        public string SportIndex { get; set; }

        public string SportField { get; set; }
        public string BackgroundTexture { get; set; }

        // v5 field-lines and background key vocabularies; authoritative once
        // populated — SportField/BackgroundTexture survive as derived legacy views.

        /// <summary>"none", a built-in field key, or "custom" (external image in <see cref="FieldCustomImage"/>).</summary>
        public string FieldLines { get; set; }
        /// <summary>
        /// Migration sets this from the legacy SportField when that value is a custom source, and
        /// sets it to null for every other FieldLines value.
        /// </summary>
        public string FieldCustomImage { get; set; }

        public bool FieldMapped { get; set; } = false;

        /// <summary>"design", "color", or "image" — with <see cref="BackgroundValue"/>, the true fill.</summary>
        public string BackgroundKind { get; set; }
        /// <summary>
        /// Read according to BackgroundKind: a hex color, a design name, or an image value.
        /// </summary>
        public string BackgroundValue { get; set; }

        public string FilePath { get; set; }

        public string Players { get; set; }
        public string Space { get; set; }
        public string TrainingObjectives { get; set; }
        public string Duration { get; set; }
        public string Intensity { get; set; }
        public string Description { get; set; }
        public string Introduction { get; set; }
        public string MainPart { get; set; }
        public string Finishing { get; set; }
        public string Equipment { get; set; }

        /// <summary>
        /// The field is readonly and the property has no setter, so boards are added and removed
        /// but the collection itself is never replaced.
        /// </summary>
        private readonly ObservableCollection<DBCoachBoard> tacticalBoards = new ObservableCollection<DBCoachBoard>();

        public ObservableCollection<DBCoachBoard> TacticalBoards
        {
            get { return tacticalBoards; }
        }

        // field line stripes; cleared for some legacy football keys
        public bool FieldStripes { get; set; } = true;

        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        public DBTraining()
        {
        }

        /// <summary>
        /// Reacts only to Add. Each added DBCoachBoard gets a fresh GUID, overwriting any Id it
        /// had, and its Training set to this; other actions and other item types are ignored.
        /// </summary>
        private void TacticalBoards_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is DBCoachBoard board)
                    {
                        board.Id = Guid.NewGuid().ToString();
                        board.Training = this;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new training with a new ID and adds a new tactical board.
        /// </summary>
        public static DBTraining CreateNew()
        {
            var training = new DBTraining();
            training.Id = Guid.NewGuid().ToString("D");
            // The board is created while TacticalBoards is still empty, so its title is
            // "coachBoard1".
            training.TacticalBoards.Add(CreateTacticalBoard(training));
            return training;
        }

        public static DBCoachBoard CreateTacticalBoard(DBTraining training)
        {
            var tacticalBoard = new DBCoachBoard();
            tacticalBoard.Id = Guid.NewGuid().ToString("D");
            // The number is the current board count plus one, so a training with 3 boards gets
            // "coachBoard4". Because it counts rather than searches, titles can repeat after
            // boards are removed.
            tacticalBoard.Title = "coachBoard" + (training.TacticalBoards.Count + 1).ToString();
            tacticalBoard.CreationDate = DateTime.Now;
            tacticalBoard.ModifiedDate = DateTime.Now;

            // The board is linked to the training but not added to TacticalBoards; the caller adds
            // it, as CreateNew does.
            tacticalBoard.Training = training;
            return tacticalBoard;
        }

        /// <summary>
        /// Creates a new ID (GUID).
        /// </summary>
        /// <returns></returns>
        public static string CreateNewId()
        {
            // The "D" format gives the 36-character hyphenated form.
            return Guid.NewGuid().ToString("D");
        }

        #region v5 key vocabulary helpers

        /// <summary>True when an embedded <c>…/Images/{key}.png</c> resource exists.</summary>
        public static bool HasFieldResource(string key)
        {
            // A null or empty key never matches, so ".png" alone is never looked up.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            return fieldResourceNames.Value.Contains(key + ".png");
        }

        /// <summary>True for field keys made of two or three ASCII digits.</summary>
        public static bool IsBuiltInFieldKey(string key)
        {
            // The "2 or 3" pattern applies to Length, and char.IsAsciiDigit rejects non-ASCII
            // digits. So "01" and "305" pass, while "1" and "0a" fail.
            return key != null && key.Length is 2 or 3 && key.All(char.IsAsciiDigit);
        }

        /// <summary>True for the field-line styles "00"-"05".</summary>
        public static bool IsFootballLinesKey(string key)
        {
            return key != null && key.Length == 2 && key[0] == '0' && key[1] >= '0' && key[1] <= '5';
        }

        /// <summary>True for the legacy keys "300"-"305" and "400"-"405".</summary>
        private static bool IsLegacyOpaqueFieldKey(string key)
        {
            return key is { Length: 3 } && (key[0] == '3' || key[0] == '4') && key[1] == '0' && key[2] >= '0' && key[2] <= '5';
        }

        public static bool IsCustomFieldSource(string source)
        {
            // Any string longer than four characters counts as custom without touching the disk.
            // Shorter strings such as "00" or "305" count only if a file of that name exists
            // relative to the current directory.
            return !string.IsNullOrEmpty(source) && (source.Length > 4 || File.Exists(source));
        }

        public static bool IsHexColor(string value)
        {
            // Accepts '#' followed by 3, 4, 6 or 8 hex digits. For example, "#4185c4" passes,
            // while "#12" and "#gggggg" fail.
            return value is { Length: 4 or 5 or 7 or 9 } && value[0] == '#' && value.Skip(1).All(char.IsAsciiHexDigit);
        }

        public bool HasValidFieldLinesGroup()
        {
            // "custom" with no image falls through to the numeric checks, which it fails. A null
            // FieldLines also ends as false.
            if (FieldLines == FieldLinesNone || (FieldLines == FieldLinesCustom && !string.IsNullOrEmpty(FieldCustomImage)))
            {
                return true;
            }

            // A key counts only when it is numeric, has a bundled image and is not one of the
            // 300-305 or 400-405 legacy keys, which migration maps to a design background instead.
            return IsBuiltInFieldKey(FieldLines) && HasFieldResource(FieldLines) && !IsLegacyOpaqueFieldKey(FieldLines);
        }

        public bool HasValidBackgroundGroup()
        {
            // A null or unknown kind is invalid. Unlike EffectiveBackground, the design check here
            // accepts "default".
            return BackgroundKind switch
            {
                BackgroundKindColor => IsHexColor(BackgroundValue),
                BackgroundKindDesign => BackgroundValue is BackgroundDesignGrass or BackgroundDesignGrassLegacy
                    or BackgroundDesignWood or BackgroundDesignIce or BackgroundDesignDefault,
                BackgroundKindImage => !string.IsNullOrEmpty(BackgroundValue),
                _ => false
            };
        }

        /// <summary>
        /// The stored background when it is a valid color, a grass/wood/ice design or an image;
        /// otherwise the default background of the sport.
        /// </summary>
        public static (string Kind, string Value) EffectiveBackground(string kind, string value, string sportIndex)
        {
            // The checks run in the order color, design, image, and the first usable value wins;
            // anything else, including design "default", falls to the sport table.
            if (kind == BackgroundKindColor && value is not null && IsHexColor(value))
            {
                return (BackgroundKindColor, value);
            }

            if (kind == BackgroundKindDesign && value is BackgroundDesignWood or BackgroundDesignGrass
                or BackgroundDesignGrassLegacy or BackgroundDesignIce)
            {
                return (BackgroundKindDesign, value);
            }

            if (kind == BackgroundKindImage && !string.IsNullOrEmpty(value))
            {
                return (BackgroundKindImage, value);
            }

            // For example, kind "design" with value "default" and sportIndex "4" gives (design,
            // ice). A null or unlisted index gives the color "#000000".
            return sportIndex switch
            {
                "10" or "11" or "13" or "0" or "2" or "5" or "7" or "9" => (BackgroundKindDesign, BackgroundDesignGrass),
                "1" => (BackgroundKindColor, "#d9b16c"),
                "12" or "3" or "6" or "8" => (BackgroundKindColor, "#4185c4"),
                "4" => (BackgroundKindDesign, BackgroundDesignIce),
                _ => (BackgroundKindColor, "#000000")
            };
        }

        /// <summary>
        /// Populates the v5 field-lines and background groups from the legacy
        /// <c>SportField</c> + <c>BackgroundTexture</c> pair. Does nothing once both
        /// groups are valid; a group that is already valid is kept.
        /// </summary>
        public void MigrateLegacyFieldModel(string legacySportField, string legacyBackgroundTexture)
        {
            // Both groups are checked before anything changes, so writing FieldLines below cannot
            // change whether the background counts as already valid.
            bool hasLines = HasValidFieldLinesGroup();
            bool hasBackground = HasValidBackgroundGroup();

            if (hasLines && hasBackground)
            {
                return;
            }

            // Null becomes empty, which none of the branches below recognises, so it reaches the
            // fallback key.
            var field = legacySportField ?? string.Empty;

            string resolvedLines;
            bool resolvedStripes = true;
            string designKind = null, designValue = null;

            // Order matters: a custom source wins over every key reading. The football mapping
            // runs before the generic built-in check, so "06" and the 2x, 3x and 4x keys go
            // through TryGetLegacyFootballDesign even when a resource exists.
            if (IsCustomFieldSource(field))
            {
                resolvedLines = FieldLinesCustom;
            }
            else if (SportIndex == "0" && TryGetLegacyFootballDesign(field, out var design, out resolvedStripes, out designKind, out designValue))
            {
                resolvedLines = design;
            }
            else if (IsBuiltInFieldKey(field) && HasFieldResource(field) && !IsLegacyOpaqueFieldKey(field))
            {
                resolvedLines = field;
            }
            else
            {
                // The fallback is the sport index plus "0": SportIndex "7" gives "70", and an
                // empty index gives "00".
                resolvedLines = (string.IsNullOrEmpty(SportIndex) ? "0" : SportIndex) + "0";
            }

            if (!hasLines)
            {
                FieldLines = resolvedLines;
                // The legacy path is kept only for custom lines and is nulled otherwise, so no
                // stale image remains beside a numeric key.
                FieldCustomImage = resolvedLines == FieldLinesCustom ? field : null;
                FieldStripes = resolvedStripes;
            }

            // For football keys "300"-"305" and "400"-"405", the design background is written and
            // the method returns without consulting the legacy texture or hasBackground. For
            // example, "303" gives lines "03" on the default design. For other sports designKind
            // stays null, so this branch is skipped.
            if (!hasLines && IsLegacyOpaqueFieldKey(field) && designKind != null && designValue != null)
            {
                SetBackground(designKind, designValue);
                return;
            }

            if (!hasBackground)
            {
                // The texture takes precedence. A value starting with '#' becomes a color as
                // written, "grass" or "wood" become designs, and any other non-empty texture
                // becomes the default design. Only an empty texture lets the football mapping,
                // custom lines or the default design decide.
                var pick = legacyBackgroundTexture ?? string.Empty;
                if (pick.StartsWith('#'))
                {
                    SetBackground(BackgroundKindColor, pick);
                }
                else if (pick is BackgroundDesignGrass or BackgroundDesignWood)
                {
                    SetBackground(BackgroundKindDesign, pick);
                }
                else if (!string.IsNullOrEmpty(pick))
                {
                    SetBackground(BackgroundKindDesign, BackgroundDesignDefault);
                }
                else if (designKind != null)
                {
                    SetBackground(designKind, designValue);
                }
                else if (resolvedLines == FieldLinesCustom)
                {
                    // Black matches GetLegacyBackgroundTexture, which writes an empty texture for
                    // custom lines on black, so that pair survives a round trip.
                    SetBackground(BackgroundKindColor, "#000000");
                }
                else
                {
                    SetBackground(BackgroundKindDesign, BackgroundDesignDefault);
                }
            }
        }

        /// <summary>
        /// No validation is done here; callers pass one of the kind constants and a value that fits
        /// it.
        /// </summary>
        public void SetBackground(string kind, string value)
        {
            BackgroundKind = kind;
            BackgroundValue = value;
        }

        /// <summary>
        /// Resolves field lines, stripes and background for football's legacy
        /// "06" key and its 2x/3x/4x keys.
        /// </summary>
        private static bool TryGetLegacyFootballDesign(string key, out string lines, out bool stripes, out string kind, out string value)
        {
            // All outputs are reset first, so a false return leaves lines, kind and value null and
            // stripes true, which are the starting values MigrateLegacyFieldModel expects.
            lines = null;
            stripes = true;
            kind = null;
            value = null;

            if (key == "06")
            {
                lines = FieldLinesNone;
                kind = BackgroundKindDesign;
                value = BackgroundDesignGrass;
                return true;
            }

            // Only the three-character keys "x00" to "x06" get past this check, and the last digit
            // becomes the lines key; for example, "204" gives lines "04".
            if (key is not { Length: 3 } || key[1] != '0' || key[2] < '0' || key[2] > '6')
            {
                return false;
            }

            // A last digit of 6 means no lines: lines become "none" and stripes are turned off.
            bool reveal = key[2] == '6';
            switch (key[0])
            {
                // The 2x keys keep the grass-legacy design for every last digit.
                case '2':
                    lines = reveal ? FieldLinesNone : "0" + key[2];
                    stripes = !reveal;
                    kind = BackgroundKindDesign;
                    value = BackgroundDesignGrassLegacy;
                    return true;
                // The 3x keys use the default design, except "306", which becomes plain white.
                case '3':
                    lines = reveal ? FieldLinesNone : "0" + key[2];
                    stripes = !reveal;
                    kind = reveal ? BackgroundKindColor : BackgroundKindDesign;
                    value = reveal ? "#ffffff" : BackgroundDesignDefault;
                    return true;
                // The 4x keys are always black with stripes off; for example, "406" gives no lines
                // on black.
                case '4':
                    lines = reveal ? FieldLinesNone : "0" + key[2];
                    stripes = false;
                    kind = BackgroundKindColor;
                    value = "#000000";
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Legacy <c>SportField</c> for this training: the custom image source, "06" for football without lines, "{sport}0" for other sports without lines, else the field-lines key.</summary>
        public string GetLegacySportField()
        {
            // Reverses migration for "none": football gives "06", which TryGetLegacyFootballDesign
            // maps back to none on grass, and SportIndex "4" gives "40". Custom gives the image
            // source itself.
            return FieldLines switch
            {
                FieldLinesCustom => FieldCustomImage,
                FieldLinesNone => SportIndex == "0"
                    ? "06"
                    : (string.IsNullOrEmpty(SportIndex) ? "0" : SportIndex) + "0",
                _ => FieldLines
            };
        }

        /// <summary>Legacy <c>BackgroundTexture</c> for this training: a color background's hex, the grass/wood/ice design's texture, else nothing.</summary>
        public string GetLegacyBackgroundTexture()
        {
            // A color background yields its hex, except black under custom lines, which becomes
            // empty.
            if (BackgroundKind == BackgroundKindColor)
            {
                return FieldLines == FieldLinesCustom && BackgroundValue == "#000000" ? string.Empty : BackgroundValue;
            }

            if (BackgroundKind == BackgroundKindDesign)
            {
                // grass-legacy collapses to "grass", ice writes IceColor, and "default" or any
                // unknown design writes empty. Migrating "#e6e6e6" back then yields a color
                // background, not the ice design.
                return BackgroundValue switch
                {
                    BackgroundDesignGrass or BackgroundDesignGrassLegacy => BackgroundDesignGrass,
                    BackgroundDesignWood => BackgroundDesignWood,
                    BackgroundDesignIce => IceColor,
                    _ => string.Empty
                };
            }

            // Image backgrounds and an unset kind have no legacy texture.
            return string.Empty;
        }

        #endregion
    }
}
