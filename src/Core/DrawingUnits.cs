namespace EvreZa.AutoCad.Core;

/// <summary>The scale that draws a millimetre pattern at true size in a drawing's INSUNITS.</summary>
public static class DrawingUnits {
    /// <summary>Unitless drawings are taken as millimetres, and Assumed says so.</summary>
    public static (double Scale, bool Assumed, string Unit) MillimetrePatternScale(int insunits) => insunits switch {
        0 => (1.0, true, "millimetres"),
        1 => (1 / 25.4, false, "inches"),
        2 => (1 / 304.8, false, "feet"),
        4 => (1.0, false, "millimetres"),
        5 => (0.1, false, "centimetres"),
        6 => (0.001, false, "metres"),
        14 => (0.01, false, "decimetres"),
        _ => throw new CatalogueException($"EvreZa cannot scale a pattern for this drawing's units (INSUNITS={insunits}). Set millimetres, centimetres, decimetres, metres, inches or feet, then run EVREZA again.")
    };
}
