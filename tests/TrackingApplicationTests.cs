using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Zallavel.Tracking.Revit;
using Xunit;

namespace Zallavel.Tracking.Tests;

// Drives the add-in on the Revit stand-in as the example does. All tests that write the one inbox of
// the process stay in this class, whose tests xunit runs one at a time.
public sealed class TrackingApplicationTests
{
    static readonly string Inbox;
    static TrackingApplicationTests()
    {
        // This must run before Inbox is computed. On Unix-like systems .NET takes
        // LocalApplicationData from XDG_DATA_HOME, so the inbox lands in a fresh temporary folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Inbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALLAVEL", "Tracking", "inbox");
    }

    readonly TrackingApplication _app = new();
    readonly UIControlledApplication _ui = new();
    readonly Result _started;
    readonly Document _project = new() { Title = "Tower", PathName = "/p/Tower.rvt" };

    public TrackingApplicationTests()
    {
        // Clears files left by an earlier test before OnStartup, which creates the inbox again.
        if (Directory.Exists(Inbox)) Directory.Delete(Inbox, true);
        _started = _app.OnStartup(_ui);
        foreach (var (id, category) in new[] { (1, "Walls"), (2, "Walls"), (3, "Doors") }) _project.Elements[new(id)] = new Element { Category = new() { Name = category } };
    }

    ControlledApplication Revit => _ui.ControlledApplication;
    List<JsonElement> Written() => Directory.GetFiles(Inbox).Select(file => JsonDocument.Parse(File.ReadAllText(file)).RootElement).ToList();
    /// <summary>
    /// JsonElement's string form gives a string's raw text and a number's digits, so counts compare
    /// as plain text.
    /// </summary>
    static string Meta(JsonElement e, params string[] keys) => string.Join(" ", keys.Select(key => e.GetProperty("metadata").GetProperty(key)));
    /// <summary>
    /// Assert.Single fails if the event type was written no times or more than once.
    /// </summary>
    string Meta(string eventType, params string[] keys) => Meta(Assert.Single(Written(), e => e.GetProperty("eventType").GetString() == eventType), keys);
    void Change(ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted) => Revit.DocumentChanged!(null, new DocumentChangedEventArgs(_project, added, modified, deleted));

    [Fact]
    public void StartupCreatesTheInboxAndHooksAllSixEvents()
    {
        Assert.Equal(Result.Succeeded, _started);
        Assert.True(Directory.Exists(Inbox));
        // Every one of the six delegates must be non-null, which shows OnStartup attached a
        // handler to each.
        Assert.All(new Delegate?[] { Revit.DocumentOpened, Revit.DocumentClosing, Revit.DocumentSynchronizedWithCentral, Revit.FileExported, Revit.DocumentChanged, _ui.ViewActivated }, Assert.NotNull);
    }

    [Fact]
    public void OpeningWritesProjectOrFamilyWithNameAndPathAndNothingWithoutADocument()
    {
        Revit.DocumentOpened!(null, new() { Document = _project });
        Revit.DocumentOpened!(null, new() { Document = new() { Title = "Chair", PathName = "/f/Chair.rfa", IsFamilyDocument = true } });
        // An open event with no Document writes nothing, which is why the count is 2.
        Revit.DocumentOpened!(null, new());
        Assert.Equal(2, Written().Count);
        Assert.Equal("Tower /p/Tower.rvt", Meta("REVIT_PROJECT_OPENED", "projectName", "path"));
        Assert.Equal("Chair /f/Chair.rfa", Meta("REVIT_FAMILY_OPENED", "projectName", "path"));
    }

    [Fact]
    public void ClosingWritesProjectOrFamilyWithName()
    {
        Revit.DocumentClosing!(null, new() { Document = _project });
        Revit.DocumentClosing!(null, new() { Document = new() { Title = "Chair", IsFamilyDocument = true } });
        Assert.Equal("Tower", Meta("REVIT_PROJECT_CLOSED", "projectName"));
        Assert.Equal("Chair", Meta("REVIT_FAMILY_CLOSED", "projectName"));
    }

    [Fact]
    public void SyncWithCentralWritesTheProjectName()
    {
        Revit.DocumentSynchronizedWithCentral!(null, new() { Document = _project });
        Assert.Equal("Tower", Meta("REVIT_SYNC_WITH_CENTRAL", "projectName"));
    }

    [Fact]
    public void ExportWritesTheFormat()
    {
        Revit.FileExported!(null, new() { Format = "IFC" });
        Assert.Equal("IFC", Meta("REVIT_EXPORT", "format"));
    }

    [Fact]
    public void ActivatingAViewOrASheetWritesItsTypeAndName()
    {
        _ui.ViewActivated!(null, new ViewActivatedEventArgs { CurrentActiveView = new View { Name = "L1", ViewType = ViewType.FloorPlan } });
        _ui.ViewActivated!(null, new ViewActivatedEventArgs { CurrentActiveView = new ViewSheet { Name = "A1", ViewType = ViewType.DrawingSheet } });
        // The view's name appears under both viewName and name.
        Assert.Equal("FloorPlan L1 L1", Meta("REVIT_VIEW_ACTIVATED", "viewType", "viewName", "name"));
        Assert.Equal("DrawingSheet A1 A1", Meta("REVIT_SHEET_ACTIVATED", "viewType", "viewName", "name"));
    }

    [Fact]
    public void ElementChangesAreCountedPerCategoryWithUnreadableAndDeletedOnesUncategorized()
    {
        // Created ids 1 and 2 are Walls (2), id 3 is Doors (1), and id 99 is not in the project,
        // so it is counted as Uncategorized. Deleted id 2 still counts as Walls because it remains
        // in _project.Elements. OnShutdown flushes every batch to disk.
        Change([new(1), new(2), new(3), new(99)], [new(1)], [new(2)]);
        _app.OnShutdown(_ui);
        Assert.Equal(["REVIT_ELEMENT_CREATED Doors 1", "REVIT_ELEMENT_CREATED Uncategorized 1", "REVIT_ELEMENT_CREATED Walls 2", "REVIT_ELEMENT_DELETED Walls 1", "REVIT_ELEMENT_MODIFIED Walls 1"],
            Written().Select(e => e.GetProperty("eventType") + " " + Meta(e, "category", "count")).Order());
    }

    [Fact]
    public void ShutdownWritesEveryBufferedCount()
    {
        Change([new(1)], [new(2)], [new(3)]);
        // The counts are still buffered at this point, so no file exists yet.
        Assert.Empty(Written());
        Assert.Equal(Result.Succeeded, _app.OnShutdown(_ui));
        // One batch each for created, modified and deleted.
        Assert.Equal(3, Written().Count);
    }

    [Fact]
    public void ABatchThatFallsDueIsWrittenWhenTheNextChangeArrives()
    {
        Change([new(1), new(2)], [], []);
        // Waits past the batch window, so the first Walls batch is due when the next change
        // arrives. The new Doors batch stays buffered, so exactly one created file exists.
        Thread.Sleep(10_050);
        Change([new(3)], [], []);
        Assert.Equal("Walls 2", Meta("REVIT_ELEMENT_CREATED", "category", "count"));
    }

    [Fact]
    public void EachEventIsOneCamelCaseFileNamedAfterItsIdEvenAfterTheInboxWasRemoved()
    {
        // Removes the inbox after startup; the write must create it again.
        Directory.Delete(Inbox, true);
        Revit.FileExported!(null, new() { Format = "DWG" });
        var file = Assert.Single(Directory.GetFiles(Inbox));
        // Each file is named with the event's clientEventId plus ".json".
        Assert.Equal(Written()[0].GetProperty("clientEventId") + ".json", Path.GetFileName(file));
    }
}
