using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Once.VideoAnalyser.Drawings.DrawingSymbols.Animation;

namespace Once.VideoAnalyser.Drawings.DrawingSymbols
{
    /// <summary>
    /// Holds a time-sorted list of key frames and draws them as a faded polyline for a given
    /// moment.
    /// </summary>
    public class TraveledPathEffect
    {
        /// <summary>
        /// Main class for drawing a traveled path
        /// </summary>


        // A function to transform a lat lon point into a screen location
        // the inputs are lat, lon and time.
        // the outputs are the x y in the return value of type (double, double)
        // and a bool is true of the point is visible on the screen.
        private Func <(double,double), double, bool, ((double, double ),bool)> GetTransformMapPoint;

        private List<KeyFrame> localKeyFrameList;
        private double PathHistoryLength = 2.0;
        /// <summary>
        /// A negative value ends the drawn path before the current time.
        /// </summary>
        private double FutureLength = -0.3;

        private SKColor PathColor = SKColors.Orange;

        // define two values for fade in and out length for the tail
        private double FadeOutDistance = 1.0;
        private double FadeInDistance = 0.3;

        private double TimeMargin = 0.1;


        public TraveledPathEffect(Func<(double, double), double, bool, ((double,double), bool)> getTransformMapPoint)
        {
        
            GetTransformMapPoint = getTransformMapPoint;
        }

        public TraveledPathEffect(Func<(double, double), double, bool, ((double, double), bool)> getTransformMapPoint, SKColor pathColor, double pathHistoryLength, double futureLength)
            {
                GetTransformMapPoint = getTransformMapPoint;
                PathColor = pathColor;
                PathHistoryLength = pathHistoryLength;
                FutureLength = futureLength;
            }
            public void LoadKeyFrameData(List<KeyFrame> keyFrame)
        {
            // Without a transform, any previously loaded list is kept unchanged.
            if (GetTransformMapPoint == null)
                return;
            if (localKeyFrameList == null)
                localKeyFrameList = new List<KeyFrame>();
            else
                localKeyFrameList.Clear();
            ConvertKeyFramePointsToTerrainPoints(keyFrame);
            // Keeps key frames in ascending time so that the break in DrawPath is valid.
            localKeyFrameList.Sort((kf1, kf2) => kf1.Time.CompareTo(kf2.Time));

        }

        private void ConvertKeyFramePointsToTerrainPoints(List<KeyFrame> inputKeyFrameList)
        {

            foreach (KeyFrame keyFrame in inputKeyFrameList)
            {
                var newKeyFrame = new KeyFrame();
                newKeyFrame.Time = keyFrame.Time;

                var latLon = (keyFrame.Position.X, (double)keyFrame.Position.Y);
                // Loading calls the transform with false. The result is stored in Position and
                // later fed back with true in GetVideoPoints.
                var LatLonResult = GetTransformMapPoint(latLon, keyFrame.Time, false);
                // Key frames that the transform marks as not visible are dropped and never drawn.
                if (LatLonResult.Item2)
                {
                    // The point is in the current video so can be considered in the map.
                    var screenPosition = LatLonResult.Item1;

                    // the terrain position needs to be normalised and this is what the GetVideoPoints does.
                    newKeyFrame.Position = new SKPoint((float)screenPosition.Item1, (float)screenPosition.Item2);

                    localKeyFrameList.Add(newKeyFrame);
                }
            }
        }


        public void DrawPath(SKCanvas canvas, SKPoint CanvasSize, double Time)
        {
            var keyFrames = GetVideoPoints(Time, CanvasSize);
            // With no visible points, nothing is drawn and the canvas state is left untouched.
            if (keyFrames.Count <= 0)
                return;

            // 1. Save the current matrix context
            canvas.Save();

            // 2. Set the identity matrix.

            canvas.SetMatrix(SKMatrix.Identity);

            // 3.Perform your operations
            var paint = new SKPaint() { Color = PathColor, Style = SKPaintStyle.Stroke, StrokeWidth = 5.0f, IsAntialias = true, StrokeCap = SKStrokeCap.Round };
            // The first segment starts at the last key frame before the drawn window (or the
            // first one), so no stray line runs back to older key frames.
            var previousPoint = keyFrames[0].Position;

            var segmentColor = PathColor;
            double alpha = 1.0;
            for (int i=0;i<keyFrames.Count;i++)
            {
                if (keyFrames[i].Time < Time - PathHistoryLength - FadeOutDistance)
                {
                    previousPoint = keyFrames[i].Position;
                    continue;
                }
                // Relies on the ascending time order from LoadKeyFrameData; once one point is past
                // the future limit, all later points are too.
                if (keyFrames[i].Time > Time + FutureLength + FadeInDistance)
                    break;
                // Points at indices divisible by 3 are dropped, so each line joins the last drawn
                // point to the next kept one.
                if (i % 3 == 0)
                    continue;
                segmentColor = PathColor;
                alpha = 1.0;
                // The fade-out ramp runs from zero at Time - PathHistoryLength - FadeOutDistance.
                // With the defaults and Time = 10, a point at 7.5 gets alpha 0.5.
                if (keyFrames[i].Time > Time - PathHistoryLength - FadeOutDistance - TimeMargin && keyFrames[i].Time <= Time - PathHistoryLength - TimeMargin)
                    alpha = (keyFrames[i].Time - (Time - PathHistoryLength - FadeOutDistance)) / FadeOutDistance;
                else if (keyFrames[i].Time > Time + FutureLength + TimeMargin && keyFrames[i].Time <= Time + FutureLength + FadeInDistance + TimeMargin)
                    alpha = 1.0 - (keyFrames[i].Time - (Time + FutureLength)) / FadeInDistance;
                // Scales the configured colour's own alpha, so a semi-transparent PathColor stays
                // proportionally fainter.
                segmentColor = (segmentColor.WithAlpha((byte)(segmentColor.Alpha * alpha)));
                paint.Color = segmentColor;
                
                canvas.DrawLine(previousPoint, keyFrames[i].Position, paint);
                previousPoint = keyFrames[i].Position;
            }
            

            // 4.Restore the saved matrix context
            canvas.Restore();
        }


        private List<KeyFrame> GetVideoPoints(double time, SKPoint CanvasSize)
        {
            List<KeyFrame> result = new List<KeyFrame>();
            if (localKeyFrameList == null)
                return result;
            foreach (KeyFrame keyFrame in localKeyFrameList)
            {
                var latLon = (keyFrame.Position.X, (double)keyFrame.Position.Y);
                var LatLonResult = GetTransformMapPoint(latLon, time, true);
                if (LatLonResult.Item2)
                {
                    // The point is in the current video so can be considered in the map.
                    var screenPosition = LatLonResult.Item1;

                    // the terrain position needs to be normalised and this is what the GetVideoPoints does.
                    KeyFrame keyFrame1 = new KeyFrame();
                    keyFrame1.Time = keyFrame.Time;
                    // The transform's output is scaled by the canvas size. For example, 0.5 on a
                    // width of 1920 becomes x = 960.
                    keyFrame1.Position = new SKPoint((float)screenPosition.Item1*CanvasSize.X, (float)screenPosition.Item2*CanvasSize.Y);
                    result.Add(keyFrame1);
                }
            }
            return result;

            
        }

    }
}
