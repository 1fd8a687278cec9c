/*
 * Adds to the partial edit-element class a private four-value corner enum that only code inside
 * this class can use.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Path = Avalonia.Controls.Shapes.Path;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
{
    /// <summary>
    /// Without explicit values the members are numbered 0 to 3 in the order listed, so reordering
    /// them changes any stored or cast value.
    /// </summary>
    private enum CornerType { TopLeft, TopRight, BottomLeft, BottomRight }
    
}
