// Stand-in for AutoCAD, a CAD host that is not rebuilt here: the members of its managed API that the add-in,
// the example and the tests call, in AutoCAD's namespaces, so that EVREZA runs outside AutoCAD.
namespace Autodesk.AutoCAD.Runtime;

/// <summary>Marks the method that AutoCAD runs when the user types the command's name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class CommandMethodAttribute(string globalName) : Attribute {
    public string GlobalName { get; } = globalName;
}

/// <summary>AutoCAD's refusal of a call, with its status.</summary>
public sealed class Exception(ErrorStatus errorStatus) : System.Exception(errorStatus.ToString()) {
    public ErrorStatus ErrorStatus { get; } = errorStatus;
}

/// <summary>Why AutoCAD refused a call.</summary>
public enum ErrorStatus {
    FileNotFound
}
