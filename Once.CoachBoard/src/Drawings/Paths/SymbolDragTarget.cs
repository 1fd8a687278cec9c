/*
 * Adapts a drawing symbol to the drag transaction. It exposes the symbol's element and position,
 * decides whether the symbol may carry a curved entry path, and copies stored geometry back onto
 * the symbol's view model. The copy uses reflection: it matches each property key to a view-model
 * property of the same name.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

public sealed class SymbolDragTarget : IDragTarget
{
    private static readonly string[] PointKeys = new[] { "Position", "Size", "StartPoint", "EndPoint", "CenterPoint" };
    private static readonly string[] PointListKeys = new[] { "Centers", "CenterSizes", "Points" };
    private readonly DrawingSymbol _symbol;

    public SymbolDragTarget(DrawingSymbol symbol)
    {
        _symbol = symbol;
    }

    public DrawingSymbol Symbol => _symbol;
    public DBDrawingElement Element => _symbol?.Element;

    public SKPoint Position
    {
        get => _symbol.Position;
        // The symbol is moved through UpdatePosition first, and then Position is assigned the same
        // value.
        set
        {
            _symbol.UpdatePosition(value);
            _symbol.Position = value;
        }
    }

    /// <summary>
    /// False for every symbol while the curved-movement switch is off.
    /// </summary>
    public bool SupportsEntryPath =>
        MovementPathFeature.CurvedMovementEnabled && SupportsEntryPathFor(_symbol);

    /// <summary>
    /// Only players, equipment, balls and text symbols carry an EntryPath.
    /// </summary>
    public static bool SupportsEntryPathFor(DrawingSymbol symbol)
    {
        if (symbol?.Element == null)
        {
            return false;
        }
        // Formations and player areas never carry an entry path.
        if (symbol is Drawings.DrawingSymbols.PlayerFormationSymbol || symbol is Drawings.DrawingSymbols.PlayerAreaSymbol)
        {
            return false;
        }
        if (symbol.IsLineSymbol || symbol.IsPlayerAreaSymbol)
        {
            return false;
        }
        return symbol.IsPlayerSymbol
            || symbol.IsEquipmentSymbol
            || symbol.IsBallSymbol
            || symbol is Drawings.DrawingSymbols.TextBaseSymbol;
    }

    public void SyncFromElement()
    {
        SyncViewModelFromElement(Element, _symbol?.ViewModel);
    }

    /// <summary>
    /// Copies the element's stored geometry onto the view model so the symbol redraws.
    /// </summary>
    public static void SyncViewModelFromElement(DBDrawingElement element, object viewModel)
    {
        // Point keys are written only to writable SKPoint properties, and a key missing from the
        // element leaves the view-model value unchanged. List keys apply only where the view model
        // exposes an ObservableCollection<SKPoint>; a list key missing from the element empties
        // that collection.
        if (element?.Properties == null || viewModel == null)
        {
            return;
        }
        foreach (var key in PointKeys)
        {
            if (!element.Properties.ContainsKey(key))
            {
                continue;
            }
            var property = viewModel.GetType().GetProperty(key);
            if (property == null || !property.CanWrite || property.PropertyType != typeof(SKPoint))
            {
                continue;
            }
            property.SetValue(viewModel, element.GetPointOrDefault(key));
        }
        foreach (var key in PointListKeys)
        {
            var property = viewModel.GetType().GetProperty(key);
            if (!(property?.GetValue(viewModel) is ObservableCollection<SKPoint> collection))
            {
                continue;
            }
            if (element.Properties.ContainsKey(key))
            {
                // Mutate in place rather than swapping the collection out, so anything bound to
                // the collection keeps seeing the changes.
                RefillInPlace(collection, new System.Collections.Generic.List<SKPoint>(element.GetPointsOrDefaults(key)));
            }
            else if (collection.Count > 0)
            {
                collection.Clear();
            }
        }
    }

    /// <summary>
    /// When the counts match, only the indices that differ are replaced. For example, restoring
    /// three points where only the second changed causes one replacement. When the counts differ,
    /// the collection is cleared and refilled.
    /// </summary>
    private static void RefillInPlace(ObservableCollection<SKPoint> collection, System.Collections.Generic.List<SKPoint> restored)
    {
        if (restored.Count == 0)
        {
            if (collection.Count > 0)
            {
                collection.Clear();
            }
            return;
        }
        if (collection.Count == restored.Count)
        {
            for (int i = 0; i < restored.Count; i++)
            {
                if (collection[i] != restored[i])
                {
                    collection[i] = restored[i];
                }
            }
            return;
        }
        collection.Clear();
        foreach (var point in restored)
        {
            collection.Add(point);
        }
    }
}
