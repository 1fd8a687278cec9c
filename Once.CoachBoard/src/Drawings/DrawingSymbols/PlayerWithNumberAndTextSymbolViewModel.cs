/*
 * Adapts a DBDrawingElement to typed properties for the player symbol. Each property reads or
 * writes one named entry through the element's colour or generic value helpers, so the element is
 * the only storage. Keys come from nameof on the symbol's properties, so renaming a symbol
 * property changes the stored key.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// The element is set once in the constructor, and every property reads and writes through it.
    /// </summary>
    public class PlayerWithNumberAndTextSymbolViewModel : DrawingSymbolViewModelBase
    {
        public PlayerWithNumberAndTextSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
        }

        public SKColor Color
        {
            // GetColorOrDefault supplies a value even when the key is absent. The symbol checks
            // Element.Properties itself before copying Color and FillColor.
            get => Element.GetColorOrDefault(nameof(PlayerWithNumberAndTextSymbol.Color));
            set => Element.SetColor(nameof(PlayerWithNumberAndTextSymbol.Color), value);
        }

        public SKColor BackgroundColor
        {
            get => Element.GetColorOrDefault(nameof(PlayerWithNumberAndTextSymbol.BackgroundColor));
            set => Element.SetColor(nameof(PlayerWithNumberAndTextSymbol.BackgroundColor), value);
        }

        public SKColor FillColor
        {
            get => Element.GetColorOrDefault(nameof(PlayerWithNumberAndTextSymbol.FillColor));
            set => Element.SetColor(nameof(PlayerWithNumberAndTextSymbol.FillColor), value);
        }

        public double FontSize
        {
            get => Element.GetValueOrDefault<double>(nameof(PlayerWithNumberAndTextSymbol.FontSize));
            set => Element.SetValue<double>(nameof(PlayerWithNumberAndTextSymbol.FontSize), value);
        }

        /// <summary>
        /// The symbol's own Radius is computed from Size and does not read this entry.
        /// </summary>
        public double Radius
        {
            get => Element.GetValueOrDefault<double>(nameof(PlayerWithNumberAndTextSymbol.Radius));
            set => Element.SetValue<double>(nameof(PlayerWithNumberAndTextSymbol.Radius), value);
        }

        /// <summary>
        /// The string getters may return null. The symbol turns null into an empty string when it
        /// loads.
        /// </summary>
        public string PlayerNumber
        {
            get => Element.GetValueOrDefault<string>(nameof(PlayerWithNumberAndTextSymbol.PlayerNumber));
            set => Element.SetValue<string>(nameof(PlayerWithNumberAndTextSymbol.PlayerNumber), value);
        }

        public string Text
        {
            get => Element.GetValueOrDefault<string>(nameof(PlayerWithNumberAndTextSymbol.Text));
            set => Element.SetValue<string>(nameof(PlayerWithNumberAndTextSymbol.Text), value);
        }

        public string Pulsate
        {
            get => Element.GetValueOrDefault<string>(nameof(PlayerWithNumberAndTextSymbol.Pulsate));
            set => Element.SetValue<string>(nameof(PlayerWithNumberAndTextSymbol.Pulsate), value);
        }
    }
}
