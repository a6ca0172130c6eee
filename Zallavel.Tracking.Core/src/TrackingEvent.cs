/*
 * Defines the activity event record and the string names of its event types. Each event gets a
 * fresh GUID id when it is constructed and defaults to the windows source. RevitAggregator
 * replaces the source and application name with Revit values.
 */
using System;
using System.Collections.Generic;

namespace Zallavel.Tracking.Core;

public sealed class ActivityEvent
{
    /// <summary>
    /// Each instance gets a new hyphenated GUID unless the id is overwritten.
    /// </summary>
    public string ClientEventId { get; set; } = Guid.NewGuid().ToString("D");
    public long Timestamp { get; set; }
    public string EventType { get; set; } = "";
    public string ApplicationName { get; set; } = "";
    public string Source { get; set; } = "windows";
    public Dictionary<string, object?> Metadata { get; set; } = new Dictionary<string, object?>();
}

public static class EventTypes
{
    /// <summary>
    /// EventType is a plain string, so nothing limits it to these values.
    /// </summary>
    public const string ApplicationStarted = "APPLICATION_STARTED", ApplicationSwitched = "APPLICATION_SWITCHED", ApplicationClosed = "APPLICATION_CLOSED", ActiveStarted = "ACTIVE_STARTED", IdleStarted = "IDLE_STARTED", IdleEnded = "IDLE_ENDED", WindowLocked = "WINDOW_LOCKED", WindowUnlocked = "WINDOW_UNLOCKED", TrackingEnabled = "TRACKING_ENABLED", TrackingDisabled = "TRACKING_DISABLED", ScreenshotSample = "SCREENSHOT_SAMPLE", RevitElementCreated = "REVIT_ELEMENT_CREATED", RevitElementModified = "REVIT_ELEMENT_MODIFIED", RevitElementDeleted = "REVIT_ELEMENT_DELETED";
}
