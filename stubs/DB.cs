// Stand-in for part of Revit's API, so that the add-in builds and runs here; it is not Revit.
// A host (the example, the tests) builds documents, elements and views; GetElement finds what it put in.

namespace Autodesk.Revit.DB;

public sealed record ElementId(long Value);
public sealed class Category { public string Name { get; init; } = ""; }
public class Element { public Category? Category { get; init; } }
public enum ViewType { FloorPlan, DrawingSheet }
public class View : Element { public string Name { get; init; } = ""; public ViewType ViewType { get; init; } }
public class ViewSheet : View { }
public sealed class Document
{
    public string Title { get; init; } = "";
    public string PathName { get; init; } = "";
    public bool IsFamilyDocument { get; init; }
    public Dictionary<ElementId, Element> Elements { get; } = new();
    public Element? GetElement(ElementId id) => Elements.GetValueOrDefault(id);
}
