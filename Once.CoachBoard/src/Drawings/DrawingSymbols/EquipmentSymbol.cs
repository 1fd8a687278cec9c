/*
 * Draws a piece of sports equipment as a bitmap icon that is loaded from embedded resources by
 * equipment name and rotated by Rotation. The equipment name is read from the view model when one
 * is set, otherwise from a local field. Changing the name drops the cached icon and reclassifies
 * the symbol as either a ball or other equipment. Draw stores the inverse canvas matrix and builds
 * a circular outline, and hit testing uses that outline's bounding square mapped back through the
 * matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class EquipmentSymbol : DrawingSymbol, IDrawingSymbol
    {
        public const string Stringdef = "EquipmentSymbol";

        private SKBitmap? icon;

        public double Radius
        {
            get => ((float)AbsoluteSize.X) / 2f;
            set => Size = new SKPoint((float)value * 2f, Size.Y);
        }
        public override float Width
        {
            get
            {
                return (float)(Radius * 2f);
            }
        }
        public override float Height
        {
            get
            {
                // The height is stretched by the canvas aspect ratio. For example, a width of 60
                // on a 1600 by 900 canvas gives a height of about 106.7.
                return (float)(Radius * 2f * CanvasSize.X / CanvasSize.Y);
            }
        }

        public SKPoint TransformationPosition
        {
            get
            {
                // This value depends on the TransformationMatrix set by the most recent Draw.
                return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
            }
        }

        private EquipmentSymbolViewModel GetViewModel() => (EquipmentSymbolViewModel)ViewModel;

        private string equipmentName = string.Empty;

        public string EquipmentName
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().EquipmentName;
                }
                return equipmentName;
            }
            set
            {
                // The comparison must run before assigning the new value, since it reads the old
                // name. A real change clears the icon so that Draw loads the new bitmap.
                if (!string.Equals(EquipmentName, value, StringComparison.Ordinal))
                {
                    icon = null;
                }

                if (ViewModel != null)
                {
                    GetViewModel().EquipmentName = value;
                }
                equipmentName = value;
                UpdateBallFlags(value);
            }
        }

        /// <summary>
        /// An empty name clears both flags. A non-empty name sets exactly one of them, depending on
        /// whether it is in the ball list.
        /// </summary>
        private void UpdateBallFlags(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                IsBallSymbol = false;
                IsEquipmentSymbol = false;
                return;
            }

            if (IsBallEquipmentName(name))
            {
                IsBallSymbol = true;
                IsEquipmentSymbol = false;
                return;
            }

            IsBallSymbol = false;
            IsEquipmentSymbol = true;
        }

        private List<SKPath> OutlinePath = new();
        public EquipmentSymbol(DrawingSymbolViewModelBase? viewModel = null)
        {
            RequiresMatrixTransform = false;
            Radius = 0.03;
            if (viewModel == null)
            {
                viewModel = CreateDrawingElementViewModel(new DBDrawingElement
                {
                    Type = Stringdef
                });
            }
            SetViewModel(viewModel);
            // Called directly here because loading a stored name through the view model never runs
            // the EquipmentName setter.
            UpdateBallFlags(EquipmentName);
            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against icon resource names. A null name reaches
        /// the default branch and returns false.
        /// </summary>
        public static bool IsBallEquipmentName(string equipmentName)
        {
            switch (equipmentName)
            {
                case "soccerBall-black":
                case "soccerBall-blue":
                case "basketball_ball":
                case "soccerBall-red":
                case "volleyballBall":
                case "handball_ball2":
                case "tennisBall":
                case "rugby-ball":
                case "hockeyBall":
                case "handball_ball":
                case "hockey-pack2":
                case "american_fotball_ball":
                    return true;
                default:
                    return false;
            }
        }
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            SKPoint absolutePoint = ConvertToAbsolutePoint(point);

            var OutlinePath = (this.OutlinePath != null && this.OutlinePath.Count > 0) ? this.OutlinePath[0] : null;
            if (OutlinePath == null)
            {
                return false;
            }
            // Because the outline is a circle, its Bounds form a square, so points in the corners
            // outside the circle also count as hits.
            SKRect bounds = OutlinePath.Bounds;
            // The outline was built in coordinates mapped by TransformationMatrix, so its inverse
            // brings the bounds back to absolute coordinates. A matrix that cannot be inverted
            // means no hit.
            if (TransformationMatrix.TryInvert(out SKMatrix inverted))
            {
                return inverted.MapRect(bounds).Contains(absolutePoint);
            }
            return false;
        }


        void CreateOutline()
        {
            // The radius is half the absolute width, centred on the mapped position.
            float radius = ((float)AbsoluteSize.X) / 2;
            var path = new SKPath();
            path.AddCircle(TransformationPosition.X, TransformationPosition.Y, radius);

            SKPath rectPath = new SKPath();
            rectPath.AddPath(path, 0, 0);
            OutlinePath = new List<SKPath>() { rectPath };
        }

        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }

        public override void Draw(SKCanvas canvas)
        {

            TransformationMatrix = canvas.TotalMatrix.Invert();

            // The icon is loaded lazily and cached. The EquipmentName setter sets it back to null
            // when the name changes.
            if (icon == null)
            {
                icon = BitmapExtensions.LoadBitmapResource(GetType(), "Once.CoachBoard.UI.Resources.Views.Images", $"{this.EquipmentName}.png");
            }
            if (icon == null)
            {
                // When no resource matches the name, nothing is drawn and the outline is not
                // rebuilt, so hit testing keeps using the previous outline or none at all.
                return;
            }
            SKPaint paint = new SKPaint()
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High
            };
            CreateOutline();
            // Rotate bitmap around its center
            var matrix = SKMatrix.CreateRotation(
                (float)(Rotation * Math.PI / 180),
                icon.Width / 2,
                icon.Height / 2
            );
            using var rotatedBitmap = new SKBitmap(icon.Width, icon.Height);

            using (SKCanvas c = new SKCanvas(rotatedBitmap))
            {
                c.Clear(SKColors.Transparent);
                c.Concat(ref matrix);
                c.DrawBitmap(icon, 0, 0);
            }
            // The rotated icon is scaled into a rectangle of the absolute size, centred on the
            // mapped position.
            canvas.DrawBitmap(rotatedBitmap, SKRect.Create(TransformationPosition.X - (float)AbsoluteSize.X / 2f, TransformationPosition.Y - (float)AbsoluteSize.Y / 2f, (float)AbsoluteSize.X, (float)AbsoluteSize.Y), paint);
        }
    }
}
