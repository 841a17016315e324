/*
 * Names three crosshair drawing styles: dot, dot with cross, and classic cross.
 */
using System.Text.Json;

namespace MocraEngine;

public enum CrosshairStyle
{
    SniperDot,
    DotCross,
    ClassicCross
}
