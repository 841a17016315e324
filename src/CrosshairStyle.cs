/*
 * Names three crosshair drawing styles: dot, dot with cross, and classic cross.
 */

namespace MocraEngine;

public enum CrosshairStyle
{
    SniperDot,
    DotCross,
    ClassicCross
}
