/*
 * Backs the dialog that creates a new training or edits an existing one, then saves it and opens
 * or refreshes the board. While the dialog is clean, each getter re-reads the wrapped training's
 * saved value; once any setter runs, IsDirty flips and the locally held values win. Sport, field
 * selection, the no-lines flag, field pattern and background token all feed computed rows through
 * EffectiveBackgroundNow, which runs the same ResolveBackground used at save time.
 * CreateTrainingCommand builds the record with CreateOrUpdateTraining, where field lines must be
 * applied before the background because the background resolution reads them. The constructor can
 * copy live state from a preloaded dialog aimed at the same training.
 */
using System.IO;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.UI.Common;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Once.VideoAnalyser.Localization;
using Once.CoachBoard.UI.ViewModels;
using Avalonia.Media;
using Once.CoachBoard.UI.Core;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard
{
    public class NewProjectDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken from the host's Repository in the constructor; CreateTrainingCommand skips saving
        /// when it is null.
        /// </summary>
        private readonly TrainingRepository repository;
        /// <summary>
        /// Null when creating a new training. When set, the getters fall back to its Training until
        /// the dialog becomes dirty.
        /// </summary>
        private readonly CoachBoardProjectViewModel trainingViewModel;
        /// <summary>
        /// Host of the dialog: it supplies labels, settings, the repository and navigation. It is
        /// assigned only after the constructor's preload branch.
        /// </summary>
        private ITrainingDialogHost viewModel;
        /// <summary>
        /// A single flag shared by every field. Clean getters copy the training's value into their
        /// backing field on each read, so once the flag flips, a field keeps the last value read or
        /// set.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Local copies of the training's text fields. They are returned instead of the training's
        /// values once IsDirty is true.
        /// </summary>
        private string title = string.Empty;
        private string trainingObjectives = string.Empty;
        private string players = string.Empty;
        private string space = string.Empty;
        private string duration = string.Empty;
        private string intensity = string.Empty;
        private string description = string.Empty;
        private string introduction = string.Empty;
        private string mainPart = string.Empty;
        private string finishing = string.Empty;
        private string equipment = string.Empty;
        /// <summary>
        /// When true, the effective field lines become "none" unless the selection is a custom
        /// image.
        /// </summary>
        private bool isNoLinesFieldIsSelected;
        /// <summary>
        /// Holds a localized label from ListOfSports, not an enum name; its index in that list is
        /// the sport index.
        /// </summary>
        private string selectedSport;
        /// <summary>
        /// Holds a line key, a "{sportIndex}0" no-lines entry, or a custom image source; "00" is
        /// the fallback used throughout.
        /// </summary>
        private string selectedField = "00";

        /// <summary>
        /// Saved as FieldStripes: flat stores false; mown, or a hidden pattern row, stores true.
        /// </summary>
        public const string FieldPatternMown = "mown";
        public const string FieldPatternFlat = "flat";
        private string fieldPattern = FieldPatternMown;

        // Background token picked in the dialog; empty means no pick yet.
        private string backgroundTexture = string.Empty;
        /// <summary>
        /// Set only by the BackgroundTexture setter (or copied from a preload); once true, a sport
        /// change no longer resets the background to "default".
        /// </summary>
        private bool backgroundTouched;

        internal const string BackgroundKeyCustomColor = "custom-color";
        internal const string BackgroundKeyImage = "image";
        internal const string BackgroundImageTokenPrefix = "image:";
        /// <summary>
        /// Tiles BackgroundSelectionKey may return as they are. Any other opaque color falls into
        /// the custom-color tile.
        /// </summary>
        internal static readonly string[] BackgroundPresetKeys = new[]
            { "grass", "grass-legacy", "#4185c4", "#d9b16c", "#e6e6e6", "#000000" };
        /// <summary>
        /// A one-entry cache shared by all instances, keyed by reference identity of the token
        /// string.
        /// </summary>
        private static (string Token, string Source) lastImageToken = (string.Empty, string.Empty);

        /// <summary>
        /// The commands are assigned in the constructor; the null-forgiving initialisers only cover
        /// the time before that.
        /// </summary>
        public Command CreateTrainingCommand { get; private set; } = null!;

        public Command CloseDialogCommand { get; private set; } = null!;

        public Command ImportCustomSportFieldCommand { get; private set; } = null!;

        /// <summary>
        /// Pick an image from the device and apply it as the background
        /// (BackgroundSelectionKey resolves image:&lt;source&gt;).
        /// </summary>
        public Command ImportBackgroundImageCommand { get; private set; } = null!;

        public TrainingRepository Repository { get => repository; }
        public CoachBoardProjectViewModel? TrainingViewModel { get => trainingViewModel; }

        public ITrainingDialogHost ViewModel { get => viewModel; }

        /// <summary>
        /// The setter also raises IsTitleValid, since validity is only enforced while dirty.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            set
            {
                isDirty = value;
                OnPropertyChanged(nameof(this.IsDirty));
                OnPropertyChanged(nameof(IsTitleValid));
            }
        }

        public string Title
        {
            get
            {
                // While editing and clean, the saved title is re-read on every get, so the field
                // tracks the training until the first edit.
                if (TrainingViewModel != null && !IsDirty)
                    title = TrainingViewModel.Training.Title;

                return title;
            }
            set
            {
                title = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Title));
                OnPropertyChanged(nameof(IsTitleValid));
            }
        }

        public bool IsTitleValid
        {
            // A clean dialog always counts as valid; a dirty one needs a title with at least one
            // non-whitespace character. For example, "   " while dirty gives false.
            get { return !IsDirty || (!string.IsNullOrEmpty(Title) && !string.IsNullOrWhiteSpace(Title) && IsDirty); }
        }

        public string TrainingObjectives
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    trainingObjectives = TrainingViewModel.Training.TrainingObjectives;

                return trainingObjectives;
            }
            set
            {
                trainingObjectives = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.TrainingObjectives));
            }
        }

        public string Players
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    players = TrainingViewModel.Training.Players;

                return players;
            }
            set
            {
                players = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Players));
            }
        }

        public string Space
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    space = TrainingViewModel.Training.Space;

                return space;
            }
            set
            {
                space = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Space));
            }
        }

        public string Duration
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    duration = TrainingViewModel.Training.Duration;

                return duration;
            }
            set
            {
                duration = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Duration));
            }
        }

        public string Intensity
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    intensity = TrainingViewModel.Training.Intensity;

                return intensity;
            }
            set
            {
                intensity = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Intensity));
            }
        }

        public string Description
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    description = TrainingViewModel.Training.Description;

                return description;
            }
            set
            {
                description = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Description));
            }
        }

        public string Introduction
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    introduction = TrainingViewModel.Training.Introduction;

                return introduction;
            }
            set
            {
                introduction = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Introduction));
            }
        }

        public string MainPart
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    mainPart = TrainingViewModel.Training.MainPart;

                return mainPart;
            }
            set
            {
                mainPart = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.MainPart));
            }
        }

        public string Finishing
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    finishing = TrainingViewModel.Training.Finishing;

                return finishing;
            }
            set
            {
                finishing = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Finishing));
            }
        }

        public string Equipment
        {
            get
            {
                if (TrainingViewModel != null && !IsDirty)
                    equipment = TrainingViewModel.Training.Equipment;

                return equipment;
            }
            set
            {
                equipment = value;
                IsDirty = true;
                OnPropertyChanged(nameof(this.Equipment));
            }
        }

        /// <summary>
        /// Validity rests on the title alone.
        /// </summary>
        public bool IsModelValid()
        {
            if (!IsTitleValid) return false;

            return true; // all valid
        }

        /// <summary>
        /// Toggling no-lines changes the effective lines to or from "none", so every row that
        /// depends on them is raised again.
        /// </summary>
        public bool IsNoLinesFieldIsSelected
        {
            get => isNoLinesFieldIsSelected;
            set
            {
                isNoLinesFieldIsSelected = value;
                OnPropertyChanged(nameof(this.IsNoLinesFieldIsSelected));
                OnPropertyChanged(nameof(this.VisibilityFieldButtons));
                OnPropertyChanged(nameof(this.IsFieldPatternRowVisible));
                OnBackgroundRowChanged();
            }
        }

        /// <summary>
        /// False only when the training is marked FieldMapped; a new training (no view model) is
        /// editable.
        /// </summary>
        public bool IsFieldEditable
        {
            get { return TrainingViewModel?.Training?.FieldMapped != true; }
        }

        public bool VisibilityFieldButtons
        {
            get
            {
                return !IsNoLinesFieldIsSelected;
            }
        }

        /// <summary>
        /// Compares the label's position with the enum ordinal; this works because LoadSports adds
        /// labels in enum order. An unknown label gives -1, so every sport check is false.
        /// </summary>
        public bool IsFootballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Football;
            }
        }

        public bool IsBasketSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Basketball;
            }
        }

        public bool IsAmericanFootballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.AmericanFootball;
            }
        }

        public bool IsHandballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Handball;
            }
        }

        public bool IsIceHockeySelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.IceHockey;
            }
        }

        public bool IsFieldHockeySelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.FieldHockey;
            }
        }

        public bool IsFutsalSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Futsal;
            }
        }

        public bool IsRugbySelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Rugby;
            }
        }

        public bool IsRollerHockeySelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.RollerHockey;
            }
        }

        public bool IsPoloSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Polo;
            }
        }

        public bool IsAustralianFootballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.AustralianFootball;
            }
        }

        public bool IsGaelicFootballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.GaelicFootball;
            }
        }

        public bool IsFloorballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.Floorball;
            }
        }

        public bool IsFlagFootballSelected
        {
            get
            {
                return ListOfSports.IndexOf(SelectedSport) == (int)Sports.FlagFootball;
            }
        }

        /// <summary>
        /// Builds one label per Sports value by asking the host for "Sport" plus the enum name.
        /// Position in the list equals the enum ordinal, which is what SportIndex stores.
        /// </summary>
        private List<string> LoadSports()
        {
            List<string> list = new List<string>();

            foreach (var item in Enum.GetValues(typeof(Sports)))
            {
                list.Add(viewModel.GetLabel("Sport" + item.ToString()));
            }

            return list;
        }
        /// <summary>
        /// Rebuilt on each access, so the labels always come from the host's current GetLabel.
        /// </summary>
        public List<string> ListOfSports
        {
            get { return LoadSports(); }
        }

        public string SelectedSport
        {
            get
            {
                // An empty or whitespace Sport falls back to the first label. Otherwise the label
                // is looked up by SportIndex, which must parse as an integer within the list
                // range, so the stored Sport text itself is not displayed.
                if (TrainingViewModel != null && !IsDirty)
                    selectedSport = string.IsNullOrEmpty(TrainingViewModel.Training.Sport)
               || string.IsNullOrWhiteSpace(TrainingViewModel.Training.Sport) ? ListOfSports.FirstOrDefault() : ListOfSports[int.Parse(TrainingViewModel.Training.SportIndex)];

                return selectedSport;
            }
            set
            {
                // Reading SelectedSport first captures the old label, which may still come from
                // the training. If the sport changes while the background is untouched and not an
                // image, the token becomes "default". For example, Football to Basketball then
                // resolves through FreshBackground instead of keeping the saved ground.
                var previous = SelectedSport;
                selectedSport = value;
                IsDirty = true;
                // A sport change resets the design key to its default, unless the
                // user picked a background or an image background is in use.
                if (!backgroundTouched && value != previous && BackgroundSelectionKey != BackgroundKeyImage)
                    backgroundTexture = "default";
                OnPropertyChanged(nameof(this.SelectedSport));
                // Gate designs/stripes/contrast warning on the new sport.
                OnPropertyChanged(nameof(this.IsFieldPatternRowVisible));
                OnBackgroundRowChanged();
            }
        }

        public string SelectedField
        {
            get
            {
                // A clean edit derives the menu selection from the saved lines or custom image
                // each time it is read.
                if (TrainingViewModel != null && !IsDirty)
                    selectedField = FieldSelectionFromTraining(TrainingViewModel.Training);

                return selectedField;
            }
            set
            {
                if (ViewModel == null)
                {
                    selectedField = FieldSelectionFromTraining(viewModel.SelectedTraining!.Training);
                }
                else
                {
                    // A user pick is stored as given and marks the dialog dirty.
                    selectedField = value;
                    IsDirty = true;
                }

                // The pattern row, lines row and background rows all depend on the effective field
                // lines, so they are refreshed with the selection.
                OnPropertyChanged(nameof(this.SelectedField));
                OnPropertyChanged(nameof(this.IsFieldPatternRowVisible));
                OnPropertyChanged(nameof(this.IsLinesRowVisible));
                OnBackgroundRowChanged();
            }
        }

        public string FieldPattern
        {
            get
            {
                // FieldStripes false reads as flat; true or a missing training reads as mown.
                if (TrainingViewModel != null && !IsDirty)
                    fieldPattern = TrainingViewModel.Training?.FieldStripes == false
                        ? FieldPatternFlat : FieldPatternMown;

                return fieldPattern;
            }
            set
            {
                fieldPattern = value;
                IsDirty = true;
                OnPropertyChanged(nameof(FieldPattern));
            }
        }

        // Mown/flat shading is offered for football with no lines or football line keys.
        public bool IsFieldPatternRowVisible
        {
            get
            {
                // Only football ever offers the mown/flat choice.
                if (ListOfSports.IndexOf(SelectedSport) != (int)Sports.Football)
                    return false;

                // With no lines the effective value is "none", which shows the row. A custom image
                // gives "custom", which hides it. Any other key shows it only if DBTraining
                // accepts it as a football lines key.
                var lines = EffectiveFieldLines(SelectedField, IsNoLinesFieldIsSelected);
                return lines == "none" || DBTraining.IsFootballLinesKey(lines);
            }
        }

        /// <summary>
        /// Hidden when the selection is a custom field image, since such a field has no line
        /// variants.
        /// </summary>
        public bool IsLinesRowVisible
            => !DBTraining.IsCustomFieldSource(SelectedField);

        public string BackgroundTexture
        {
            get
            {
                // A clean edit re-reads the saved ground. Only a saved color or a grass/wood
                // design yields a non-empty token; anything else means no pick.
                if (TrainingViewModel != null && !IsDirty)
                    backgroundTexture = BackgroundTokenFromTraining(TrainingViewModel.Training);

                return backgroundTexture;
            }
            set
            {
                backgroundTexture = value;
                backgroundTouched = true;
                IsDirty = true;
                OnPropertyChanged(nameof(BackgroundTexture));
                // The custom-color tile's fill and the contrast hint follow as soon
                // as the user picks a background (dialog state, not yet saved).
                OnBackgroundRowChanged();
            }
        }

        /// <summary>
        /// Tile of the background row matching the current selection: the image tile,
        /// a design key, a preset color or the custom-color tile.
        /// </summary>
        public string BackgroundSelectionKey
        {
            get
            {
                // Worked cases: an image gives "image"; the design "ice" gives the "#e6e6e6" tile;
                // other designs return their own key.
                var (kind, value) = this.EffectiveBackgroundNow();
                if (kind == BackgroundKeyImage)
                    return BackgroundKeyImage;

                if (kind == "design")
                    return value == "ice" ? "#e6e6e6" : value;

                // Normalises to lowercase "#rrggbb", or null when the value is unparseable or not
                // fully opaque. For example, "#4185C4" matches the "#4185c4" preset, "#123456"
                // maps to custom-color, and "#80ffffff" (half alpha) also maps to custom-color.
                var hex = OpaqueHex(value);

                // Colors outside the preset list fold into the custom-color kind.
                return hex is null || !BackgroundPresetKeys.Contains(hex) ? BackgroundKeyCustomColor : hex;
            }
        }

        /// <summary>
        /// Hex behind the custom-color tile.
        /// </summary>
        public string? CustomBackgroundColor
            => this.BackgroundSelectionKey == BackgroundKeyCustomColor
                ? this.EffectiveBackgroundNow().Value : null;

        /// <summary>
        /// Source behind the image-background tile, null for every other kind.
        /// </summary>
        public string? BackgroundImageSource
            => this.EffectiveBackgroundNow() is (BackgroundKeyImage, var source)
                ? source : null;

        /// <summary>
        /// True when the effective ground is so light that field lines lose contrast.
        /// </summary>
        public bool IsBackgroundContrastLow
        {
            get
            {
                // Ice hockey and custom image fields never raise the warning.
                if (IsIceHockeySelected || EffectiveFieldLines(SelectedField, IsNoLinesFieldIsSelected) == "custom")
                    return false;

                var (kind, value) = this.EffectiveBackgroundNow();
                // Colors are tested as stored, images by their mean pixel, and the "ice" design as
                // "#e6e6e6". Any other design gives null and so no warning.
                var hex = kind switch
                {
                    "color" => value,
                    BackgroundKeyImage => ImageMeanHex(value),
                    _ => value == "ice" ? "#e6e6e6" : null,
                };

                // The threshold is 0.65. "#e6e6e6" linearises to about 0.79 per channel, so it
                // warns; "#d9b16c" comes to about 0.47 and does not.
                return hex is not null && RelativeLuminance(hex) is var lum && lum > 0.65;
            }
        }

        /// <summary>
        /// Background the dialog would save given the live picks - mirrors the save
        /// resolution without writing the training.
        /// </summary>
        private (string Kind, string Value) EffectiveBackgroundNow()
        {
            // The training is null for a new dialog. In that case becameCustom is true as soon as
            // a custom image is selected, because null differs from "custom".
            var training = TrainingViewModel?.Training;
            var lines = EffectiveFieldLines(SelectedField, IsNoLinesFieldIsSelected);
            var becameCustom = training?.FieldLines != "custom"
                && lines == "custom";
            // The selection doubles as the image source only when the lines are custom;
            // FreshBackground uses it to seed an edge color.
            var customSource = lines == "custom" ? SelectedField : null;

            var (kind, value) = ResolveBackground(training, this.BackgroundTexture, lines, customSource, becameCustom);
            // The resolved pair goes through DBTraining.EffectiveBackground together with the
            // current sport index as a string, giving what the board would actually show.
            return DBTraining.EffectiveBackground(kind, value, ListOfSports.IndexOf(this.SelectedSport).ToString());
        }

        /// <summary>
        /// Refresh every computed row. Called from the picks that feed them.
        /// </summary>
        private void OnBackgroundRowChanged()
        {
            // All four rows derive from EffectiveBackgroundNow, so they are raised together
            // whenever sport, field, no-lines or token changes.
            OnPropertyChanged(nameof(BackgroundSelectionKey));
            OnPropertyChanged(nameof(CustomBackgroundColor));
            OnPropertyChanged(nameof(BackgroundImageSource));
            OnPropertyChanged(nameof(IsBackgroundContrastLow));
        }

        /// <summary>
        /// Mean pixel of a background image for the contrast check.
        /// </summary>
        private static string? ImageMeanHex(string source)
        {
            // Returns null when the image cannot be loaded, which leaves the contrast warning off.
            // The mean channels are written as lowercase hex.
            var (image, mean) = TextureGenerators.GetBackgroundImage(source);
            return image is null ? null : $"#{mean.Red:x2}{mean.Green:x2}{mean.Blue:x2}";
        }

        /// <summary>
        /// Requires alpha 255; for example, "#FF4185C4" becomes "#4185c4".
        /// </summary>
        private static string? OpaqueHex(string value)
            => Avalonia.Media.Color.TryParse(value, out var c) && c.A == 255
                ? $"#{c.R:x2}{c.G:x2}{c.B:x2}" : null;

        /// <summary>
        /// sRGB relative luminance: each channel is linearised, then weighted 0.2126/0.7152/0.0722.
        /// An unparseable string yields 0 and so counts as dark.
        /// </summary>
        private static double RelativeLuminance(string hex)
        {
            // Inverse sRGB transfer: values up to 0.04045 are linear over 12.92; above that a 2.4
            // power curve applies.
            static double Lin(byte v)
            {
                var c = v / 255.0;
                return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
            }
            return Avalonia.Media.Color.TryParse(hex, out var c)
                ? 0.2126 * Lin(c.R) + 0.7152 * Lin(c.G) + 0.0722 * Lin(c.B) : 0;
        }

        /// <summary>
        /// Menu selection identifying the saved field: the custom image, the sport's
        /// "{sportIndex}0" entry when there are no lines, otherwise the stored line key.
        /// </summary>
        private static string FieldSelectionFromTraining(DBTraining? training)
        {
            // A missing training, or a custom field without an image, falls back to "00".
            if (training == null) return "00";
            if (training.FieldLines == "custom")
                return string.IsNullOrEmpty(training.FieldCustomImage) ? "00" : training.FieldCustomImage;
            // No lines maps to the sport's "{index}0" entry; for example, SportIndex "3" gives
            // "30", and an empty index gives "00".
            if (training.FieldLines == "none")
                return string.IsNullOrEmpty(training.SportIndex) ? "0" + "0" : training.SportIndex + "0";
            return string.IsNullOrEmpty(training.FieldLines) ? "00" : training.FieldLines;
        }

        /// <summary>
        /// Initial background token: the saved color, or the saved grass/wood design,
        /// otherwise empty (no pick yet).
        /// </summary>
        private static string BackgroundTokenFromTraining(DBTraining? training)
        {
            if (training == null) return string.Empty;
            if (training.BackgroundKind == "color")
                return training.BackgroundValue ?? string.Empty;

            // "grass-legacy", "default", "ice" and any other design give an empty token, so a
            // later save keeps the stored ground through ResolveBackground.
            return training.BackgroundKind == "design"
                   && training.BackgroundValue is "grass" or "wood"
                ? training.BackgroundValue!
                : string.Empty;
        }

        /// <summary>
        /// Lines value the draw system consumes: a custom field image -> custom,
        /// no lines -> none, otherwise the selected line key.
        /// </summary>
        private static string EffectiveFieldLines(string? selection, bool noLines)
        {
            // A custom image source wins over the no-lines flag.
            if (DBTraining.IsCustomFieldSource(selection))
                return "custom";
            return noLines ? "none" : selection!;
        }

        /// <summary>
        /// Sets FieldLines and clears FieldCustomImage unless the lines are custom. It must run
        /// before ApplyBackgroundSelection, which reads both.
        /// </summary>
        private static void ApplyFieldSelection(DBTraining training, string? selection, bool noLines)
        {
            var effective = EffectiveFieldLines(selection, noLines);
            training.FieldLines = effective;
            training.FieldCustomImage = effective == "custom" ? selection : null;
        }

        /// <summary>
        /// Stripes stay on unless the pattern row is visible and flat is chosen; a null source also
        /// gives stripes.
        /// </summary>
        private static bool StripesFrom(NewProjectDialogViewModel? source)
            => source == null || !source.IsFieldPatternRowVisible
               || source.FieldPattern != FieldPatternFlat;

        /// <summary>
        /// Background behind a save: picked images, colors and designs win; without a
        /// pick the existing background is kept, unless a default sport design meets a
        /// field that just became custom.
        /// </summary>
        private static (string Kind, string Value) ResolveBackground(
            DBTraining? existing, string token, string fieldLines, string? customSource, bool fieldBecameCustom)
        {
            // Checks run in order: empty token, "default", image prefix, "#" color, named design,
            // then fallback.
            if (string.IsNullOrEmpty(token))
            {
                // No pick keeps the ground as-is, except a default sport design when
                // the field has just become custom.
                var defaultSportDesign = existing?.BackgroundKind == "design"
                                          && existing.BackgroundValue == "default";
                // An existing training keeps its background when DBTraining reports its background
                // group as valid. The exception is a stored "default" design on a field that just
                // became custom, which is seeded afresh.
                if (existing != null && existing.HasValidBackgroundGroup() && !(defaultSportDesign && fieldBecameCustom))
                    return (existing.BackgroundKind, existing.BackgroundValue);

                return FreshBackground(fieldLines, customSource);
            }

            // "default" is the token the sport change writes; it always reseeds from the field.
            if (token == "default")
                return FreshBackground(fieldLines, customSource);

            // The prefix alone, "image:", does not count as an image and falls through to the
            // later checks.
            if (token.StartsWith(BackgroundImageTokenPrefix, StringComparison.Ordinal)
                && token.Length > BackgroundImageTokenPrefix.Length)
                return (BackgroundKeyImage, ImageTokenSource(token));

            // Any token starting with "#" is stored as a color without being parsed here.
            if (token.StartsWith('#'))
                return ("color", token);

            if (token is "grass" or "grass-legacy" or "wood")
                return ("design", token);

            // Unrecognised tokens keep the existing background, or seed a fresh one when there is
            // none.
            return existing != null
                ? (existing.BackgroundKind, existing.BackgroundValue)
                : FreshBackground(fieldLines, customSource);
        }

        /// <summary>
        /// Payload of a picked image ("image:&lt;payload&gt;"), cached by token
        /// so repeated resolves reuse one substring.
        /// </summary>
        private static string ImageTokenSource(string token)
        {
            // The comparison is by reference, so an equal string held in a different object
            // recomputes the substring and replaces the single entry.
            if (!ReferenceEquals(token, lastImageToken.Token))
                lastImageToken = (token, token.Substring(BackgroundImageTokenPrefix.Length));
            return lastImageToken.Source;
        }

        /// <summary>
        /// Ground a first save (or reset) should start from.
        /// </summary>
        private static (string Kind, string Value) FreshBackground(string fieldLines, string? customSource)
        {
            // Any non-custom field starts on the sport's default design.
            if (fieldLines != "custom")
                return ("design", "default");

            // Custom image: seed the ground with the field's edge color.
            var edge = string.IsNullOrEmpty(customSource) ? null : TextureGenerators.EdgeColorHex(customSource);
            // Black is used when there is no source or no edge color is found.
            return ("color", edge ?? "#000000");
        }

        /// <summary>
        /// Apply background choice to a saved (or freshly created) training.
        /// </summary>
        private static void ApplyBackgroundSelection(
            DBTraining target, DBTraining? existing, string token, bool fieldBecameCustom)
        {
            // Reads the target's already-applied FieldLines and FieldCustomImage, so the field
            // selection must be applied first.
            var (kind, value) = ResolveBackground(existing, token, target.FieldLines, target.FieldCustomImage, fieldBecameCustom);
            target.SetBackground(kind, value);
        }

        /// <summary>
        /// Ask the coach for an image from the device. SVG files are wrapped in a base64
        /// data URL; other images are resized if needed (10 MB cap, PNG kept for PNG
        /// sources) and base64-encoded. Returns null when the picker is cancelled or fails.
        /// </summary>
        private async Task<string?> PickImageSourceAsync()
        {
            try
            {
                var sourceFile = await ViewModel.ShowOpenImageDialog(
                    Labels.GetLabel("Toolbar_ToolImportImage_Tooltip")!, true);
                if (string.IsNullOrEmpty(sourceFile))
                    return null;

                // SVG files get the "data:image/svg+xml;base64," prefix. Other images are returned
                // as bare base64 with no data-URL prefix.
                if (Path.GetExtension(sourceFile).Equals(".svg", StringComparison.CurrentCultureIgnoreCase))
                    return "data:image/svg+xml;base64,"
                        + Convert.ToBase64String(File.ReadAllBytes(sourceFile));

                // The PNG flag is passed to the resize helper together with the size argument 10.
                var png = Path.GetExtension(sourceFile).Equals(
                    ".png", StringComparison.CurrentCultureIgnoreCase);
                return Convert.ToBase64String(BitmapExtensions.ResizeImageIfNeeded(
                    sourceFile, 10, png));
            }
            catch (Exception)
            {
                // Any failure, including a read or resize error, is reported to callers as a
                // cancelled pick.
                return null;
            }
        }

        /// <summary>
        /// Used only while no project view model exists.
        /// </summary>
        private bool televisionMode;

        /// <summary>
        /// Forwards to the project model when one exists; otherwise the flag is held here.
        /// </summary>
        public bool TelevisionMode
        {
            // Editing forwards the flag to the project view model, so it is shared with the open
            // board.
            get => trainingViewModel != null ? trainingViewModel.TelevisionMode : televisionMode;
            set
            {
                if (trainingViewModel != null)
                    trainingViewModel.TelevisionMode = value;
                else
                    televisionMode = value;
                OnPropertyChanged(nameof(this.TelevisionMode));
            }
        }

        public NewProjectDialogViewModel(ITrainingDialogHost viewModel, object? parameter)
        {
            // A preloaded dialog is found through the host's preloaded element, whose DataContext
            // may be an earlier instance of this class.
            NewProjectDialogViewModel? preload = ((Avalonia.StyledElement?)viewModel.PreloadedNewTrainingDialog)?.DataContext as NewProjectDialogViewModel;

            if (preload != null)
            {
                var paramModel = parameter as CoachBoardProjectViewModel;
                // Its state is reused only when the parameter wraps a training with the same Id as
                // the preload's training.
                if (paramModel != null && paramModel.Training.Id == preload.TrainingViewModel?.Training?.Id)
                {
                    this.trainingViewModel = paramModel;

                    // Values are read through the preload's properties, so a clean preload
                    // supplies the training's saved values.
                    this.title = preload.Title;
                    this.trainingObjectives = preload.TrainingObjectives;
                    this.players = preload.Players;
                    this.space = preload.Space;
                    this.duration = preload.Duration;
                    this.intensity = preload.Intensity;
                    this.description = preload.Description;
                    this.introduction = preload.Introduction;
                    this.mainPart = preload.MainPart;
                    this.finishing = preload.Finishing;
                    this.equipment = preload.Equipment;
                    this.selectedSport = preload.SelectedSport;
                    this.selectedField = preload.SelectedField;
                    // A dirty preload keeps its no-lines choice; a clean one re-derives it from
                    // the saved lines.
                    this.isNoLinesFieldIsSelected = preload.IsDirty ? preload.IsNoLinesFieldIsSelected : paramModel.Training?.FieldLines == "none";
                    this.fieldPattern = preload.FieldPattern;
                    this.backgroundTexture = preload.BackgroundTexture;
                    this.backgroundTouched = preload.backgroundTouched;
                    this.isDirty = preload.IsDirty;
                }
                else
                {
                    // This branch matches the no-preload path below: the no-lines flag, pattern
                    // and token are initialised from the training, or left at defaults for a new
                    // one.
                    this.trainingViewModel = parameter as CoachBoardProjectViewModel;
                    this.isNoLinesFieldIsSelected = trainingViewModel?.Training?.FieldLines == "none";
                    this.fieldPattern = (trainingViewModel?.Training?.FieldStripes == false)
                        ? FieldPatternFlat : FieldPatternMown;
                    this.backgroundTexture = trainingViewModel == null
                        ? string.Empty
                        : BackgroundTokenFromTraining(trainingViewModel.Training);
                }
            } else
            {
                this.trainingViewModel = parameter as CoachBoardProjectViewModel;
                this.isNoLinesFieldIsSelected = trainingViewModel?.Training?.FieldLines == "none";
                this.fieldPattern = (trainingViewModel?.Training?.FieldStripes == false)
                    ? FieldPatternFlat : FieldPatternMown;
                this.backgroundTexture = trainingViewModel == null
                    ? string.Empty
                    : BackgroundTokenFromTraining(trainingViewModel.Training);

            }

            // Nothing before this point reads ListOfSports or other host-backed getters on this
            // instance, which depend on the host being set.
            this.viewModel = viewModel;
            this.repository = viewModel.Repository;

            this.CreateTrainingCommand = new RelayCommand(async () =>
            {
                // Forcing dirty makes IsTitleValid actually check the title and freezes every
                // field at its current value.
                IsDirty = true;

                // Auto-fill title if empty
                if (string.IsNullOrWhiteSpace(Title))
                    Title = $"{SelectedSport} - {DateTime.Now:yyyy-MM-dd HH:mm}";

                if (IsTitleValid)
                {
                    // The dialog closes before the save starts.
                    this.CloseDialogCommand?.Execute(this);

                    if (Repository == null)
                        return;

                    // A null result means the edited training was not found in the repository, so
                    // nothing is saved.
                    var editorModel = CreateOrUpdateTraining();
                    if (editorModel == null) return;

                    this.IsDirty = true;

                    if (!IsModelValid())
                        return;

                    await this.Repository.AddOrUpdate(editorModel);
                    // Save receives true only when the host's enabled features include the
                    // save-all-animated-frames flag.
                    await this.Repository.Save(this.ViewModel.EnabledFeatures.Contains("CoachBoardPRO_SaveAllAnimatedFrames"));

                    this.IsDirty = false;

                    // Edit path: close, refresh the list, then let the project redraw through
                    // OnSaved. New trainings continue below and open the board.
                    if (this.TrainingViewModel != null)
                    {
                        this.CloseDialogCommand?.Execute(this);

                        await ViewModel.RefreshTrainingList();

                        // Let the edited project refresh its view.
                        this.TrainingViewModel?.OnSaved?.Invoke();
                        return;
                    }

                    await ViewModel.RefreshTrainingList();
                    var dialogService = new DialogService();
                    dialogService.SetViewHolder(this.ViewModel.ViewHolder);
                    dialogService.SetDialogContainer(this.ViewModel.DialogContainer);
                    // The board gets its own dialog service bound to the host's view holder and
                    // container. Going back calls the host's GoBack.
                    var commonViewModel = new CommonViewModel(editorModel, false, Repository, () => viewModel.GoBack(null), dialogService, this.ViewModel.EnabledFeatures, false, this.TelevisionMode);

                    var editTrainingModel = new CoachBoardProjectViewModel(editorModel)
                    {
                        OnSaved = () => commonViewModel.OnTrainingEdited?.Invoke(),
                        Board = commonViewModel
                    };

                    // Reopening edit passes editTrainingModel as the parameter, so the constructor
                    // takes the edit path for the just-created training.
                    commonViewModel.EditTraining = new Action(() => this.ViewModel.ShowNewTrainingDialogCommand.Execute(editTrainingModel));

                    // Showing the view is marshalled to the UI thread because the command
                    // continues after awaits.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => this.ViewModel.ShowView("CoachBoard", new List<object> { commonViewModel }));
                }
            });

            // Run from the draw view the modal container is cleared; otherwise the
            // host closes the dialog.
            this.CloseDialogCommand = new RelayCommand<object>((parameter) =>
            {
                // Run from the draw view, the dialog lives in the modal container, so clearing it
                // closes the dialog.
                if (this.ViewModel.IsCoachBoardRunFromDrawView)
                    this.ViewModel.ModalContainer?.Children.Clear();
                else
                    this.ViewModel.CloseDialog(parameter);
            });

            // Import a picture as a custom field: it becomes the selected field and
            // the no-lines option is switched off. Failures are logged remotely.
            this.ImportCustomSportFieldCommand = new RelayCommand(async () =>
            {
                try
                {
                    var source = await this.PickImageSourceAsync();
                    if (source == null)
                        return;

                    // The picked source becomes the field selection through the setter, which
                    // marks the dialog dirty and refreshes the dependent rows.
                    this.SelectedField = source;
                    IsNoLinesFieldIsSelected = false;
                }
                catch (Exception ex)
                {
                    CoachBoardLog.TryLogToRemote("CoachBoard.ImportCustomSportField.Error", ex.ToString());
                }
            });

            // Background row: the picked image becomes the background token.
            this.ImportBackgroundImageCommand = new RelayCommand(async () =>
            {
                // Going through the BackgroundTexture setter marks the background as touched, so
                // later sport changes keep the image.
                var source = await this.PickImageSourceAsync();
                if (source != null)
                    this.BackgroundTexture = BackgroundImageTokenPrefix + source;
            });

            // Backing fields are written directly here, so a new dialog starts clean.
            if (parameter == null)
            {
                // If no parameter has been given, we asume that the dialog is not launched from a preloaded board.
                // Thus we will set the sport that has been saved as the default sport in the application settings.
                var defaultSport = viewModel.AppSettingsGet.Invoke("DefaultSportType");

                // The setting holds an enum name; it is matched through the same "Sport"-prefixed
                // label lookup that LoadSports uses.
                if (!string.IsNullOrEmpty(defaultSport) && ListOfSports.Contains(viewModel.GetLabel("Sport" + defaultSport)))
                {
                    selectedSport = ListOfSports.FirstOrDefault(x => x == viewModel.GetLabel("Sport" + defaultSport));
                }
                else
                {
                    selectedSport = ListOfSports.FirstOrDefault();
                }

            }
        }

        private DBTraining? CreateOrUpdateTraining()
        {
            // Editing looks up the live record in the repository by Id, while a new training comes
            // from DBTraining.CreateNew.
            DBTraining? training = TrainingViewModel != null && TrainingViewModel.Training != null
                ? ViewModel.Repository.Trainings.FirstOrDefault(x => x?.Id == TrainingViewModel.Training?.Id)
                : DBTraining.CreateNew();

            if (training == null)
                return null;

            // Text fields are copied through their getters, so a clean edit writes back the saved
            // values.
            training.Title = Title;
            training.TrainingObjectives = TrainingObjectives;

            // CreationDate is set only when a new training is created.
            if (TrainingViewModel?.Training == null)
                training.CreationDate = DateTime.Now;
            // ModifiedDate is set on every save, and CreationDate only for new trainings.
            training.ModifiedDate = DateTime.Now;

            // content
            training.Players = Players;
            training.Space = Space;
            training.Duration = Duration;
            training.Intensity = Intensity;
            training.Description = Description;
            training.Introduction = Introduction;
            training.MainPart = MainPart;
            training.Finishing = Finishing;
            training.Equipment = Equipment;

            // archive backreferences
            training.FilePath = string.Empty;
            // Both archive backreferences are cleared on every save, new or edited.
            training.DbVersion = string.Empty;

            // Field-mapped trainings keep their sport and field model; only the
            // background is applied.
            var sourceTraining = TrainingViewModel?.Training;
            // Field-mapped trainings only get the background; fieldBecameCustom is false, so a
            // stored default design is kept.
            if (training.FieldMapped)
            {
                ApplyBackgroundSelection(training, sourceTraining, this.BackgroundTexture, fieldBecameCustom: false);
                return training;
            }

            training.Sport = SelectedSport;
            // The stored index is the label's position in ListOfSports, which matches the Sports
            // ordinal.
            training.SportIndex = ListOfSports.IndexOf(SelectedSport).ToString();

            // True when the selection is one character longer than the sport index and starts with
            // it. For example, index "1" with "10" gives true, and index "3" with "10" gives
            // false.
            var sportHasPlainNoLinesEntry = !string.IsNullOrEmpty(SelectedField)
                                            && !DBTraining.IsCustomFieldSource(SelectedField)
                ? SelectedField.Length == training.SportIndex.Length + 1 && SelectedField.StartsWith(training.SportIndex) : false;

            // Recover only an empty or another sport's plain selection; custom
            // images must survive, and the recovery target uses the sport index
            // being saved.
            if (string.IsNullOrEmpty(SelectedField) || (!DBTraining.IsCustomFieldSource(SelectedField) && !sportHasPlainNoLinesEntry))
            {
                // With index "3" the selection becomes "30". The setter marks the dialog dirty and
                // raises the dependent rows.
                SelectedField = $"{training.SportIndex}0";
            }

            // Captured from the saved training before the new lines are applied, so the transition
            // to custom can be detected.
            var wasCustom = sourceTraining?.FieldLines == "custom";
            ApplyFieldSelection(training, SelectedField, IsNoLinesFieldIsSelected);

            // The background row owns BackgroundKind/Value; a field that just
            // became custom may need a background of its own.
            var becameCustom = !wasCustom && training.FieldLines == "custom";
            // For new trainings sourceTraining is null, so ResolveBackground seeds from
            // FreshBackground unless a token was picked.
            ApplyBackgroundSelection(training, sourceTraining, this.BackgroundTexture, becameCustom);

            // Stripes only apply where the pattern row is shown.
            training.FieldStripes = StripesFrom(this);

            // The record returned here may be the repository's live instance, already modified
            // before AddOrUpdate runs.
            return training;
        }

        /// <summary>
        /// The ordinals are the stored SportIndex values and the positions in ListOfSports;
        /// reordering or inserting values changes what saved indexes mean.
        /// </summary>
        private enum Sports
        {
            Football, Basketball, AmericanFootball, Handball, IceHockey, FieldHockey, Futsal,
            Rugby, RollerHockey, Polo, AustralianFootball, GaelicFootball, Floorball, FlagFootball
        }
    }
}
