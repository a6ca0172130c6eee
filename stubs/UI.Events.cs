// Stand-in for part of Revit's API, so that the add-in builds and runs here; it is not Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

public sealed class ViewActivatedEventArgs : EventArgs { public View? CurrentActiveView { get; init; } }
