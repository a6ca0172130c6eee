/*
 * Merges Revit element events into time-windowed buckets keyed by event type and category, and
 * turns each bucket into one summary ActivityEvent. Every Add first flushes the buckets whose
 * window has elapsed, then merges into an existing bucket or opens a new one. Callers should pass
 * nondecreasing timestamps and forward the events each call returns. FlushAll drains whatever is
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallavel.Tracking.Core;

public sealed class RevitAggregator
{
    /// <summary>
    /// StartedAt fixes the window's start, so later adds never extend it; LastAt only records the
    /// latest add.
    /// </summary>
    private sealed class Bucket { public int Count; public long StartedAt; public long LastAt; public string EventType = ""; public string Category = ""; }
    private readonly long _windowMs;
    private readonly Dictionary<string, Bucket> _buckets = new Dictionary<string, Bucket>();
    public RevitAggregator(long windowMs = 10000L) { _windowMs = windowMs; }
    public IReadOnlyList<ActivityEvent> Add(string eventType, string category, int count, long at)
    {
        var flushed = FlushDue(at);
        var normalizedCategory = string.IsNullOrWhiteSpace(category) ? "Uncategorized" : category;
        var key = eventType + "::" + normalizedCategory;
        Bucket? bucket;
        // A count of zero or less still counts as one. With a 10000 window: an Add at 0 and an Add
        // of 3 at 5000 give a count of 4. An Add at 12000 first flushes that bucket (12000 - 0 >=
        // 10000) with endedAt 5000, then opens a new bucket.
        if (!_buckets.TryGetValue(key, out bucket)) { _buckets[key] = new Bucket { EventType = eventType, Category = normalizedCategory, Count = Math.Max(1, count), StartedAt = at, LastAt = at }; return flushed; }
        bucket.Count += Math.Max(1, count); bucket.LastAt = at; return flushed;
    }
    public IReadOnlyList<ActivityEvent> FlushDue(long at)
    {
        var result = new List<ActivityEvent>();
        foreach (var key in _buckets.Keys.ToList())
        { var bucket = _buckets[key]; if (at - bucket.StartedAt >= _windowMs) { result.Add(ToEvent(bucket, bucket.LastAt)); _buckets.Remove(key); } }
        return result;
    }
    /// <summary>
    /// Unlike FlushDue, every bucket is emitted regardless of age and stamped with the given time.
    /// </summary>
    public IReadOnlyList<ActivityEvent> FlushAll(long at) { var result = _buckets.Values.Select(bucket => ToEvent(bucket, at)).ToList(); _buckets.Clear(); return result; }
    private static ActivityEvent ToEvent(Bucket bucket, long at)
    {
        return new ActivityEvent { EventType = bucket.EventType, Timestamp = at, ApplicationName = "Revit", Source = "revit", Metadata = new Dictionary<string, object?> { ["category"] = bucket.Category, ["count"] = bucket.Count, ["startedAt"] = bucket.StartedAt, ["endedAt"] = at } };
    }
}
