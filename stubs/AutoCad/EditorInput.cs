// Stand-in for AutoCAD's command line: see Runtime.cs. A blank line or the end of input cancels, as Escape does.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput;

/// <summary>The command line of a document.</summary>
public sealed class Editor(Database database) {
    public TextReader Input { get; set; } = Console.In;
    public TextWriter Output { get; set; } = Console.Out;

    public void WriteMessage(string message) => Output.Write(message);

    /// <summary>Asks again until the answer is a whole number within the options' limits.</summary>
    public PromptIntegerResult GetInteger(PromptIntegerOptions options) {
        while (Ask(options.Message + ": ") is { } answer) {
            if (int.TryParse(answer, out int value) && value >= options.LowerLimit && value <= options.UpperLimit) {
                return new(PromptStatus.OK, value);
            }
            WriteMessage($"\nRequires {options.LowerLimit} to {options.UpperLimit}.");
        }
        return new(PromptStatus.Cancel, 0);
    }

    /// <summary>An entity is picked by typing its handle; asks again for an unknown or disallowed one.</summary>
    public PromptEntityResult GetEntity(PromptEntityOptions options) {
        while (Ask(options.Message) is { } answer) {
            DBObject? picked = database.Objects.Find(o => o.Handle.ToString() == answer);
            if (picked is null) {
                WriteMessage("\nNo object has that handle.");
            } else if (!options.Allows(picked.GetType())) {
                WriteMessage(options.RejectMessage);
            } else {
                return new(PromptStatus.OK, picked.ObjectId);
            }
        }
        return new(PromptStatus.Cancel, ObjectId.Null);
    }

    private string? Ask(string prompt) {
        WriteMessage(prompt);
        string? answer = Input.ReadLine()?.Trim();
        return string.IsNullOrEmpty(answer) ? null : answer;
    }
}

/// <summary>How a prompt ended.</summary>
public enum PromptStatus {
    OK,
    Cancel
}

/// <summary>A prompt for a whole number within limits.</summary>
public sealed class PromptIntegerOptions(string message) {
    public string Message { get; } = message;
    public int LowerLimit { get; set; }
    public int UpperLimit { get; set; }
    public bool AllowNone { get; set; }
}

/// <summary>The answer to a whole-number prompt.</summary>
public sealed record PromptIntegerResult(PromptStatus Status, int Value);

/// <summary>A prompt to pick one entity of the allowed classes.</summary>
public sealed class PromptEntityOptions(string message) {
    private readonly List<(Type Type, bool ExactMatch)> allowed = [];

    public string Message { get; } = message;
    internal string RejectMessage { get; private set; } = "";

    public void SetRejectMessage(string message) => RejectMessage = message;

    public void AddAllowedClass(Type type, bool exactMatch) => allowed.Add((type, exactMatch));

    internal bool Allows(Type type) => allowed.Any(a => type == a.Type || (!a.ExactMatch && type.IsSubclassOf(a.Type)));
}

/// <summary>The entity picked.</summary>
public sealed record PromptEntityResult(PromptStatus Status, ObjectId ObjectId);
