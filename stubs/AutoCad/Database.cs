// Stand-in for AutoCAD's drawing database and transactions: see Runtime.cs.
namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>A drawing: its objects in the order they were added, each with a numeric handle.</summary>
public sealed class Database {
    private long nextHandle = 1;

    public Database() {
        TransactionManager = new(this);
        CurrentSpaceId = Add(new BlockTableRecord(), ObjectId.Null);
        RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
    }

    public UnitsValue Insunits { get; set; }
    public TransactionManager TransactionManager { get; }
    public ObjectId CurrentSpaceId { get; }
    public ObjectId RegAppTableId { get; }

    internal List<DBObject> Objects { get; } = [];

    internal ObjectId Add(DBObject item, ObjectId ownerId) {
        item.Database = this;
        item.OwnerId = ownerId;
        item.Handle = nextHandle++;
        Objects.Add(item);
        return item.ObjectId;
    }
}

/// <summary>The drawing's INSUNITS values that the example names.</summary>
public enum UnitsValue {
    Inches = 1,
    Millimeters = 4
}

/// <summary>Starts the transactions that every read and change of a drawing goes through.</summary>
public sealed class TransactionManager(Database database) {
    public Transaction StartTransaction() => new(database);

    public OpenCloseTransaction StartOpenCloseTransaction() => new(database);
}

/// <summary>What is added to the drawing while it is open stays only if it is committed.</summary>
public class Transaction(Database database) : IDisposable {
    private readonly int start = database.Objects.Count;
    private bool committed;

    public DBObject GetObject(ObjectId id, OpenMode mode) => id.Target!;

    // Every object added since the transaction started is its own already.
    public void AddNewlyCreatedDBObject(DBObject item, bool add) {
    }

    public void Commit() => committed = true;

    public void Dispose() {
        if (!committed) {
            database.Objects.RemoveRange(start, database.Objects.Count - start);
        }
    }
}

/// <summary>A transaction for a short read.</summary>
public sealed class OpenCloseTransaction(Database database) : Transaction(database);

/// <summary>How an object is opened.</summary>
public enum OpenMode {
    ForRead,
    ForWrite
}

/// <summary>Refers to an object of a drawing; Null refers to none.</summary>
public readonly record struct ObjectId {
    internal ObjectId(DBObject target) => Target = target;

    public static ObjectId Null => default;
    public bool IsNull => Target is null;
    public Database Database => Target!.Database!;
    internal DBObject? Target { get; }
}

/// <summary>A list of object ids.</summary>
public sealed class ObjectIdCollection(ObjectId[] ids) : List<ObjectId>(ids);

/// <summary>The host's folders: a roamable root and an ordered support search path, by default its Support folder.</summary>
public sealed class HostApplicationServices(string roamableRootFolder) {
    public static HostApplicationServices Current { get; set; } =
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoCAD"));

    public string RoamableRootFolder { get; } = roamableRootFolder;
    public List<string> SupportPath { get; } = [Path.Combine(roamableRootFolder, "Support")];

    /// <summary>The first match on the support search path.</summary>
    public string FindFile(string fileName, Database database, FindFileHint hint) =>
        SupportPath.Select(folder => Path.Combine(folder, fileName)).FirstOrDefault(File.Exists)
            ?? throw new Runtime.Exception(Runtime.ErrorStatus.FileNotFound);
}

/// <summary>The kind of file FindFile looks for.</summary>
public enum FindFileHint {
    PatternFile
}
