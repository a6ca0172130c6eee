// Stand-in for part of Revit's API, so that the add-in builds and runs here; it is not Revit.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

public enum Result { Succeeded }
public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}
public sealed class UIControlledApplication
{
    public ControlledApplication ControlledApplication { get; } = new();
    public EventHandler<ViewActivatedEventArgs>? ViewActivated;
}
