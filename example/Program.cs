// Does Revit's part, on the Revit stand-in in stubs/: loads the add-in that the manifest names, starts
// it, raises each event it hooks, shuts it down, then prints each JSON file in the inbox.
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

// Reads the first AddIn element of the manifest next to the executable. If the element or any of
// its children is missing, the next member access throws a NullReferenceException.
var addIn = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Zallavel.Tracking.Revit.addin")).Root!.Element("AddIn")!;
var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, addIn.Element("Assembly")!.Value));
// Creates the class that the manifest names inside the loaded assembly and treats it as the add-in
// entry point.
var application = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName")!.Value)!;
var ui = new UIControlledApplication();
var revit = ui.ControlledApplication;
// OnStartup must come first, because it attaches the handlers. Each later ?.Invoke is skipped for
// any event left unhooked.
Console.WriteLine($"OnStartup: {application.OnStartup(ui)}");

var project = new Document { Title = "Tower", PathName = "/projects/Tower.rvt" };
foreach (var (id, category) in new[] { (1, "Walls"), (2, "Walls"), (3, "Doors") }) project.Elements[new(id)] = new Element { Category = new() { Name = category } };
revit.DocumentOpened?.Invoke(revit, new() { Document = project });
// Element 4 takes element 1's Walls category. Element 3 is removed before the change event, so its
// category can no longer be read, and the tests show such ids counted as Uncategorized.
project.Elements[new(4)] = new Element { Category = project.Elements[new(1)].Category };
project.Elements.Remove(new(3));
revit.DocumentChanged?.Invoke(revit, new DocumentChangedEventArgs(project, [new(4)], [new(1), new(2)], [new(3)]));
ui.ViewActivated?.Invoke(ui, new ViewActivatedEventArgs { CurrentActiveView = new View { Name = "Level 1", ViewType = ViewType.FloorPlan } });
ui.ViewActivated?.Invoke(ui, new ViewActivatedEventArgs { CurrentActiveView = new ViewSheet { Name = "A101", ViewType = ViewType.DrawingSheet } });
revit.FileExported?.Invoke(revit, new() { Format = "DWG" });
revit.DocumentSynchronizedWithCentral?.Invoke(revit, new() { Document = project });
revit.DocumentClosing?.Invoke(revit, new() { Document = project });
// Element counts are buffered until now, because shutdown flushes every batch.
Console.WriteLine($"OnShutdown: {application.OnShutdown(ui)}");

var inbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALLAVEL", "Tracking", "inbox");
// Ordering by last write time prints the files in roughly the order they were written.
foreach (var file in Directory.GetFiles(inbox, "*.json").OrderBy(File.GetLastWriteTimeUtc))
    Console.WriteLine(File.ReadAllText(file));
