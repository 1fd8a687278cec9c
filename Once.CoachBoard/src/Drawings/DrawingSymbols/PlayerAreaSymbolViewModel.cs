using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// Repräsentiert das View-Model für Bereichssymbole.
/// </summary>
public class PlayerAreaSymbolViewModel : DrawingSymbolViewModelBase
{
    private ObservableCollection<SKPoint> centers;
    private ObservableCollection<SKPoint> centerSizes;
    private ObservableCollection<string> playerNumbers;
    private ObservableCollection<string> playerNames;

    /// <summary>
    /// Ruft die Spielermitte ab oder legt diese fest.
    /// </summary>
    public ObservableCollection<SKPoint> Centers
    {
        get => centers;
        set
        {
            // Unhook the old collection first so edits to a replaced list no longer write into the
            // element or raise change events.
            if (centers != null)
                centers.CollectionChanged -= Centers_CollectionChanged;
            centers = value;
            if (centers != null)
                centers.CollectionChanged += Centers_CollectionChanged;
            // The element stores the list as given, so a null value is written through as null.
            Element.SetPoints(nameof(Centers), value);
        }
    }

    /// <summary>
    /// Behandelt das Ereignis, dass sich die Spielermitte geändert hat.
    /// </summary>
    /// <param name="sender">Quelle des Ereignisses.</param>
    /// <param name="e">Ereignisargumente.</param>
    private void Centers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Any add, remove, replace or move writes the whole list back, so the element always holds
        // the current point set.
        Element.SetPoints(nameof(Centers), centers);
        // A null property name tells bindings that every property may have changed, not only
        // Centers.
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Ruft die Größe(n) des Spielerbereiches ab oder legt diese fest.
    /// </summary>
    public ObservableCollection<SKPoint> CenterSizes
    {
        get => centerSizes;
        set
        {
            // Same swap rule as Centers: detach from the old list before attaching to the new one.
            if (centerSizes != null)
                centerSizes.CollectionChanged -= CenterSizes_CollectionChanged;
            centerSizes = value;
            if (centerSizes != null)
                centerSizes.CollectionChanged += CenterSizes_CollectionChanged;
            Element.SetPoints(nameof(CenterSizes), value);
        }
    }

    /// <summary>
    /// Behandelt das Ereignis, dass sich die Größe(n) des Spielerbereiches geändert hat.
    /// </summary>
    /// <param name="sender">Quelle des Ereignisses.</param>
    /// <param name="e">Ereignisargumente.</param>
    private void CenterSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Element.SetPoints(nameof(CenterSizes), centerSizes);
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Ruft die Nummer(n) des Spielers ab oder legt diese fest.
    /// </summary>
    public ObservableCollection<string> PlayerNumbers
    {
        get => playerNumbers;
        set
        {
            // Detach from the previous list so it can no longer push numbers into this element.
            if (playerNumbers != null)
                playerNumbers.CollectionChanged -= PlayerNumbers_CollectionChanged;
            playerNumbers = value;
            if (playerNumbers != null)
                playerNumbers.CollectionChanged += PlayerNumbers_CollectionChanged;
            Element.SetValue(nameof(PlayerNumbers), value);
        }
    }

    /// <summary>
    /// Behandelt das Ereignis, dass sich die Nummer(n) eines Mitspielers geändert haben.
    /// </summary>
    /// <param name="sender">Quelle des Ereignisses.</param>
    /// <param name="e">Ereignisargumente.</param>
    private void PlayerNumbers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Numbers are stored as a plain value, not as points, so they go through SetValue rather
        // than SetPoints.
        Element.SetValue(nameof(PlayerNumbers), playerNumbers);
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Ruft den Namen des Spielers ab oder legt diesen fest.
    /// </summary>
    public ObservableCollection<string> PlayerNames
    {
        get => playerNames;
        set
        {
            // Detach from the previous list so edits to it stop reaching this element.
            if (playerNames != null)
                playerNames.CollectionChanged -= PlayerNames_CollectionChanged;
            playerNames = value;
            if (playerNames != null)
                playerNames.CollectionChanged += PlayerNames_CollectionChanged;
            Element.SetValue(nameof(PlayerNames), value);
        }
    }

    /// <summary>
    /// Behandelt das Ereignis, dass sich Mitspielernamen geändert haben.
    /// </summary>
    /// <param name="sender">Quelle des Ereignisses.</param>
    /// <param name="e">Ereignisargumente.</param>
    private void PlayerNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Element.SetValue(nameof(PlayerNames), playerNames);
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Ruft die Farbe des Symbols ab oder legt diese fest.
    /// </summary>
    public SKColor Color
    {
        get => Element.GetColorOrDefault(nameof(Color));
        set => Element.SetColor(nameof(Color), value);
    }

    /// <summary>
    /// Ruft die Farbe des Symbolhintergrunds ab oder legt diese fest.
    /// </summary>
    public SKColor BackgroundColor
    {
        get => Element.GetColorOrDefault(nameof(BackgroundColor));
        set => Element.SetColor(nameof(BackgroundColor), value);
    }

    /// <summary>
    /// Ruft die Füllfarbe des Symbols ab oder legt diese fest.
    /// </summary>
    public SKColor FillColor
    {
        get => Element.GetColorOrDefault(nameof(FillColor));
        set => Element.SetColor(nameof(FillColor), value);
    }

    /// <summary>
    /// Ruft die Schriftgröße des Symbols ab oder legt diese fest.
    /// </summary>
    public double FontSize
    {
        get => Element.GetValueOrDefault<double>(nameof(FontSize));
        set => Element.SetValue(nameof(FontSize), value);
    }

    /// <summary>
    /// Ruft den Radius des Symbols ab oder legt diesen fest.
    /// </summary>
    public double Radius
    {
        get => Element.GetValueOrDefault<double>(nameof(Radius));
        set => Element.SetValue(nameof(Radius), value);
    }

    /// <summary>
    /// Ruft die Nummer des Spielerbereichs ab oder legt diese fest.
    /// </summary>
    public double Number
    {
        get => Element.GetValueOrDefault<double>(nameof(Number));
        set => Element.SetValue(nameof(Number), value);
    }

    /// <summary>
    /// Ruft das Symboldesign ab oder legt dieses fest.
    /// </summary>
    public string PlayerDesign
    {
        get => Element.GetValueOrDefault<string>(nameof(PlayerDesign));
        set => Element.SetValue(nameof(PlayerDesign), value);
    }

    /// <summary>
    /// Ruft die Pulsationsart ab oder legt diese fest.
    /// </summary>
    public string Pulsate
    {
        get => Element.GetValueOrDefault<string>(nameof(Pulsate));
        set => Element.SetValue(nameof(Pulsate), value);
    }

    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="PlayerAreaSymbolViewModel" />-Klasse.
    /// </summary>
    /// <param name="element">Element, mit dem das View-Model verknüpft werden soll.</param>
    public PlayerAreaSymbolViewModel(DBDrawingElement element)
    {
        // The collection fields stay null until their setters run; nothing here loads them from
        // the element.
        Element = element;
    }
}
