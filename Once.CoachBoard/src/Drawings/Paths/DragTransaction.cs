/*
 * Records a pointer drag of one or more board symbols on one frame, then either writes the result
 * back or undoes it. Begin snapshots each target's movement properties, its start position and
 * stored entry path, and the same-Id elements on later frames that should follow it. Sample is
 * called while the pointer moves and adds each new position to a per-target path. Commit or Cancel
 * ends the transaction exactly once: Commit builds entry paths from the previous frame and copies
 * the new geometry to followers, while Cancel restores the snapshot. The static reset methods use
 * the same snapshot and follower logic outside a drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

public sealed class DragTransaction
{
    private const string PositionKey = "Position";
    /// <summary>
    /// Every property that a drag can change: these keys are snapshotted, restored, compared for
    /// change, and copied to followers whose values are still at the zero point.
    /// </summary>
    private static readonly string[] MovementKeys = new[] { "Position", "Size", "StartPoint", "EndPoint", "CenterPoint", "Centers", "CenterSizes", "Points" };
    // Keys whose value defines a symbol's current geometry. Used to find the same element on a
    // following frame and to reset an element to the geometry of the previous frame.
    private static readonly string[] GeometryKeys = new[] { "Position", "StartPoint", "EndPoint", "CenterPoint", "Centers", "Points" };
    // Accepted as a cross-check only: a follower takes these keys when they also agree.
    private static readonly string[] SecondaryKeys = new[] { "Size", "CenterSizes" };

    /// <summary>
    /// The caller's frame list, read for the previous frame's anchor and for later-frame followers.
    /// </summary>
    private readonly IReadOnlyList<DBCoachBoard> _frames;
    private readonly int _frameIndex;
    /// <summary>
    /// Aspect passed through SafeAspect once here; every later geometry call uses this value.
    /// </summary>
    private readonly double _aspect;
    /// <summary>
    /// One state per distinct element, matched by reference, in the order the targets were given.
    /// </summary>
    private readonly List<TargetState> _targets = new List<TargetState>();

    /// <summary>
    /// True from construction until the first Commit or Cancel. After that Sample, Commit and
    /// Cancel do nothing, and GetGhostPaths and Tracks report nothing.
    /// </summary>
    public bool IsActive { get; private set; } = true;
    public int PointerId { get; }

    private DragTransaction(int pointerId, IReadOnlyList<DBCoachBoard> frames, int frameIndex, double aspect)
    {
        PointerId = pointerId;
        _frames = frames;
        _frameIndex = frameIndex;
        _aspect = MovementPathGeometry.SafeAspect(aspect);
    }

    /// <summary>
    /// Returns null for null inputs, for a frame index outside the list, or when no target has an
    /// element. A target whose element is already tracked, by reference, is skipped, so the same
    /// element is never snapshotted twice.
    /// </summary>
    public static DragTransaction Begin(int pointerId, IEnumerable<IDragTarget> targets, IReadOnlyList<DBCoachBoard> frames, int frameIndex, double aspect)
    {
        if (targets == null || frames == null || frameIndex < 0 || frameIndex >= frames.Count)
        {
            return null;
        }
        var transaction = new DragTransaction(pointerId, frames, frameIndex, aspect);
        foreach (var target in targets)
        {
            if (target?.Element == null || transaction.Find(target.Element) != null)
            {
                continue;
            }
            var state = TargetState.Snapshot(target, frames, frameIndex);
            // The ghost is a snapshot of where the movement path is going, computed once at
            // pointer-down. It stays fixed while the markers move and does not read the element's
            // live properties back, since those are rewritten during the drag.
            state.GhostHead = transaction.ResolveGhostHead(state);
            // The frameIndex > 0 test must come first, because TryGetPreviousPosition reads the
            // frame at _frameIndex - 1. The flag is true only when the previous frame holds an
            // element with the same Id and a Position key.
            state.HasPreviousAnchor = frameIndex > 0 && transaction.TryGetPreviousPosition(target.Element.Id, out _);
            transaction._targets.Add(state);
        }
        return transaction._targets.Count == 0 ? null : transaction;
    }

    /// <summary>
    /// Records each target's current position. TargetState.Sample drops a position equal to the
    /// last one, so repeated calls without movement add nothing.
    /// </summary>
    public void Sample()
    {
        if (!IsActive)
        {
            return;
        }
        foreach (var state in _targets)
        {
            state.Sample();
        }
    }

    /// <summary>
    /// The final Sample captures the release position. Returns null when already ended or when no
    /// target moved. Otherwise it returns the Ids of the moved targets; targets with an empty Id
    /// are still updated but left out of the list.
    /// </summary>
    public IReadOnlyCollection<string> Commit()
    {
        if (!IsActive)
        {
            return null;
        }
        IsActive = false;
        var changedTargets = new List<TargetState>();
        foreach (var state in _targets)
        {
            state.Sample();
            // A target counts as moved when its sampled path has length, or when any movement
            // property differs from the snapshot. A resize that leaves the position unchanged
            // therefore still commits.
            if (state.HasMoved(_aspect))
            {
                changedTargets.Add(state);
            }
        }
        if (changedTargets.Count == 0)
        {
            return null;
        }
        var keys = new List<string>();
        foreach (var state in changedTargets)
        {
            var key = state.Target.Element?.Id;
            if (!string.IsNullOrEmpty(key))
            {
                keys.Add(key);
            }
            // The entry path is written first, and Propagate then copies the source's current
            // values for each follower's keys.
            ApplyEntryPath(state);
            Propagate(state, null);
        }
        return keys;
    }

    // An element can be reset when its geometry differs from the one it has on the previous frame,
    // or when it still matches but carries an entry path.
    public static bool CanResetToPreviousFrame(DBDrawingElement element, IReadOnlyList<DBCoachBoard> frames, int frameIndex)
    {
        // The comparison casts to float, so differences below float precision do not make a reset
        // available. For example, 0.1 and 0.1000000001 both become the same float and count as
        // equal.
        var previous = FindPreviousFrameElement(element, frames, frameIndex);
        if (previous?.Properties == null || element?.Properties == null)
        {
            return false;
        }
        var hasGeometry = false;
        foreach (var key in GeometryKeys)
        {
            // Keys that are missing or null on the previous frame are ignored. If every key is
            // ignored, hasGeometry stays false and the method returns false, even when an entry
            // path is present.
            if (!previous.Properties.TryGetValue(key, out var value) || value == null)
            {
                continue;
            }
            hasGeometry = true;
            if (!element.Properties.TryGetValue(key, out var current) || !GeometryEqualsAsFloat(value, current))
            {
                return true;
            }
        }
        return hasGeometry && EntryPathProperty.Has(element);
    }

    /// <summary>
    /// double[] values and lists of double[] are compared at float precision. Any other type falls
    /// back to the exact ValuesEqual.
    /// </summary>
    private static bool GeometryEqualsAsFloat(object a, object b)
    {
        if (a is double[] da && b is double[] db)
        {
            return DoublesEqualAsFloat(da, db);
        }
        if (a is List<double[]> la && b is List<double[]> lb)
        {
            if (la.Count != lb.Count)
            {
                return false;
            }
            for (int i = 0; i < la.Count; i++)
            {
                if (!DoublesEqualAsFloat(la[i], lb[i]))
                {
                    return false;
                }
            }
            return true;
        }
        return ValuesEqual(a, b);
    }

    /// <summary>
    /// Null equals only null. Arrays must have the same length and must agree element by element
    /// after each value is cast to float.
    /// </summary>
    private static bool DoublesEqualAsFloat(double[] a, double[] b)
    {
        if (a == null || b == null)
        {
            return a == null && b == null;
        }
        if (a.Length != b.Length)
        {
            return false;
        }
        for (int i = 0; i < a.Length; i++)
        {
            if ((float)a[i] != (float)b[i])
            {
                return false;
            }
        }
        return true;
    }

    // Reset the dragged symbol back to the geometry it has on the previous frame and clear its
    // entry path, so it draws as one straight line from there.
    //
    // Returns the elements on later frames that followed the reset, or null when nothing could be reset.
    public static List<DBDrawingElement> ResetToPreviousFrame(IDragTarget target, IReadOnlyList<DBCoachBoard> frames, int frameIndex)
    {
        var element = target?.Element;
        var properties = element?.Properties;
        if (properties == null || !CanResetToPreviousFrame(element, frames, frameIndex))
        {
            return null;
        }
        var previous = FindPreviousFrameElement(element, frames, frameIndex);
        // The snapshot is taken before any property is rewritten. Followers are therefore matched
        // against the pre-reset geometry and then receive the reset values through Propagate.
        var state = TargetState.Snapshot(target, frames, frameIndex);
        foreach (var key in GeometryKeys)
        {
            if (!previous.Properties.TryGetValue(key, out var value) || value == null)
            {
                continue;
            }
            // Cloned so that the element does not share an array instance with the previous
            // frame's element.
            properties[key] = DBDrawingElement.ClonePropertyValue(value);
        }
        EntryPathProperty.Clear(element);
        // Captures all movement keys after the reset, including keys such as Size that were not
        // copied from the previous frame, so the re-application below restores them too.
        var reset = new Dictionary<string, object>();
        foreach (var key in MovementKeys)
        {
            if (properties.TryGetValue(key, out var value))
            {
                reset[key] = value == null ? null : DBDrawingElement.ClonePropertyValue(value);
            }
        }
        if (properties.ContainsKey(PositionKey))
        {
            target.Position = element.GetPointOrDefault(PositionKey);
        }
        target.SyncFromElement();
        // Moving the target and syncing it can write back into the element, so the reset
        // geometry is applied again afterwards.
        foreach (var key in MovementKeys)
        {
            if (reset.TryGetValue(key, out var value))
            {
                properties[key] = value == null ? null : DBDrawingElement.ClonePropertyValue(value);
            }
            else
            {
                // A key that was absent after the reset is removed again if syncing added it.
                properties.Remove(key);
            }
        }
        var touched = new List<DBDrawingElement>();
        // Passing a list makes Propagate collect each follower that received at least one value,
        // with no duplicates.
        Propagate(state, touched);
        return touched;
    }

    /// <summary>
    /// Returns the first element on frame frameIndex - 1 with the same Id. Returns null on frame 0,
    /// for an index out of range, or when the element has no Id.
    /// </summary>
    private static DBDrawingElement FindPreviousFrameElement(DBDrawingElement element, IReadOnlyList<DBCoachBoard> frames, int frameIndex)
    {
        if (element == null || string.IsNullOrEmpty(element.Id) || frames == null || frameIndex <= 0 || frameIndex >= frames.Count)
        {
            return null;
        }
        var previousElements = frames[frameIndex - 1]?.DrawingElements;
        if (previousElements == null)
        {
            return null;
        }
        foreach (var previous in previousElements)
        {
            if (previous?.Id == element.Id)
            {
                return previous;
            }
        }
        return null;
    }

    /// <summary>
    /// Each target is put back to its start position and its snapshotted properties. Calling this
    /// after Commit or a second Cancel does nothing.
    /// </summary>
    public void Cancel()
    {
        if (!IsActive)
        {
            return;
        }
        IsActive = false;
        foreach (var state in _targets)
        {
            state.Rollback();
        }
    }

    /// <summary>A stroke rendered behind a symbol while it is dragged.</summary>
    internal sealed class GhostStroke
    {
        internal GhostStroke(IReadOnlyList<SKPoint> head, IReadOnlyList<SKPoint> samples, double aspect)
        {
            Head = head;
            Samples = samples;
            _aspect = aspect;
        }

        private readonly double _aspect;

        /// <summary>Stored route from the previous frame to the symbol's start, or null for a plain segment.</summary>
        public IReadOnlyList<SKPoint> Head { get; }

        /// <summary>The samples this drag has produced so far, ending at the marker.</summary>
        public IReadOnlyList<SKPoint> Samples { get; }

        /// <summary>
        /// The polyline to render: the stored head followed by the drag path, gathered into one line.
        /// </summary>
        public IReadOnlyList<SKPoint> BuildPoints()
        {
            // Without a head, the samples are drawn as they are. With a head, the two are joined
            // using the transaction's aspect.
            return Head != null
                ? MovementPathGeometry.Concat(Head, Samples, _aspect)
                : Samples;
        }
    }

    /// <summary>
    /// Builds a new list on every call. The list is empty once the transaction has ended or on
    /// frame 0.
    /// </summary>
    internal List<GhostStroke> GetGhostPaths()
    {
        var ghosts = new List<GhostStroke>();
        // There is no previous frame to come from on the first frame.
        if (!IsActive || _frameIndex <= 0)
        {
            return ghosts;
        }
        foreach (var state in _targets)
        {
            // A target needs entry-path support and an element that has a Position on the previous
            // frame.
            if (!state.Target.SupportsEntryPath || !state.HasPreviousAnchor)
            {
                continue;
            }
            // Without a stored route there is nothing to draw until the drag has actually moved.
            if (state.GhostHead == null && state.Samples.Count < 2)
            {
                continue;
            }
            // The stroke holds the state's own Samples list rather than a copy, so positions
            // sampled later also appear in it.
            ghosts.Add(new GhostStroke(state.GhostHead, state.Samples, _aspect));
        }
        return ghosts;
    }

    /// <summary>
    /// Replaces the element's entry path with one built from the stored route, the previous frame's
    /// position, the drag start and the sampled path. When BuildEntryPath returns null, the
    /// property is cleared instead.
    /// </summary>
    private void ApplyEntryPath(TargetState state)
    {
        // Movement paths only exist between frames, so a symbol on frame 0 never carries one.
        if (_frameIndex <= 0)
        {
            return;
        }
        // Only targets that support an entry path carry one.
        if (!state.Target.SupportsEntryPath)
        {
            return;
        }
        var element = state.Target.Element;
        if (element == null)
        {
            return;
        }
        // When there is no previous-frame Position, any existing entry path is left as it is.
        if (!TryGetPreviousPosition(element.Id, out var anchor))
        {
            return;
        }
        var resolved = MovementPathGeometry.BuildEntryPath(
            state.EntryPathForGeometry == null ? null : MovementPathGeometry.ToPoints(state.EntryPathForGeometry),
            anchor,
            state.StartPosition,
            state.Samples,
            _aspect,
            40);
        if (resolved == null)
        {
            EntryPathProperty.Clear(element);
        }
        else
        {
            EntryPathProperty.Set(element, MovementPathGeometry.ToArrays(resolved));
        }
    }

    // The head drawn as the ghost: the stored entry route resolved between the previous frame's
    // position and where the symbol starts now, smoothed as a spline when one can be built.
    private IReadOnlyList<SKPoint> ResolveGhostHead(TargetState state)
    {
        // Returns null on frame 0, for targets without entry-path support, when fewer than two
        // stored points exist, or when the previous frame has no anchor. When the spline cannot be
        // built, the unsmoothed resolved route is used.
        if (_frameIndex <= 0 || !state.Target.SupportsEntryPath)
        {
            return null;
        }
        var stored = state.EntryPathForGeometry == null ? null : MovementPathGeometry.ToPoints(state.EntryPathForGeometry);
        if (stored == null || stored.Count < 2)
        {
            return null;
        }
        if (!TryGetPreviousPosition(state.Target.Element?.Id, out var anchor))
        {
            return null;
        }
        var resolved = MovementPathGeometry.Resolve(stored, anchor, state.StartPosition, _aspect);
        IReadOnlyList<SKPoint> smoothed = MovementPathSpline.Build(resolved, _aspect)?.Points;
        return smoothed ?? resolved;
    }

    /// <summary>
    /// Copies a clone of each of the source's current values to every follower's tracked keys. A
    /// key missing on the source is skipped, and the follower keeps its own value for it. Commit
    /// passes null for touched.
    /// </summary>
    private static void Propagate(TargetState state, List<DBDrawingElement> touched)
    {
        var source = state.Target.Element;
        var properties = source?.Properties;
        if (properties == null)
        {
            return;
        }
        foreach (var follower in state.Followers)
        {
            var followerProperties = follower.Element?.Properties;
            if (followerProperties == null)
            {
                continue;
            }
            var changed = false;
            foreach (var key in follower.Keys)
            {
                if (!properties.TryGetValue(key, out var value))
                {
                    continue;
                }
                followerProperties[key] = DBDrawingElement.ClonePropertyValue(value);
                changed = true;
            }
            if (changed && touched != null && !touched.Contains(follower.Element))
            {
                touched.Add(follower.Element);
            }
        }
    }

    /// <summary>
    /// Precondition: _frameIndex must be greater than 0, which every caller checks. Only the first
    /// element with a matching Id is considered; if that element lacks Position, the result is
    /// false even when a later duplicate has one.
    /// </summary>
    private bool TryGetPreviousPosition(string elementId, out SKPoint position)
    {
        position = default;
        var previousElements = _frames[_frameIndex - 1]?.DrawingElements;
        if (previousElements == null || string.IsNullOrEmpty(elementId))
        {
            return false;
        }
        foreach (var element in previousElements)
        {
            if (element?.Id != elementId)
            {
                continue;
            }
            if (element.Properties == null || !element.Properties.ContainsKey(PositionKey))
            {
                return false;
            }
            position = element.GetPointOrDefault(PositionKey);
            return true;
        }
        return false;
    }

    public bool Tracks(DBDrawingElement element)
    {
        return IsActive && Find(element) != null;
    }

    /// <summary>
    /// Matches by reference, not by Id, so a different instance with the same Id is not found.
    /// </summary>
    private TargetState Find(DBDrawingElement element)
    {
        foreach (var state in _targets)
        {
            if (ReferenceEquals(state.Target.Element, element))
            {
                return state;
            }
        }
        return null;
    }

    /// <summary>
    /// Exact comparison. Arrays and lists of arrays are compared element by element, byte arrays
    /// byte by byte, and any other pair through Equals. Two nulls, or the same instance, count as
    /// equal.
    /// </summary>
    internal static bool ValuesEqual(object a, object b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a == null || b == null)
        {
            return false;
        }
        if (a is double[] da && b is double[] db)
        {
            return DoublesEqual(da, db);
        }
        if (a is List<double[]> la && b is List<double[]> lb)
        {
            if (la.Count != lb.Count)
            {
                return false;
            }
            for (int i = 0; i < la.Count; i++)
            {
                if (!DoublesEqual(la[i], lb[i]))
                {
                    return false;
                }
            }
            return true;
        }
        if (a is byte[] ba && b is byte[] bb)
        {
            if (ba.Length != bb.Length)
            {
                return false;
            }
            for (int i = 0; i < ba.Length; i++)
            {
                if (ba[i] != bb[i])
                {
                    return false;
                }
            }
            return true;
        }
        return a.Equals(b);
    }

    private static bool DoublesEqual(double[] a, double[] b)
    {
        if (a == null || b == null)
        {
            return a == null && b == null;
        }
        if (a.Length != b.Length)
        {
            return false;
        }
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }

    private sealed class TargetState
    {
        /// <summary>
        /// Clones of the movement keys present at snapshot time. A key that was absent is not
        /// stored, so RestoreProperties removes it and GeometryChanged treats its later presence as
        /// a change.
        /// </summary>
        private readonly Dictionary<string, object> _before = new Dictionary<string, object>();

        public IDragTarget Target { get; private set; }
        public SKPoint StartPosition { get; private set; }
        public List<SKPoint> Samples { get; } = new List<SKPoint>();
        public List<FollowerState> Followers { get; } = new List<FollowerState>();

        /// <summary>
        /// The entry route drawn as the drag ghost, snapshotted once at pointer-down.
        /// </summary>
        public IReadOnlyList<SKPoint> GhostHead { get; set; }
        public bool HasPreviousAnchor { get; set; }
        public List<double[]> EntryPathForGeometry { get; private set; }

        public static TargetState Snapshot(IDragTarget target, IReadOnlyList<DBCoachBoard> frames, int frameIndex)
        {
            var state = new TargetState
            {
                Target = target,
                StartPosition = target.Position
            };
            var element = target.Element;
            var properties = element?.Properties;
            foreach (var key in MovementKeys)
            {
                if (properties != null && properties.TryGetValue(key, out var value))
                {
                    state._before[key] = value == null ? null : DBDrawingElement.ClonePropertyValue(value);
                }
            }
            state.EntryPathForGeometry = EntryPathProperty.Get(element);
            // Seeding the path with the start position lets the first real sample form a segment.
            // It also lets HasMoved measure the distance from the start.
            state.Samples.Add(state.StartPosition);
            state.CollectFollowers(frames, frameIndex);
            return state;
        }

        public void Sample()
        {
            var point = Target.Position;
            if (Samples.Count > 0 && Samples[Samples.Count - 1] == point)
            {
                return;
            }
            Samples.Add(point);
        }

        public bool HasMoved(double aspect)
        {
            return MovementPathGeometry.Length(Samples, aspect) > 0 || GeometryChanged();
        }

        /// <summary>
        /// Properties are restored both before and after SyncFromElement, because setting the
        /// position and syncing can write back into the element.
        /// </summary>
        public void Rollback()
        {
            Target.Position = StartPosition;
            RestoreProperties();
            Target.SyncFromElement();
            RestoreProperties();
        }

        private void RestoreProperties()
        {
            var properties = Target.Element?.Properties;
            if (properties == null)
            {
                return;
            }
            foreach (var key in MovementKeys)
            {
                if (_before.TryGetValue(key, out var value))
                {
                    properties[key] = DBDrawingElement.ClonePropertyValue(value);
                }
                else
                {
                    properties.Remove(key);
                }
            }
        }

        /// <summary>
        /// A key that appears or disappears counts as a change, just as a differing value does.
        /// </summary>
        private bool GeometryChanged()
        {
            var properties = Target.Element?.Properties;
            if (properties == null)
            {
                return false;
            }
            foreach (var key in MovementKeys)
            {
                var hadBefore = _before.TryGetValue(key, out var before);
                var hasAfter = properties.TryGetValue(key, out var after);
                if (hadBefore != hasAfter)
                {
                    return true;
                }
                if (hadBefore && !ValuesEqual(before, after))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every later frame and takes each element with the same Id, so one frame can
        /// contribute several followers. Elements with no tracked keys are ignored.
        /// </summary>
        private void CollectFollowers(IReadOnlyList<DBCoachBoard> frames, int frameIndex)
        {
            var id = Target.Element?.Id;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            for (int i = frameIndex + 1; i < frames.Count; i++)
            {
                var elements = frames[i]?.DrawingElements;
                if (elements == null)
                {
                    continue;
                }
                foreach (var candidate in elements)
                {
                    if (candidate?.Id != id || candidate.Properties == null)
                    {
                        continue;
                    }
                    var keys = TrackedKeys(candidate);
                    if (keys != null)
                    {
                        Followers.Add(new FollowerState(candidate, keys));
                    }
                }
            }
        }

        // The keys a later frame's element follows: the matched geometry plus every key that is
        // still at the zero point.
        private List<string> TrackedKeys(DBDrawingElement candidate)
        {
            var matched = MatchedKeys(candidate);
            foreach (var key in MovementKeys)
            {
                if (!IsZeroPoint(candidate, key))
                {
                    continue;
                }
                // Example: a candidate whose Position differs from the snapshot makes MatchedKeys
                // return null. If that Position is [0, 0], the candidate still follows, but only
                // on Position.
                matched = matched ?? new List<string>();
                if (!matched.Contains(key))
                {
                    matched.Add(key);
                }
            }
            return matched;
        }

        // A later element follows only when every geometry key present on either side holds the
        // value the dragged element had before the drag. Size and CenterSizes follow only when
        // they agree as well.
        private List<string> MatchedKeys(DBDrawingElement candidate)
        {
            var anyGeometry = false;
            foreach (var key in GeometryKeys)
            {
                var hadValue = _before.TryGetValue(key, out var origin);
                var hasValue = candidate.Properties.TryGetValue(key, out var value);
                if (!hadValue && !hasValue)
                {
                    continue;
                }
                if (hadValue != hasValue || !ValuesEqual(origin, value))
                {
                    return null;
                }
                anyGeometry = true;
            }
            if (!anyGeometry)
            {
                return null;
            }
            // All geometry keys are returned, including keys absent on both sides; Propagate skips
            // any key the source lacks.
            var keys = new List<string>(GeometryKeys);
            foreach (var key in SecondaryKeys)
            {
                var hadValue = _before.TryGetValue(key, out var origin);
                var hasValue = candidate.Properties.TryGetValue(key, out var value);
                if (hadValue && hasValue && ValuesEqual(origin, value))
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        /// <summary>
        /// Only a double[] with at least two entries can count, with both of its first two entries
        /// equal to zero. Point lists such as Centers never match.
        /// </summary>
        private static bool IsZeroPoint(DBDrawingElement candidate, string key)
        {
            if (candidate.Properties.TryGetValue(key, out var value)
                && value is double[] point && point.Length >= 2)
            {
                return point[0] == 0 && point[1] == 0;
            }
            return false;
        }
    }

    /// <summary>
    /// A later-frame element paired with the keys it copies from the dragged element.
    /// </summary>
    private sealed class FollowerState
    {
        public FollowerState(DBDrawingElement element, List<string> keys)
        {
            Element = element;
            Keys = keys;
        }

        public DBDrawingElement Element { get; }
        public List<string> Keys { get; }
    }
}
