/*
 * Stores the equipment name under the "EquipmentName" key of the database element. The symbol uses
 * this name to choose its icon resource and its ball flag.
 */
using System.Collections.Generic;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class EquipmentSymbolViewModel : DrawingSymbolViewModelBase
    {
        public string EquipmentName
        {
            get { return Element.GetValueOrDefault<string>(nameof(EquipmentName)); }
            set => Element.SetValue(nameof(EquipmentName), value);
        }
        public EquipmentSymbolViewModel(DBDrawingElement element)
        {
            this.Element = element;
        }
    }
}
