// Stand-in for AutoCAD's drawing objects: see Runtime.cs. Each keeps what is set on it, so a caller can
// read the drawing back.
using System.Collections;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>An object of a drawing, with its handle, owner and extended data.</summary>
public abstract class DBObject {
    private TypedValue[]? xdata;

    public Database? Database { get; internal set; }
    public long Handle { get; internal set; }
    public ObjectId ObjectId => new(this);
    public ObjectId OwnerId { get; internal set; }

    /// <summary>Copies the values both ways, so neither buffer is the object's own.</summary>
    public ResultBuffer? XData {
        get => xdata is null ? null : new(xdata);
        set => xdata = value?.AsArray();
    }

    public void UpgradeOpen() {
    }
}

/// <summary>A model or paper space: it owns the entities appended to it.</summary>
public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId> {
    public ObjectId AppendEntity(Entity entity) => Database!.Add(entity, ObjectId);

    public IEnumerator<ObjectId> GetEnumerator() =>
        Database!.Objects.Where(o => o.OwnerId == ObjectId).Select(o => o.ObjectId).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>The application names that extended data is filed under.</summary>
public sealed class RegAppTable : DBObject {
    public bool Has(string name) => Database!.Objects.OfType<RegAppTableRecord>().Any(r => r.Name == name);

    public ObjectId Add(RegAppTableRecord record) => Database!.Add(record, ObjectId);
}

/// <summary>A registered application name.</summary>
public sealed class RegAppTableRecord : DBObject {
    public string Name { get; set; } = "";
}

/// <summary>A drawn object in a plane.</summary>
public abstract class Entity : DBObject {
    public Vector3d Normal { get; set; } = new(0, 0, 1);
    public double Elevation { get; set; }
}

/// <summary>A lightweight polyline.</summary>
public sealed class Polyline : Entity {
    public bool Closed { get; set; }
}

/// <summary>A hatch: its pattern, scale, angle, associativity and boundary loops.</summary>
public sealed class Hatch : Entity {
    public HatchPatternType PatternType { get; private set; }
    public string PatternName { get; private set; } = "";
    public double PatternScale { get; set; }
    public double PatternAngle { get; set; }
    public bool Associative { get; set; }
    public List<(HatchLoopTypes Type, ObjectIdCollection Ids)> Loops { get; } = [];

    public void SetDatabaseDefaults(Database database) {
    }

    /// <summary>A custom pattern is read from its .pat file on the support search path, so a missing one is refused.</summary>
    public void SetHatchPattern(HatchPatternType type, string name) {
        if (type == HatchPatternType.CustomDefined) {
            HostApplicationServices.Current.FindFile(name + ".pat", Database!, FindFileHint.PatternFile);
        }
        (PatternType, PatternName) = (type, name);
    }

    public void AppendLoop(HatchLoopTypes type, ObjectIdCollection ids) => Loops.Add((type, ids));

    public void EvaluateHatch(bool underEstimateNumberOfLines) {
    }
}

/// <summary>Where a hatch pattern is defined.</summary>
public enum HatchPatternType {
    PreDefined,
    CustomDefined
}

/// <summary>The kind of a hatch boundary loop, as DXF codes it.</summary>
[Flags]
public enum HatchLoopTypes {
    Default = 0,
    Outermost = 16
}

/// <summary>Extended data: a list of typed values.</summary>
public sealed class ResultBuffer(params TypedValue[] values) : IDisposable {
    private readonly List<TypedValue> values = [.. values];

    public void Add(TypedValue value) => values.Add(value);

    public TypedValue[] AsArray() => [.. values];

    public void Dispose() {
    }
}

/// <summary>A value with its DXF group code.</summary>
public readonly record struct TypedValue(int TypeCode, object Value);

/// <summary>The DXF group codes of extended data that the add-in writes.</summary>
public enum DxfCode {
    ExtendedDataAsciiString = 1000,
    ExtendedDataRegAppName = 1001
}
