/*
 * Session outcomes: usable, allowed offline within a grace period, or login required.
 */
namespace MocraEngine;

public enum SessionState { Ok, SubscriberActive = Ok, OfflineGrace, NeedLogin }
