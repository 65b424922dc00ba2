/*
 * Declares an easing-curve enum nested in an otherwise empty class. Default is pinned to -1, so
 * the named curves are numbered from zero, starting at Linear.
 */
using UnityEngine;

public class CustomInterpolators 
{
    public enum EasingType
    {
        Default = -1,
        Linear, // no change
        CubicIn,
        CubicOut,
        ExponentialIn,
        ExponentialOut,
        QuinticIn,
        QuinticOut,
        ExpInOut1,
        ExpInOut2,
        ExpInOut3,
        ExpInOut4,
        ExpInOut5,
        ExpInOut6,
        Ladder1,
        Ladder2,
        Ladder3,
        Ladder4,
        Ladder5,
    }

}
