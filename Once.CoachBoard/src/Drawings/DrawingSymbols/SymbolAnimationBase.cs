/*
 * Easing curves mapping progress t from 0 to 1 onto eased progress, e.g. InOutCubic(0.25) = 0.5³ /
 * 2 = 0.0625 and InOutSine(0.5) = 0.5.
 */
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public abstract class SymbolAnimationBase
{
    public float InCubic(float t)
    {
        return t * t * t;
    }
    public float InOutSine(float t)
    {
        return (float)-(Math.Cos(Math.PI * t) - 1) / 2;
    }
    public float OutCubic(float t)
    {
        return 1 - InCubic(1 - t);
    }
    public float InOutCubic(float t)
    {
        if (t < 0.5)
            return InCubic(t * 2) / 2;
        else
            return 1 - (InCubic((1 - t) * 2) / 2);
    }
}
