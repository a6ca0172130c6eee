/*
 * Tests RevitAggregator on its own, with a window of 1000, by calling Add, FlushDue and FlushAll
 * with explicit times and checking the batches they return. Each batch is an ActivityEvent whose
 * metadata holds a category, a count and the start and end of its window. Batches turns each one
 * into "type/category=count start-end@timestamp" and sorts the strings, so the order of the
 * returned batches does not matter.
 */
using Zallavel.Tracking.Core;
using Xunit;

namespace Zallavel.Tracking.Tests;

public sealed class RevitAggregatorTests
{
    /// <summary>
    /// xunit builds a new instance for each test, so each test starts with an empty aggregator.
    /// </summary>
    readonly RevitAggregator _aggregator = new(1000);

    static string[] Batches(IEnumerable<ActivityEvent> events) => events.Select(e => $"{e.EventType}/{e.Metadata["category"]}={e.Metadata["count"]} {e.Metadata["startedAt"]}-{e.Metadata["endedAt"]}@{e.Timestamp}").Order().ToArray();

    [Fact]
    public void CountsAreGroupedPerEventTypeAndCategory()
    {
        _aggregator.Add("created", "Walls", 2, 0);
        _aggregator.Add("created", "Walls", 3, 1);
        _aggregator.Add("created", "Doors", 1, 2);
        _aggregator.Add("modified", "Walls", 4, 3);
        // Counts for the same type and category add up: Walls gives 2+3=5 from time 0. Doors and
        // modified/Walls stay separate, and FlushAll(9) ends and stamps every batch at 9.
        Assert.Equal(["created/Doors=1 2-9@9", "created/Walls=5 0-9@9", "modified/Walls=4 3-9@9"], Batches(_aggregator.FlushAll(9)));
    }

    [Fact]
    public void BlankCategoriesShareUncategorizedAndNonPositiveCountsCountAsOne()
    {
        _aggregator.Add("created", "", 0, 0);
        _aggregator.Add("created", " ", -3, 1);
        // An empty and a whitespace-only category both fall into Uncategorized, and the counts 0
        // and -3 each add one, so the batch count is 2.
        Assert.Equal(["created/Uncategorized=2 0-9@9"], Batches(_aggregator.FlushAll(9)));
    }

    [Fact]
    public void FlushDueEmitsOnlyElapsedWindowsStampedWithTheirLastChangeAndFlushAllTheRestAtTheCallersTime()
    {
        _aggregator.Add("created", "Walls", 1, 0);
        _aggregator.Add("created", "Walls", 1, 400);
        _aggregator.Add("created", "Doors", 1, 500);
        // At 1000, only the Walls window, opened at 0, has lasted the full 1000, and it is stamped
        // with its last change at 400. Doors, opened at 500, is not yet due.
        Assert.Equal(["created/Walls=2 0-400@400"], Batches(_aggregator.FlushDue(1000)));
        Assert.Equal(["created/Doors=1 500-1200@1200"], Batches(_aggregator.FlushAll(1200)));
        // FlushAll empties the aggregator, so a second flush returns nothing.
        Assert.Empty(_aggregator.FlushAll(1300));
    }

    [Fact]
    public void AddClosesAnElapsedWindowBeforeItAdds()
    {
        _aggregator.Add("created", "Walls", 2, 0);
        // The Add at 1000 first returns the elapsed Walls batch, stamped at its last change (0),
        // and then opens a new window at 1000 for the count of 1.
        Assert.Equal(["created/Walls=2 0-0@0"], Batches(_aggregator.Add("created", "Walls", 1, 1000)));
        Assert.Equal(["created/Walls=1 1000-1500@1500"], Batches(_aggregator.FlushAll(1500)));
    }
}
