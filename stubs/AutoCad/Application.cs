// Stand-in for AutoCAD's application object: see Runtime.cs.
namespace Autodesk.AutoCAD.ApplicationServices.Core;

/// <summary>The host application: the documents it has open.</summary>
public static class Application {
    public static DocumentCollection DocumentManager { get; } = new();
}
