using System;
using System.Collections.Generic;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.VideoManager;
using Once.CoachBoard.Infrastructure;
using SkiaSharp;
using Svg.Skia;
using DrawingTool = Once.CoachBoard.UI.DrawingSymbols.Tools.DrawingTool;

namespace Once.CoachBoard.UI.Views.CoachBoard
{
    public partial class CoachBoardViewModel : ViewModelBase
    {
        /// <summary>
        /// Context shown in the sidebar.
        /// </summary>
        public enum SidebarContextType
        {
            Selection = 0,
            Lines = 1,
            Areas = 2,
            Formation = 3,
            Text = 4,
            Freehand = 5,
            Images = 6,
            PlayerDesign = 7,
            LineEditing = 8,
            AreaEditing = 9,
            FormationEditing = 10,
            PlayerEditing = 11,
            TextEditing = 12,
            Players = 13,
            Equipment = 14,
            Home = 15,
            Export = 16,
        }
    }

    /// <summary>
    /// Groups drawing tools under one sidebar button. For configurable categories, AvailableSymbols
    /// is meant to mirror the configurator's list.
    /// </summary>
    public class DrawingToolCategory
    {
        /// <summary>
        /// Gets or sets the display name of the category shown to users.
        /// </summary>
        /// <example>
        /// Lines, Areas, Formation, Equipment
        /// </example>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the drawing tool that should be used by the button of the category.
        /// </summary>
        public DrawingTool? DrawingTool { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this category corresponds to a configurable drawing tool (Lines, Areas or Formation)
        /// that provides a configurator view and updates subtypes accordingly.
        /// </summary>
        public bool IsConfigurable { get; set; }

        /// <summary>
        /// List of concrete drawing symbols available for this category.
        /// For configurable tools (Lines/Areas/Formation), this is kept in sync with
        /// the corresponding configurator view model (AvailableTypes for Lines/Formation,
        /// AvailableShapes for Areas).
        /// </summary>
        public List<DrawingSymbol> AvailableSymbols { get; set; }

        /// <summary>
        /// AvailableSymbols starts as an empty list so callers can add to it without a null check.
        /// </summary>
        public DrawingToolCategory()
        {
            AvailableSymbols = new List<DrawingSymbol>();
        }
    }

    /// <summary>
    /// Miembros públicos para mapear el nombre de la variante concreta a un grupo.
    /// </summary>
    public static class DrawingToolGroups
    {
        public const string Lines = "Lines";
        public const string Areas = "Areas";
        public const string Formation = "Formation";
        public const string Equipment = "Equipment";

        /// <summary>
        /// Tokens de variante por grupo.
        /// </summary>
        public static readonly string[] LineVariants =
        {
            nameof(LineSymbol), nameof(LineArrowSymbol), nameof(PickAndRollSymbol),
            nameof(SemicircleLineSymbol), nameof(RoundedLineArrowSymbol), nameof(DoubleLineArrowSymbol),
            nameof(PlayerCrossSymbol),
            nameof(DashedLineSymbol), nameof(DashedLineArrowSymbol), nameof(DashedPickAndRollSymbol),
            nameof(DashedRoundedLineSymbol), nameof(DashedRoundedLineArrowSymbol), nameof(DoubleDashedLineArrowSymbol),
            nameof(DashedPlayerCrossSymbol),
            nameof(CurvedLineArrowSymbol),
            "PolylineSymbol-0", "PolylineSymbol-1"
        };

        /// <summary>
        /// "PolygonSymbol-dashed" is a separate token because dashed polygons have no own symbol
        /// type name. They share PolygonSymbol and are told apart only by this suffix.
        /// </summary>
        public static readonly string[] AreaVariants =
        {
            nameof(CircleSymbol), nameof(EllipseSymbol), nameof(RectangleSymbol), nameof(PolygonSymbol),
            nameof(DashedCircleSymbol), nameof(DashedEllipseSymbol), nameof(DashedRectangleSymbol),
            $"{nameof(PolygonSymbol)}-dashed"
        };

        /// <summary>
        /// Contains checks these tokens when groupToken is Formation.
        /// </summary>
        public static readonly string[] FormationVariants =
        {
            nameof(PlayerAreaSymbol), nameof(PlayerFormationSymbol)
        };

        /// <summary>
        /// Returns false when either token is null or empty. An unknown group token also gives
        /// false, because the switch below maps it to null.
        /// </summary>
        public static bool Contains(string groupToken, string variantName)
        {
            if (string.IsNullOrEmpty(groupToken) || string.IsNullOrEmpty(variantName)) return false;
            // Equipment is matched by prefix and not by a table. This lets any concrete equipment
            // variant name, such as "EquipmentSymbol>" followed by a suffix, belong to the group
            // without being listed. The bare group name "Equipment" also matches.
            if (groupToken == Equipment) return variantName == Equipment || variantName.StartsWith("EquipmentSymbol>", StringComparison.Ordinal);

            var group = groupToken switch
            {
                Lines => LineVariants,
                Areas => AreaVariants,
                Formation => FormationVariants,
                _ => null
            };

            // The lookup is an exact, case-sensitive match on the variant token. A token like
            // "PolylineSymbol-1" or "PolygonSymbol-dashed" must appear verbatim in the array to be
            // recognised.
            return group != null && Array.IndexOf(group, variantName) >= 0;
        }
    }

    /// <summary>
    /// One text alignment option, with separate icons for its selected and unselected states.
    /// </summary>
    public class TextAlignment : ViewModelBase
    {
        public string Alignment { get; set; }

        public string Name { get; set; }

        public string SelectedIcon { get; set; }

        public string UnSelectedIcon { get; set; }

        public string CurrentIcon => IsSelected ? SelectedIcon : UnSelectedIcon;

        private bool isSelected;
        /// <summary>
        /// Setting IsSelected also raises CurrentIcon, because CurrentIcon is computed from
        /// IsSelected and would otherwise show a stale icon. The notifications fire even when the
        /// value does not change.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(CurrentIcon));
            }
        }

        public TextAlignment(string alignment, string name, string selectedIcon, string unSelectedIcon)
        {
            Alignment = alignment;
            Name = name;
            SelectedIcon = selectedIcon;
            UnSelectedIcon = unSelectedIcon;
        }
    }
}
