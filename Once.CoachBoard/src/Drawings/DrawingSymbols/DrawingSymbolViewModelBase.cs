using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Shared view model that reads and writes a symbol's state through the stored drawing element,
    /// so every change lands in the persisted data.
    /// </summary>
    public class DrawingSymbolViewModelBase : INotifyPropertyChanged
    {
        public DBDrawingElement Element { get; set; }

        public int Index { get; set; }

        public double Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Reads 0 when there is no element or camera info; a set is then dropped without a change
        /// notification.
        /// </summary>
        public virtual double Rotation
        {
            get => Element?.CameraInfo?.Rotation ?? 0;
            set
            {
                if (Element?.CameraInfo != null)
                {
                    Element.CameraInfo.Rotation = value;
                    OnPropertyChanged(nameof(Rotation));
                }
            }
        }

        public virtual List<DrawingSymbolProperty> Properties { get; set; }

        /// <summary>
        /// Element must be set before this or the other stored members are used.
        /// </summary>
        public SKPoint Position
        {
            get => Element.GetPointOrDefault(nameof(Position));
            // NaN or infinite coordinates are ignored so they never reach the stored element.
            set
            {
                if (!float.IsFinite(value.X) || !float.IsFinite(value.Y))
                {
                    return;
                }

                Element.SetPoint(nameof(Position), value);
            }
        }
        public SKPoint Size
        {
            get => Element.GetPointOrDefault(nameof(Size));
            set
            {
                if (!float.IsFinite(value.X) || !float.IsFinite(value.Y))
                {
                    return;
                }

                Element.SetPoint(nameof(Size), value);
                OnPropertyChanged(nameof(Size));
            }
        }

        public double Layer
        {
            get => Element.GetValueOrDefault(nameof(Layer));
            set { Element.SetValue(nameof(Layer), value); OnPropertyChanged(nameof(Layer)); }
        }

        /// <summary>
        /// Stored under the key "Color", the same key the ellipse and freehand view models use, so
        /// both members read and write one value.
        /// </summary>
        public SKColor SymbolColor
        {
            get => Element.GetColorOrDefault("Color");
            set { Element.SetColor("Color", value); OnPropertyChanged(nameof(SymbolColor)); }
        }

        /// <summary>
        /// Shares the "FillColor" key with EllipseSymbolViewModel.FillColor.
        /// </summary>
        public SKColor SymbolFillColor
        {
            get => Element.GetColorOrDefault("FillColor");
            set { Element.SetColor("FillColor", value); OnPropertyChanged(nameof(SymbolFillColor)); }
        }

        /// <summary>
        /// Returns the database element that contains the serialized UI model.
        /// </summary>
        public DBDrawingElement GetDBDrawingElement()
        {
            return Element;
        }

        /// <summary>
        /// Sets a drawing model property value in the database element.
        /// </summary>
        /// <param name="propertyName">Property name stored in database.</param>
        /// <param name="propertyValue">Property value.</param>
        public void DBSetProperty(string propertyName, object propertyValue)
        {
            Element.SetValue(propertyName, propertyValue);
        }

        /// <summary>
        /// Gets a drawing model property value from the database element.
        /// </summary>
        /// <typeparam name="T">Expected value type.</typeparam>
        /// <param name="propertyName">Property name stored in database.</param>
        /// <returns>Property value or default.</returns>
        public T DBGetProperty<T>(string propertyName)
        {
            return Element.GetValueOrDefault<T>(propertyName);
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new

            PropertyChangedEventArgs(name)
);
        }

        /// <summary>
        /// Sets the value of a property in the view model.
        /// </summary>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="value">The new value of the property.</param>
        public void SetProperty(string propertyName, object value)
        {
            var property = this.GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(this, value);
                OnPropertyChanged(propertyName);

            }
        }

        /// <summary>
        /// Gets the value of a property in the view model.
        /// </summary>
        /// <param name="propertyName">The name of the property to get.</param>
        /// <returns>The value of the property.</returns>
        public DrawingSymbolProperty GetProperty(string propertyName)
        {
            return Properties.FirstOrDefault(x => x.Name == propertyName);
        }


    }
}
