/*
 * Names six system tweak options, each a separate enum value.
 */
namespace MocraEngine;
public enum OptItem { GamePriority, TimerResolution, PowerPlan, MouseAccelOff, GameDvrOff, FsoOff }
