/*
 * Stores a drawing element as a type string, an optional camera keyframe and a property bag keyed
 * by string whose values are kept in primitive forms: points as double[2], colors as byte[4], and
 * point lists as List<double[]>. The typed Set methods turn SkiaSharp and Avalonia values into
 * these forms, and the matching Get methods turn them back, returning defaults when the bag or the
 * key is missing. The three copy paths differ in what they share. CreateCopy and Clone copy the
 * dictionary but share its values, while CreateDeepCopy clones each value through
 * ClonePropertyValue.
 */
using Avalonia;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBDrawingElement
    {
        public string Id { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Not null if this element is a camera keyframe
        /// </summary>
        public DBCameraInfo CameraInfo { get; set; }

        /// <summary>
        /// Values should have one of the shapes the setters write, since ClonePropertyValue rejects
        /// other reference types. If this is set to null, every getter returns its default and
        /// every setter throws ArgumentException.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        public DBDrawingElement()
        {
            // Every new element, including those made by CreateNew and CreateDeepCopy, starts with
            // a fresh GUID string as its Id.
            Id = Guid.NewGuid().ToString();
        }

        public static DBDrawingElement CreateNew()
        {
            return new DBDrawingElement();
        }

        /// <summary>
        /// Creates a memberwise copy of <paramref name="original"/> that keeps its
        /// <see cref="Id"/> and gets its own Properties dictionary; the property
        /// values themselves are shared with the original.
        /// </summary>
        public static DBDrawingElement CreateCopy(DBDrawingElement original)
        {
            var element = CreateNew();

            // MemberwiseClone copies Id, Type and the CameraInfo reference, so the copy and the
            // original share one DBCameraInfo instance.
            var other = original.MemberwiseClone() as DBDrawingElement;
            // The new dictionary lets either side add or remove keys on its own, but an array or
            // list value changed in place shows up in both.
            other.Properties = new Dictionary<string, object>(original.Properties);

            return other;
        }

        public static DBDrawingElement CreateDeepCopy(DBDrawingElement original, bool copyId = false)
        {
            var element = CreateNew();
            // With copyId false the copy keeps the new GUID from CreateNew. With true it takes the
            // original's Id, so both elements then carry the same Id.
            if (copyId)
            {
                element.Id = original.Id;
            }

            element.Type = original.Type;

            if (original.CameraInfo != null)
            {
                // The arguments follow the constructor order (type, distance, height, fieldOfView,
                // tiltAngle, rotation). Swapping height and fieldOfView here would silently
                // exchange them in the copy.
                element.CameraInfo = new DBCameraInfo(original.CameraInfo?.Type ?? 0, original.CameraInfo?.Distance ?? 0, original.CameraInfo?.Height ?? 0, original.CameraInfo?.FieldOfView ?? 0, 
                    original.CameraInfo?.TiltAngle ?? 0, original.CameraInfo?.Rotation ?? 0);
            }

            // Deep-copy each property value based on its runtime type,
            // so the copy's Properties dictionary does not share mutable
            // sub-objects (arrays, lists, observable collections) with
            // the original.
            foreach (var kvp in original.Properties)
            {
                // An unsupported value makes ClonePropertyValue throw NotSupportedException, so
                // the whole deep copy fails and no element is returned.
                element.Properties.Add(kvp.Key, ClonePropertyValue(kvp.Value));
            }

            return element;
        }

        /// <summary>
        /// Deep-copies a single property value based on its runtime type.
        /// Arrays, lists, and observable collections are cloned so the
        /// copy does not share mutable sub-objects with the source;
        /// strings and value types are immutable and returned as-is.
        /// 
        /// Unknown reference types (other than string) throw, because the
        /// default-case branch cannot currently construct a new instance
        /// of an arbitrary Type — silently sharing the reference would
        /// regress the deep-copy guarantee for any type added in the future
        /// without a matching case here or in <see cref="SetValue{T}"/> /
        /// <see cref="SetPoints"/> / <see cref="SetPointVectors"/>.
        /// </summary>
        internal static object ClonePropertyValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case double[] doubles:
                    return (double[])doubles.Clone();
                case byte[] bytes:
                    return (byte[])bytes.Clone();
                case List<double[]> doubleArrays:
                    // Null inner arrays stay null, and every other inner array gets its own clone.
                    return doubleArrays.ConvertAll(a => a != null ? (double[])a.Clone() : null);
                case System.Collections.ObjectModel.ObservableCollection<string> stringCollection:
                    // The new collection holds the same strings but none of the handlers
                    // subscribed to the original.
                    return new System.Collections.ObjectModel.ObservableCollection<string>(stringCollection);
                case string:
                    // Strings are immutable — safe to reference-share.
                    return value;
                default:
                    if (value.GetType().IsValueType)
                    {
                        // Value types (e.g. double, int, bool) are copied by value in C#.
                        return value;
                    }

                    throw new NotSupportedException(
                        $"No deep-copy strategy for property type {value.GetType()}.");
            }
        }

        /// <summary>
        /// Like CreateCopy, but the copy gets a fresh Id; the CameraInfo reference and the property
        /// values are still shared.
        /// </summary>
        public object Clone()
        {
            var other = MemberwiseClone() as DBDrawingElement;
            other.Id = Guid.NewGuid().ToString();
            other.Properties = new Dictionary<string, object>(Properties);
            return other;
        }

        public T GetValueOrDefault<T>(string name)
        {
            if (Properties == null)
            {
                return default(T);
            }

            object ret;
            if (Properties.TryGetValue(name, out ret) == false)
            {
                return default(T);
            }

            // The cast unboxes exactly, so a stored double read as GetValueOrDefault<float> throws
            // InvalidCastException. A missing key gives default(T), such as null for reference
            // types or 0 for int.
            return (T)ret;
        }

        public IEnumerable<SKPoint> GetPointsOrDefaults(string name)
        {
            if (Properties == null)
            {
                return Array.Empty<SKPoint>();
            }

            if (Properties.TryGetValue(name, out var ret) == false)
            {
                return Array.Empty<SKPoint>();
            }

            // Each inner array supplies only its first two entries, so a list written by
            // SetPointVectors can also be read as plain points. Any other stored type throws
            // InvalidCastException.
            var list = (List<double[]>)ret;
            return list.ConvertAll(a => new SKPoint((float)a[0], (float)a[1]));
        }

        public IEnumerable<Tuple<SKPoint, Vector>> GetPointVectorsOrDefaults(string name)
        {
            if (Properties == null)
            {
                // Unlike GetPointsOrDefaults, a missing bag or key gives null rather than an empty
                // sequence, so callers must check for null.
                return null;
            }

            if (Properties.TryGetValue(name, out var ret) == false)
            {
                return null;
            }

            var list = (List<double[]>)ret;
            // Each entry needs four values {x, y, vx, vy}, as SetPointVectors writes them; a
            // double[2] written by SetPoints throws IndexOutOfRangeException here.
            return list.ConvertAll(a => new Tuple<SKPoint, Vector>(new SKPoint((float)a[0], (float)a[1]),
                        new Vector(a[2], a[3])));
        }

        public SKPoint GetPointOrDefault(string name)
        {
            if (Properties == null)
            {
                return default(SKPoint);
            }

            object ret;
            if (Properties.TryGetValue(name, out ret) == false)
            {
                return default(SKPoint);
            }

            // Reads the double[2] written by SetPoint. A stored (1.5, 2.25) comes back as
            // SKPoint(1.5f, 2.25f), narrowing back to float.
            var coords = (double[])ret;
            return new SKPoint((float)coords[0], (float)coords[1]);
        }


        public SKColor GetColorOrDefault(string name)
        {
            if (Properties == null)
            {
                return default(SKColor);
            }

            object ret;
            if (Properties.TryGetValue(name, out ret) == false)
            {
                return default(SKColor);
            }

            var argb = (byte[])ret;
            // The array is stored alpha first ({A, R, G, B}), but SKColor takes red, green, blue,
            // then alpha, hence indices 1, 2, 3 and then 0. For example, {255, 16, 32, 48} gives
            // opaque RGB(16, 32, 48).
            return new SKColor(argb[1], argb[2], argb[3], argb[0]);
        }

        /// <summary>
        /// A call with no type argument binds to this double overload. A missing bag or key gives
        /// 0, and a stored non-double, such as a boxed int, throws InvalidCastException.
        /// </summary>
        public double GetValueOrDefault(string name)
        {
            if (Properties == null)
            {
                return 0;
            }

            object ret;
            if (Properties.TryGetValue(name, out ret) == false)
            {
                return 0;
            }

            return (double)ret;
        }

        /// <summary>
        /// Stores the value as given, with no conversion or copy, and overwrites an existing key. A
        /// type that ClonePropertyValue does not handle makes later deep copies throw.
        /// </summary>
        public void SetValue<T>(string name, T value)
        {
            if (Properties == null)
            {
                throw new ArgumentException("Element properties cannot be null.");
            }

            if (Properties.ContainsKey(name))
            {
                Properties[name] = value;
            }
            else
            {
                Properties.Add(name, value);
            }
        }

        public void SetPoint(string name, SKPoint value)
        {
            if (Properties == null)
            {
                throw new ArgumentException("Element properties cannot be null.");
            }

            if (Properties.ContainsKey(name))
            {
                // SKPoint's float X and Y are widened into a fresh double[2], so the stored array
                // never shares state with the caller.
                Properties[name] = new double[2] { value.X, value.Y };
            }
            else
            {
                Properties.Add(name, new double[2] { value.X, value.Y });
            }
        }

        public void SetColor(string name, SKColor value)
        {
            if (Properties == null)
            {
                throw new ArgumentException("Element properties cannot be null.");
            }

            if (Properties.ContainsKey(name))
            {
                // Alpha comes first, which is the layout GetColorOrDefault reads back.
                Properties[name] = new byte[4] { value.Alpha, value.Red, value.Green, value.Blue };
            }
            else
            {
                Properties.Add(name, (new byte[4] { value.Alpha, value.Red, value.Green, value.Blue }));
            }
        }

        public void SetPoints(string name, IEnumerable<SKPoint> points)
        {
            if (Properties == null)
            {
                throw new ArgumentException("Element properties cannot be null.");
            }

            // A null sequence stores an empty list rather than removing the key, so
            // GetPointsOrDefaults then returns an empty result.
            var pointsList = new List<double[]>();
            if (points != null)
            {
                foreach (var point in points)
                {
                    pointsList.Add(new double[2] { point.X, point.Y });
                }
            }

            if (Properties.ContainsKey(name))
            {
                Properties[name] = pointsList;
            }
            else
            {
                Properties.Add(name, pointsList);
            }
        }

        public void SetPointVectors(string name, IEnumerable<Tuple<SKPoint, Vector>> pointVectors)
        {
            if (Properties == null)
            {
                throw new ArgumentException("Element properties cannot be null.");
            }

            var pointVectorsList = new List<double[]>();
            if (pointVectors != null)
            {
                foreach (var tuple in pointVectors)
                {
                    // Each tuple is flattened to {point.X, point.Y, vector.X, vector.Y}, the
                    // four-slot layout that GetPointVectorsOrDefaults reads.
                    pointVectorsList.Add(new double[4] { tuple.Item1.X, tuple.Item1.Y, tuple.Item2.X, tuple.Item2.Y });
                }
            }

            if (Properties.ContainsKey(name))
            {
                Properties[name] = pointVectorsList;
            }
            else
            {
                Properties.Add(name, pointVectorsList);
            }
        }
    }
}
