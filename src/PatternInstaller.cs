using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using EvreZa.AutoCad.Core;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace EvreZa.AutoCad.Addin;

/// <summary>
/// Offers the pattern to AutoCAD in its own roamable Support folder, which AutoCAD already searches, so
/// the user needs no extra Support File Search Path. A file with the same bytes, or one EvreZa wrote
/// earlier, is kept or replaced silently; a different pattern with the same name that EvreZa did not
/// write blocks the apply, so the hatch never silently uses the wrong pattern.
/// </summary>
internal static class PatternInstaller {
    /// <summary>The path AutoCAD reports for the pattern, which is the file the hatch will read.</summary>
    public static string Install(Database database, AutoCadPattern pattern, byte[] verifiedBytes) {
        HostApplicationServices host = HostApplicationServices.Current;
        // Created if missing; creating a folder that already exists is harmless.
        string folder = Path.Combine(host.RoamableRootFolder, "Support");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, pattern.FileName);

        byte[]? existing = File.Exists(path) ? File.ReadAllBytes(path) : null;
        // Same bytes, or a file EvreZa wrote, go on; only a foreign file with different bytes
        // stops the apply.
        if (existing is not null
            && !existing.AsSpan().SequenceEqual(verifiedBytes)
            && !AutoCadPattern.WrittenByEvreZa(existing)) {
            throw new CatalogueException(
                $"A different {pattern.FileName} that EvreZa did not write is already in {folder}. Rename or remove it, then run EVREZA again. Nothing was applied.");
        }

        if (existing is null || !existing.AsSpan().SequenceEqual(verifiedBytes)) {
            // A random suffix keeps concurrent runs apart; writing beside the target then moving
            // over it means a reader never sees a half-written pattern.
            string temporary = path + ".evreza-" + Guid.NewGuid().ToString("N") + ".tmp";
            try {
                File.WriteAllBytes(temporary, verifiedBytes);
                File.Move(temporary, path, overwrite: true);
            } finally {
                // Clean-up only removes the temporary file, for example after a failed move, and
                // swallows its own errors so the original exception stays the one reported.
                try { if (File.Exists(temporary)) { File.Delete(temporary); } } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        // AutoCAD uses the first pattern file of this name on its search path, so the path it reports
        // is the ground truth for what the hatch will read.
        string found;
        try {
            found = host.FindFile(pattern.FileName, database, FindFileHint.PatternFile);
        } catch (Exception) {
            // A FindFile exception is treated the same as not found.
            found = "";
        }
        if (string.IsNullOrEmpty(found)) {
            throw new CatalogueException(
                $"AutoCAD does not search {folder} for patterns. Add it under Options > Files > Support File Search Path, then run EVREZA again.");
        }
        // Compared again because an earlier folder on the search path can shadow the installed
        // file.
        if (!File.ReadAllBytes(found).AsSpan().SequenceEqual(verifiedBytes)) {
            throw new CatalogueException(
                $"AutoCAD would use a different {pattern.FileName} ({found}). Remove or rename it, then run EVREZA again.");
        }
        return found;
    }
}
