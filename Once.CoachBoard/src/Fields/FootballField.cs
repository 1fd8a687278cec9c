/*
 * Builds one full-pitch FieldDefinition from fixed metric constants and returns that same instance
 * from every FullPitch call. CreateFullPitch derives box, goal and spot positions from half the
 * length and width, so each left/right pair mirrors about the centre. It packs them into one
 * segment, seven rectangles, one circle, six arcs and seven dots for FieldRenderer. The goal
 * frames sit outside 0..LengthM, inside the 4 m run-off that FieldLayout adds on each side.
 */
using System;
using SkiaSharp;

namespace Once.CoachBoard.Fields;

/// <summary>
/// The football pitch as a resolution-independent <see cref="FieldDefinition"/>.
///
/// Coordinates are meters from the top-left corner: x along the 105 m touchlines
/// (0 → 105), y along the 68 m goal lines (0 → 68).
/// </summary>
public static class FootballField
{
    /// <summary>
    /// These extents also drive FieldLayout's fit with run-off on both sides, e.g. 105 + 8 = 113 m
    /// by 68 + 8 = 76 m.
    /// </summary>
    public const float LengthM = 105f;
    public const float WidthM = 68f;

    /// <summary>Line width in meters.</summary>
    public const float LineWidthM = 0.4f;

    /// <summary>
    /// GoalDepthM is how far each goal frame rectangle reaches past its goal line, into the
    /// run-off.
    /// </summary>
    private const float GoalWidthM = 7.32f;
    private const float GoalDepthM = 2.44f;
    private const float PenaltyAreaDepthM = 16.5f;
    private const float PenaltyAreaWidthM = 40.32f;
    private const float GoalAreaDepthM = 5.5f;
    private const float GoalAreaWidthM = 18.32f;
    private const float PenaltySpotDistanceM = 11f;
    private const float CircleRadiusM = 9.15f;
    private const float CornerArcRadiusM = 1f;
    /// <summary>
    /// Spot radius in meters; the renderer fills these as discs scaled by PxPerMeter, so a 0.3
    /// m-wide spot.
    /// </summary>
    private const float MarkRadiusM = 0.15f;
    private const float GoalPostRadiusM = 0.06f;

    /// <summary>
    /// Built once on first use of the class; callers share this single definition.
    /// </summary>
    private static readonly FieldDefinition FullPitchDefinition = CreateFullPitch();

    /// <summary>Whole pitch: border, halfway line, boxes, centre circle, arcs, spots and goals.</summary>
    public static FieldDefinition FullPitch() => FullPitchDefinition;

    private static FieldDefinition CreateFullPitch()
    {
        var halfLength = LengthM / 2f;        // 52.5
        var halfWidth = WidthM / 2f;          // 34

        var penaltyTop = halfWidth - PenaltyAreaWidthM / 2f;     // 13.84
        var goalAreaTop = halfWidth - GoalAreaWidthM / 2f;       // 24.84
        var leftPenaltyRight = PenaltyAreaDepthM;                // 16.5
        var rightPenaltyLeft = LengthM - PenaltyAreaDepthM;      // 88.5
        var rightGoalAreaLeft = LengthM - GoalAreaDepthM;        // 99.5
        // Mirrors the left spot: 105 − 11 = 94, the same 11 m in from the right goal line.
        var rightPenaltySpot = LengthM - PenaltySpotDistanceM;    // 94
        var goalTop = halfWidth - GoalWidthM / 2f;               // 30.34
        var goalBottom = halfWidth + GoalWidthM / 2f;            // 37.66

        // Angle from the spot to where the arc meets the box line: acos(5.5 / 9.15) ≈ 53.05°.
        var cosArcHalfAngle = 5.5f / CircleRadiusM;
        // The 5.5 here equals PenaltyAreaDepthM − PenaltySpotDistanceM (16.5 − 11), the gap from
        // spot to box line. The left arc starts at −53.05° and sweeps 106.1° through +X, so both
        // ends land on x = 16.5. The right arc starts at 126.95° and sweeps through 180°, facing
        // the centre.
        var arcOpeningDegrees = MathF.Acos(cosArcHalfAngle) * 180f / MathF.PI;

        // With 90° pointing down (+Y), each corner arc's 90° sweep starts at the angle that turns
        // it into the pitch, e.g. (105, 0) sweeps 90°→180°, down then left.
        return new FieldDefinition(
            LengthM,
            WidthM,
            LineWidthM,
            segments: new[]
            {
                new FieldSegment(new SKPoint(halfLength, 0f), new SKPoint(halfLength, WidthM))
            },
            rects: new[]
            {
                new FieldRect(0f, 0f, LengthM, WidthM),                                   // border
                new FieldRect(0f, penaltyTop, PenaltyAreaDepthM, PenaltyAreaWidthM),      // left penalty box
                new FieldRect(rightPenaltyLeft, penaltyTop, PenaltyAreaDepthM, PenaltyAreaWidthM),
                new FieldRect(0f, goalAreaTop, GoalAreaDepthM, GoalAreaWidthM),           // left goal area
                new FieldRect(rightGoalAreaLeft, goalAreaTop, GoalAreaDepthM, GoalAreaWidthM),
                new FieldRect(-GoalDepthM, goalTop, GoalDepthM, GoalWidthM),              // left goal frame
                new FieldRect(LengthM, goalTop, GoalDepthM, GoalWidthM)                   // right goal frame
            },
            circles: new[]
            {
                new FieldCircle(new SKPoint(halfLength, halfWidth), CircleRadiusM)
            },
            arcs: new[]
            {
                // penalty-spot arc outside each box
                new FieldArc(
                    new SKPoint(PenaltySpotDistanceM, halfWidth),
                    CircleRadiusM,
                    -arcOpeningDegrees,
                    2f * arcOpeningDegrees),
                new FieldArc(
                    new SKPoint(rightPenaltySpot, halfWidth),
                    CircleRadiusM,
                    180f - arcOpeningDegrees,
                    2f * arcOpeningDegrees),
                // corner arcs, one per corner
                new FieldArc(new SKPoint(0f, 0f), CornerArcRadiusM, 0f, 90f),
                new FieldArc(new SKPoint(LengthM, 0f), CornerArcRadiusM, 90f, 90f),
                new FieldArc(new SKPoint(LengthM, WidthM), CornerArcRadiusM, 180f, 90f),
                new FieldArc(new SKPoint(0f, WidthM), CornerArcRadiusM, 270f, 90f)
            },
            dots: new[]
            {
                new FieldDot(new SKPoint(halfLength, halfWidth), MarkRadiusM),     // centre spot
                new FieldDot(new SKPoint(PenaltySpotDistanceM, halfWidth), MarkRadiusM),
                new FieldDot(new SKPoint(rightPenaltySpot, halfWidth), MarkRadiusM),
                new FieldDot(new SKPoint(0f, goalTop), GoalPostRadiusM),               // left goal posts
                new FieldDot(new SKPoint(0f, goalBottom), GoalPostRadiusM),
                new FieldDot(new SKPoint(LengthM, goalTop), GoalPostRadiusM),          // right goal posts
                new FieldDot(new SKPoint(LengthM, goalBottom), GoalPostRadiusM)
            });
    }
}
