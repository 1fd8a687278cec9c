/*
 * Keeps a list of point mappers keyed by time and maps a 2D point at any requested time, either
 * forward or inverse. MapPoint uses the mapper at the exact time if one exists. Otherwise it
 * blends the two neighbouring mappers when their times are at most 2.25 apart, or falls back to
 * the nearest mapper within 1.5. Every result is checked by HomographyValidation, and a failed
 * check yields ((0, 0), false). The list round-trips through JSON as time and mapper-string pairs,
 * and Deserialize keeps only entries that SimpleHomographyPointMapper accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Once.VideoAnalyser.AI
{

    public class TemporalPointMapper
    {
        /// <summary>
        /// Pairs of (mapper, time). Add and RemoveAtTime re-sort this ascending by time, which the
        /// neighbour scan in MapPoint relies on.
        /// </summary>
        private readonly List<(PointMapper, double)> MapList = new List<(PointMapper, double)>();
        /// <summary>
        /// Largest gap between the requested time and the nearest keyed time that MapPoint's
        /// fallback will still accept.
        /// </summary>
        private const double T_DIFF_MAX = 1.5; // Time difference threshold

        public ((double, double), bool) TransformPoint((double, double) p, double t)
        {
            return MapPoint(p, t);
        }
        public ((double,double),bool) GetTransformMapPoint((double,double) p,double t, bool inverse)
        {
            return MapPoint(p, t,inverse);
        }


        public ((double, double), bool) InverseTransformPoint((double, double) p, double t)
        {
            return MapPoint(p, t, true);
        }
        /// <summary>
        /// Times are matched with exact double equality, so 1.0 and 1.0000001 create two separate
        /// entries. A matching entry is replaced in place; otherwise the pair is appended, and the
        /// list is re-sorted either way.
        /// </summary>
        public void Add(PointMapper map, double t)
        {
            bool existing = false;
            for (int i = 0; i < this.MapList.Count; i++)
            {
                if (this.MapList[i].Item2 == t)
                {
                    this.MapList[i] = (map, t);
                    existing = true;
                }
            }
            if (!existing)
            {
                this.MapList.Add((map, t));
            }
            this.MapList.Sort((x, y) => x.Item2.CompareTo(y.Item2));
        }

        /// <summary>
        /// With considerInterpolated, this probes five points around the middle of the unit square
        /// through the full MapPoint logic. It returns true if any of them maps to a usable result,
        /// so times covered only by interpolation or the nearest fallback also count.
        /// </summary>
        public bool ExistsAtTime(double t, bool considerInterpolated = false)
        {
            if (considerInterpolated)
            {
                foreach (var p in new[] { (0.50, 0.50), (0.25, 0.50), (0.75, 0.50), (0.50, 0.25), (0.50, 0.75) })
                {
                    if (this.TransformPoint(p, t).Item2)
                    {
                        return true;
                    }
                }
                return false;
            }
            for (int i = 0; i < this.MapList.Count; i++)
            {
                if (this.MapList[i].Item2 == t)
                {
                    return true;
                }
            }
            return false;
        }

     

        public IEnumerable<(double,double,double,double)> GetPairedPoints(double t)
        {
            if (this.MapList.Count == 0)
            {
                return new (double,double,double,double)[0];
            }
            // Picks the index of the entry closest in time. OrderBy is stable, so on a tie the
            // earlier (smaller) time wins.
            var minT = Enumerable.Range(0, this.MapList.Count).OrderBy((i) => Math.Abs(this.MapList[i].Item2 - t)).First();
            if (this.MapList[minT].Item2 == t)
            {
                return this.MapList[minT].Item1.GetPairedPoints();
            }
            // For a time with no exact entry, this reuses the nearest mapper's pairs. It keeps
            // their third and fourth values and recomputes the first two by inverse-mapping those
            // values at time t. Pairs whose inverse fails validation are dropped. The query is
            // lazy, so it runs against the list as it is when enumerated.
            var pgs = this.MapList[minT].Item1.GetPairedPoints().Select(sd => { var (p, ok) = InverseTransformPoint((sd.Item3, sd.Item4), t); return (sd, p, ok); }).Where((r) => r.ok).Select((r) => (r.p.Item1, r.p.Item2, r.sd.Item3, r.sd.Item4));
            return pgs;

        }
        public void RemoveAtTime(double t)
        {
            this.MapList.RemoveAll((item) => item.Item2 == t);
            this.MapList.Sort((x, y) => x.Item2.CompareTo(y.Item2));
        }

        public void RemoveAll()
        {
            this.MapList.Clear();
        }
        public class SerializationEntry
        {
            public double Time { get; set; }
            public string Strdef { get; set; }
        }
        public string Serialize()
        {
            var serobj = new List<SerializationEntry>();
            foreach (var (ma, t) in this.MapList)
            {
                serobj.Add(new SerializationEntry { Time = t, Strdef = ma.Serialize() });
            }
            var jsonString = JsonSerializer.Serialize(serobj);
            return jsonString;   
        }
        /// <summary>
        /// Any exception, including malformed JSON or a JSON null that makes the foreach throw,
        /// returns null. Entries not recognised by SimpleHomographyPointMapper, or whose
        /// deserialization returns null, are skipped silently.
        /// </summary>
        public static TemporalPointMapper Deserialize(string strdata)
        {
            try
            {
                var serObj = JsonSerializer.Deserialize<List<SerializationEntry>>(strdata);
                var tmap = new TemporalPointMapper();
                foreach (var sobj in serObj)
                {
                    if (SimpleHomographyPointMapper.Is(sobj.Strdef))
                    {
                        var phmap = SimpleHomographyPointMapper.Deserialize(sobj.Strdef);
                        if (phmap != null)
                        {
                            tmap.Add(phmap, sobj.Time);
                        }
                    }
                }
                return tmap;
            }
            catch
            {
                return null;
            }
        }

       

        /// <summary>
        /// Returns the mapped point and a success flag, with ((0, 0), false) for an empty list or
        /// any failed check. The inverse flag chooses both the mapper direction and the validation
        /// rule.
        /// </summary>
        private ((double, double), bool) MapPoint((double x, double y) p, double t, bool inverse = false)
        {
            if (this.MapList.Count == 0)
            {
                return ((0, 0), false);
            }

            for (int i = 0; i < this.MapList.Count; i++)
            {
                if (this.MapList[i].Item2 == t)
                {
                    var r = inverse ? this.MapList[i].Item1.InverseTransformPoint(p) : this.MapList[i].Item1.TransformPoint(p);
                    return ToValidatedResult(r, inverse);
                }
            }

            // The last equality test in the condition skips two entries with equal times, which
            // would divide by zero. Example: entries at 10 and 12 with t = 10.5 give ipdist = (12
            // - 10.5) / 2 = 0.75, so the result is 0.75 of the earlier mapper's point plus 0.25 of
            // the later one's.
            for (int i = 0; i < this.MapList.Count - 1; i++)
            {
                if (this.MapList[i].Item2 <= t &&
                    t <= this.MapList[i + 1].Item2 &&
                    Math.Abs(this.MapList[i].Item2 - this.MapList[i + 1].Item2) <= 2.25 &&
                    this.MapList[i].Item2 != this.MapList[i + 1].Item2)
                {
                    var ipdist = (this.MapList[i + 1].Item2 - t) / ((this.MapList[i + 1].Item2) - this.MapList[i].Item2);
                    double ax, ay, bx, by, ar;
                    if (!inverse)
                    {
                        (ax, ay) = this.MapList[i].Item1.TransformPoint(p);
                    }
                    else
                    {
                        (ax, ay) = this.MapList[i].Item1.InverseTransformPoint(p);
                    }
                    // If either endpoint fails validation, the blend is not attempted, even though
                    // the nearest fallback below might have succeeded.
                    if (!IsUsableResult((ax, ay), inverse))
                    {
                        return ((0, 0), false);
                    }
                    ar = 1.00 - ipdist;
                    if (!inverse)
                    {
                        (bx, by) = this.MapList[i + 1].Item1.TransformPoint(p);
                    }
                    else
                    {
                        (bx, by) = this.MapList[i + 1].Item1.InverseTransformPoint(p);
                    }
                    if (!IsUsableResult((bx, by), inverse))
                    {
                        return ((0, 0), false);
                    }
                    return ToValidatedResult((ipdist * ax + (ar) * bx, ipdist * ay + (ar) * by), inverse);

                }
            }
            // Reached when t lies outside the keyed range or between entries more than 2.25 apart.
            // Example: a single entry at 10 serves t = 11.2 (gap 1.2), but t = 11.6 (gap 1.6)
            // fails.
            var minT = Enumerable.Range(0,this.MapList.Count).OrderBy((i)=>Math.Abs(this.MapList[i].Item2-t)).First(); 
            if (Math.Abs(this.MapList[minT].Item2 - t) > T_DIFF_MAX)
            {
                return ((0, 0), false);
            }
            else
            {
                var r = inverse ? this.MapList[minT].Item1.InverseTransformPoint(p) : this.MapList[minT].Item1.TransformPoint(p);
                return ToValidatedResult(r, inverse);
            }

        }

        private static ((double, double), bool) ToValidatedResult((double,double) point, bool inverse)
        {
            if (!IsUsableResult(point, inverse))
            {
                return ((0, 0), false);
            }
            return (point, true);
        }

        /// <summary>
        /// Forward results are checked as terrain points and inverse results as normalized points.
        /// </summary>
        private static bool IsUsableResult((double x, double y) point, bool inverse)
        {
            if (!inverse)
            {
                return HomographyValidation.IsUsableTerrain(point);
            }
            return HomographyValidation.IsUsableNormalized(point);
        }

        /// <summary>
        /// Yields the keyed times in ascending order, read lazily from the live list.
        /// </summary>
        public IEnumerable<double> MappedTimeValues => this.MapList.Select((mt) => mt.Item2);
    }
}
