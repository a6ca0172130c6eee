// Stand-in for part of Revit's API, so that the add-in builds and runs here; it is not Revit.

namespace Autodesk.Revit.DB.Events;

public sealed class DocumentOpenedEventArgs : EventArgs { public Document? Document { get; init; } }
public sealed class DocumentClosingEventArgs : EventArgs { public Document? Document { get; init; } }
public sealed class DocumentSynchronizedWithCentralEventArgs : EventArgs { public Document? Document { get; init; } }
public sealed class FileExportedEventArgs : EventArgs { public string Format { get; init; } = ""; }
public sealed class DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted) : EventArgs
{
    public Document GetDocument() => document;
    public ICollection<ElementId> GetAddedElementIds() => added;
    public ICollection<ElementId> GetModifiedElementIds() => modified;
    public ICollection<ElementId> GetDeletedElementIds() => deleted;
}
