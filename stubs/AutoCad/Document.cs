// Stand-in for AutoCAD's documents: see Runtime.cs.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices;

/// <summary>The open drawings; the active one is what a command works on.</summary>
public sealed class DocumentCollection {
    public Document? MdiActiveDocument { get; set; }
}

/// <summary>An open drawing with its command line.</summary>
public sealed class Document(Database database) {
    public Database Database { get; } = database;
    public Editor Editor { get; } = new(database);

    public DocumentLock LockDocument() => new();
}

/// <summary>A document lock; this host runs one command at a time, so it holds nothing.</summary>
public sealed class DocumentLock : IDisposable {
    public void Dispose() {
    }
}
