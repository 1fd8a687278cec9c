/*
 * Maps a DBDrawingElement to typed properties for the player symbol without a text card. Each
 * property reads or writes one entry through the element's colour or value helpers, so no value is
 * held in this class. The keys are literal strings equal to the names the card variant derives
 * with nameof, so both kinds of element use the same keys.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// The element assigned in the constructor is the only store behind every property.
    /// </summary>
    public class PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel : DrawingSymbolViewModelBase
    {
        public PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
        }

        public SKColor Color
        {
            // GetColorOrDefault returns something even for a missing key, which is why the symbol
            // checks Element.Properties before copying Color or FillColor.
            get => Element.GetColorOrDefault("Color");
            set => Element.SetColor("Color", value);
        }

        public SKColor BackgroundColor
        {
            get => Element.GetColorOrDefault("BackgroundColor");
            set => Element.SetColor("BackgroundColor", value);
        }

        public SKColor FillColor
        {
            get => Element.GetColorOrDefault("FillColor");
            set => Element.SetColor("FillColor", value);
        }

        public double FontSize
        {
            get => Element.GetValueOrDefault<double>("FontSize");
            set => Element.SetValue<double>("FontSize", value);
        }

        /// <summary>
        /// The symbol derives its Radius from Size, so it never reads this entry.
        /// </summary>
        public double Radius
        {
            get => Element.GetValueOrDefault<double>("Radius");
            set => Element.SetValue<double>("Radius", value);
        }

        /// <summary>
        /// These string getters can return null. The symbol converts null to an empty string when
        /// it loads.
        /// </summary>
        public string PlayerNumber
        {
            get => Element.GetValueOrDefault<string>("PlayerNumber");
            set => Element.SetValue<string>("PlayerNumber", value);
        }

        public string Text
        {
            get => Element.GetValueOrDefault<string>("Text");
            set => Element.SetValue<string>("Text", value);
        }

        public string Pulsate
        {
            get => Element.GetValueOrDefault<string>("Pulsate");
            set => Element.SetValue<string>("Pulsate", value);
        }
    }
}
