using System.Text;

namespace EvreZa.AutoCad.Core;

/// <summary>What the command needs from an AutoCAD .pat file: the first pattern's name and its units.</summary>
public sealed record AutoCadPattern(string Name, bool Millimetres) {
    public string FileName => Name + ".pat";

    public static AutoCadPattern Parse(byte[] bytes) {
        string[] lines = Lines(bytes);
        // AutoCAD reads the first *NAME,description line as the pattern; its name is the file's name.
        string? head = lines.FirstOrDefault(l => l.StartsWith('*'));
        string name = head?[1..].Split(',')[0].Trim() ?? "";
        if (name.Length == 0) {
            throw new CatalogueException("The pattern file holds no hatch pattern. Nothing was applied.");
        }
        return new(name, lines.Any(l => l.Replace(" ", "").Equals(";%UNITS=MM", StringComparison.OrdinalIgnoreCase)));
    }

    public static bool WrittenByEvreZa(byte[] bytes) => Lines(bytes).Any(l => l.StartsWith(";%EVREZA", StringComparison.Ordinal));

    private static string[] Lines(byte[] bytes) => Encoding.UTF8.GetString(bytes).Split('\n', StringSplitOptions.TrimEntries);
}
