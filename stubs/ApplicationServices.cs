// Stand-in for part of Revit's API, so that the add-in builds and runs here; it is not Revit.
// The events are public delegate fields, so that a host can raise them.
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

public sealed class ControlledApplication
{
    public EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    public EventHandler<DocumentClosingEventArgs>? DocumentClosing;
    public EventHandler<DocumentSynchronizedWithCentralEventArgs>? DocumentSynchronizedWithCentral;
    public EventHandler<FileExportedEventArgs>? FileExported;
    public EventHandler<DocumentChangedEventArgs>? DocumentChanged;
}
