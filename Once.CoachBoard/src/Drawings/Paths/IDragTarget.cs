/*
 * Describes a draggable item: its database element, canvas position and whether it supports an
 * entry path.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.Paths;

public interface IDragTarget
{
    DBDrawingElement Element { get; }
    SKPoint Position { get; set; }
    bool SupportsEntryPath { get; }

    void SyncFromElement();
}
