namespace EvreZa.AutoCad.Core;

/// <summary>The steps of drawing a hatch, each run by the CAD backend.</summary>
public interface IHatchSteps {
    void AppendToSpace();
    void SetPattern(PatternKind kind, string name);
    void SetScaleAndAngle(double scale, double angleRadians);
    void MakeAssociative();
    void AppendOutermostLoop();
    void Evaluate();
}

/// <summary>Where a hatch pattern comes from; Hatch is the catalogue's own .pat pattern.</summary>
public enum PatternKind {
    Hatch
}

/// <summary>A recipe step that the CAD backend refused, with its reason.</summary>
public sealed class HatchStepException(string reason, string step, Exception inner) : Exception(step + ": " + reason, inner) {
    public string Reason { get; } = reason;
    public string Step { get; } = step;
}

/// <summary>Runs the hatch steps in the order AutoCAD needs them.</summary>
public static class HatchRecipe {
    /// <summary>reasonOf names the backend's refusal of a step; an exception it gives null for goes on unchanged.</summary>
    public static PatternKind Run(IHatchSteps steps, string patternName, double scale, double angleRadians, Func<Exception, string?> reasonOf) {
        (string Step, Action Run)[] recipe = [
            ("AppendToSpace", steps.AppendToSpace),
            ("SetPattern", () => steps.SetPattern(PatternKind.Hatch, patternName)),
            ("SetScaleAndAngle", () => steps.SetScaleAndAngle(scale, angleRadians)),
            ("MakeAssociative", steps.MakeAssociative),
            ("AppendOutermostLoop", steps.AppendOutermostLoop),
            ("Evaluate", steps.Evaluate)
        ];
        foreach ((string step, Action run) in recipe) {
            try {
                run();
            } catch (Exception ex) when (reasonOf(ex) is { } reason) {
                throw new HatchStepException(reason, step, ex);
            }
        }
        return PatternKind.Hatch;
    }
}
