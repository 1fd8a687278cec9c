/*
 * Keeps a formation's data in a DBDrawingElement: scalar properties read and write element entries
 * directly and hold no state of their own, while the four observable collections are also kept in
 * fields. Each collection setter moves the change handler from the old collection to the new one,
 * so only the current list writes back. Any add, remove or replace in a list rewrites the whole
 * list to the element and raises a property change with a null name.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SkiaSharp;
using System.Collections.Specialized;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
   public class PlayerFormationSymbolViewModel : DrawingSymbolViewModelBase
   {
      ObservableCollection<SKPoint> centers;
      public ObservableCollection<SKPoint> Centers {
         get { return centers; }
         set
         {
            // Unhooking first keeps a replaced collection from still writing into the element; a
            // null value is stored as is and leaves no handler attached.
            if (centers != null)
            {
               centers.CollectionChanged -= Centers_CollectionChanged;
            }
            centers = value;
            if (centers != null)
            {
               centers.CollectionChanged += Centers_CollectionChanged;
            }
            // The list is written on every assignment, so a new collection is persisted at once,
            // before any item in it changes.
            Element.SetPoints("Centers", value);
         }
      }

      private void Centers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         Element.SetPoints("Centers", centers);
         // A null property name tells listeners that any property may have changed, so bound views
         // refresh everything.
         OnPropertyChanged(null);
      }

      ObservableCollection<SKPoint> centerSizes;
      public ObservableCollection<SKPoint> CenterSizes {
         get { return centerSizes; }
         set
         {
            if (centerSizes != null)
            {
               centerSizes.CollectionChanged -= CenterSizes_CollectionChanged;
            }
            centerSizes = value;
            if (centerSizes != null)
            {
               centerSizes.CollectionChanged += CenterSizes_CollectionChanged;
            }
            Element.SetPoints("CenterSizes", value);
         }
      }
      private void CenterSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         Element.SetPoints("CenterSizes", centerSizes);
         OnPropertyChanged(null);
      }

      ObservableCollection<string> playerNumbers;
      public ObservableCollection<string> PlayerNumbers {
         get { return playerNumbers; }
         set
         {
            if (playerNumbers != null)
            {
               playerNumbers.CollectionChanged -= PlayerNumbers_CollectionChanged;
            }
            playerNumbers = value;
            if (playerNumbers != null)
            {
               playerNumbers.CollectionChanged += PlayerNumbers_CollectionChanged;
            }
            Element.SetValue("PlayerNumbers", value);
         }
      }
      private void PlayerNumbers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         Element.SetValue("PlayerNumbers", playerNumbers);
         OnPropertyChanged(null);
      }

      ObservableCollection<string> playerNames;
      public ObservableCollection<string> PlayerNames {
         get { return playerNames; }
         set
         {
            if (playerNames != null)
            {
               playerNames.CollectionChanged -= PlayerNames_CollectionChanged;
            }
            playerNames = value;
            if (playerNames != null)
            {
               playerNames.CollectionChanged += PlayerNames_CollectionChanged;
            }
            Element.SetValue("PlayerNames", value);
         }
      }
      private void PlayerNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         Element.SetValue("PlayerNames", playerNames);
         OnPropertyChanged(null);
      }
      public SKColor Color {
         // These values live only in the element; a missing key yields the element's default,
         // which the formation symbol's constructor treats as unset for font size 0 and for null
         // strings.
         get { return Element.GetColorOrDefault("Color"); }
         set { Element.SetColor("Color", value); }
      }
      public SKColor BackgroundColor {
         get { return Element.GetColorOrDefault("BackgroundColor"); }
         set { Element.SetColor("BackgroundColor", value); }
      }
      public SKColor FillColor {
         get { return Element.GetColorOrDefault("FillColor"); }
         set { Element.SetColor("FillColor", value); }
      }

      public double FontSize {
         get { return Element.GetValueOrDefault<double>("FontSize"); }
         set { Element.SetValue<double>("FontSize", value); }
      }
      public double Radius {
         get { return Element.GetValueOrDefault<double>("Radius"); }
         set { Element.SetValue<double>("Radius", value); }
      }
      public double Number {
         get { return Element.GetValueOrDefault<double>("Number"); }
         set { Element.SetValue<double>("Number", value); }
      }
      public string PlayerDesign {
         get { return Element.GetValueOrDefault<string>("PlayerDesign"); }
         set { Element.SetValue<string>("PlayerDesign", value); }
      }
      public string Pulsate {
         get { return Element.GetValueOrDefault<string>("Pulsate"); }
         set { Element.SetValue<string>("Pulsate", value); }
      }
      /// <summary>
      /// The element must be set before any property is touched, since every accessor goes through
      /// it; the collection fields stay null until assigned.
      /// </summary>
      public PlayerFormationSymbolViewModel(DBDrawingElement element)
      {
         Element = element;
      }


   }
}
