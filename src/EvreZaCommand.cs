/*
 * Runs the EVREZA command. The user picks a catalogue product, a size that has a pattern, a finish
 * and a closed polyline. The pattern is then downloaded, checked and installed, and the polyline
 * is hatched in one transaction. Run only maps each exception type to a sentence on the command
 * line, and Apply does all of the work. Catalogue reads, the pattern check and the polyline pick
 * all come before the pattern file is installed and before the document is locked. The hatch, its
 * registered app name and its extended data are created only inside the transaction, so any throw
 * before Commit discards them together.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using EvreZa.AutoCad.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AutoCadPolyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace EvreZa.AutoCad.Addin;

/// <summary>
/// The EVREZA command: product → size → finish → closed polyline → a hatch in the product's pattern,
/// tagged with extended data that records where it came from. Errors end in a plain sentence and nothing
/// is applied.
/// </summary>
public sealed class EvreZaCommand {
    [CommandMethod("EVREZA")]
    public void Run() {
        // No drawing is open, so there is no editor to report to and the command ends silently.
        Document? document = Application.DocumentManager.MdiActiveDocument;
        if (document is null) {
            return;
        }

        Editor editor = document.Editor;
        try {
            Apply(document, editor);
        } catch (CatalogueException ex) {
            editor.WriteMessage("\nEvreZa: " + ex.Message);
        } catch (HatchStepException ex) {
            // The step and reason come from the classifier passed to HatchRecipe.Run in Apply.
            editor.WriteMessage("\nEvreZa: AutoCAD could not create the hatch (" + ex.Reason + " at: " + ex.Step + "). Nothing was applied.");
        } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
            editor.WriteMessage("\nEvreZa: AutoCAD could not create the hatch (" + ex.ErrorStatus + "). Nothing was applied.");
        } catch (System.IO.IOException ex) {
            editor.WriteMessage("\nEvreZa: the pattern could not be saved to AutoCAD's support folder (" + ex.Message + "). Nothing was applied.");
        } catch (UnauthorizedAccessException ex) {
            editor.WriteMessage("\nEvreZa: the pattern could not be saved to AutoCAD's support folder (" + ex.Message + "). Nothing was applied.");
        } catch (System.Exception ex) {
            editor.WriteMessage("\nEvreZa: something unexpected stopped the command (" + ex.GetType().Name + "). Nothing was applied. Try again, or update EvreZa for AutoCAD.");
        }
    }

    private static void Apply(Document document, Editor editor) {
        // The reader's network access goes through HttpsFetch.Fetch.
        EvreZaCatalogueReader catalogue = new(HttpsFetch.Fetch);

        editor.WriteMessage("\nEvreZa: reading products from catalogue.example ...");
        IReadOnlyList<CatalogueProduct> all = catalogue.ListProducts();
        if (all.Count == 0) {
            editor.WriteMessage("\nEvreZa: no products are available right now.");
            return;
        }
        // Choose returns null when the prompt is cancelled, and each such null ends the command
        // without a message.
        CatalogueProduct? product = Choose(editor, "Product", all, p => p.ManufacturerName + " " + p.ProductName);
        if (product is null) {
            return;
        }

        ProductPackage package = catalogue.ReadPackage(product.ProductId);
        IReadOnlyList<ProductSize> patterned = package.PatternSizes;
        if (patterned.Count == 0) {
            editor.WriteMessage($"\nEvreZa: {package.Manufacturer} {package.ProductName} has no EvreZa hatch pattern in its current release yet. Nothing was applied.");
            return;
        }
        // Only sizes that have a pattern are offered. For example, with 5 sizes and 3 patterned
        // ones, the message reports 2.
        if (patterned.Count < package.Sizes.Count) {
            editor.WriteMessage($"\nEvreZa: {package.Sizes.Count - patterned.Count} size(s) of this product have no hatch pattern in its current release and are not offered.");
        }
        ProductSize? size = Choose(editor, "Size", patterned, s => s.Label);
        if (size is null) {
            return;
        }
        // Finishes depend on the configuration of the chosen size, so they are read only after the
        // size is picked.
        IReadOnlyList<ProductFinish> finishes = package.FinishesFor(size.ConfigurationId);
        if (finishes.Count == 0) {
            editor.WriteMessage("\nEvreZa: this size has no finish in the current release.");
            return;
        }
        ProductFinish? finish = Choose(editor, "Finish", finishes, f => f.Label);
        if (finish is null) {
            return;
        }

        byte[] bytes = catalogue.ReadPatternFile(package, size);
        AutoCadPattern pattern = AutoCadPattern.Parse(bytes);
        // The scale from DrawingUnits is a millimetre-to-drawing-unit factor, so a pattern in any
        // other unit would draw at the wrong size.
        if (!pattern.Millimetres) {
            throw new CatalogueException("The pattern does not declare millimetres. Nothing was applied.");
        }
        // The hash covers the exact downloaded bytes. It goes into the tag, and its first 12
        // characters appear in the final message.
        string sha256 = EvreZaCatalogueReader.Sha256Of(bytes);

        ObjectId boundaryId = SelectClosedPolyline(editor);
        if (boundaryId.IsNull) {
            return;
        }
        // The file is installed before the transaction opens. The path returned is the one AutoCAD
        // resolves for the pattern name.
        string installed = PatternInstaller.Install(document.Database, pattern, bytes);

        Database database = document.Database;
        (double scale, bool assumed, string unit) = DrawingUnits.MillimetrePatternScale((int)database.Insunits);
        IReadOnlyList<string> tag = HatchTag.Values(package, size, finish, sha256, pattern);
        PatternKind appliedKind;

        using (document.LockDocument())
        using (Transaction transaction = database.TransactionManager.StartTransaction()) {
            AutoCadPolyline boundary = (AutoCadPolyline)transaction.GetObject(boundaryId, OpenMode.ForRead);
            // The hatch is added to whichever block owns the polyline, such as model space or a
            // layout, so it lands beside its boundary.
            BlockTableRecord space = (BlockTableRecord)transaction.GetObject(boundary.OwnerId, OpenMode.ForWrite);
            // The EVREZA app name must exist in the RegApp table before extended data filed under
            // it can be set on the hatch.
            RegisterApplication(database, transaction);

            AutoCadHatchSteps steps = new(database, transaction, space, boundary, boundaryId);
            // Degrees become radians here; 45° gives about 0.785398. The lambda turns AutoCAD
            // exceptions into their ErrorStatus text and returns null for any other exception.
            appliedKind = HatchRecipe.Run(steps, pattern.Name, scale, size.LayingAngleDegrees * Math.PI / 180.0,
                ex => ex is Autodesk.AutoCAD.Runtime.Exception acad ? acad.ErrorStatus.ToString() : null);
            Hatch hatch = steps.Hatch;

            using ResultBuffer xdata = new(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "EVREZA")
            );
            // After the app-name entry, each tag value follows as an ASCII string, in the order
            // HatchTag produced them.
            foreach (string value in tag) {
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, value));
            }
            hatch.XData = xdata;

            transaction.Commit();
        }

        editor.WriteMessage(
            $"\nEvreZa: applied {package.Manufacturer} {package.ProductName}, {size.Label}, {finish.Label}."
            + $"\nEvreZa: pattern {pattern.Name} (sha256 {sha256[..12]}, {appliedKind}), scale {scale:0.######} for {unit}, from {installed}."
            + "\nEvreZa: plank stagger and origin are a EvreZa drawing convention (INFERRED), not manufacturer-certified.");
        if (assumed) {
            editor.WriteMessage("\nEvreZa: this drawing has no units set (INSUNITS=0), so millimetres were assumed.");
        }
    }

    /// <summary>
    /// Lists the items numbered from 1. A single item is chosen without a prompt. The integer
    /// limits keep the answer between 1 and Count, and Value - 1 maps it back to the list: with 3
    /// items, typing 2 returns items[1].
    /// </summary>
    private static T? Choose<T>(Editor editor, string what, IReadOnlyList<T> items, Func<T, string> label) where T : class {
        editor.WriteMessage("\n" + what + ":");
        for (int index = 0; index < items.Count; index++) {
            editor.WriteMessage($"\n  {index + 1}. {label(items[index])}");
        }
        if (items.Count == 1) {
            editor.WriteMessage($"\nEvreZa: {what.ToLowerInvariant()} {label(items[0])} (the only one).");
            return items[0];
        }
        PromptIntegerOptions options = new($"\n{what} number [1-{items.Count}]") {
            LowerLimit = 1,
            UpperLimit = items.Count,
            AllowNone = false
        };
        PromptIntegerResult result = editor.GetInteger(options);
        return result.Status == PromptStatus.OK ? items[result.Value - 1] : null;
    }

    /// <summary>Asks on the command line until a closed polyline is picked; ObjectId.Null if the user cancels.</summary>
    private static ObjectId SelectClosedPolyline(Editor editor) {
        PromptEntityOptions options = new("\nSelect a closed polyline to hatch: ");
        options.SetRejectMessage("\nOnly a polyline can be hatched by EvreZa v0.");
        // Only the lightweight Polyline class is accepted by the pick.
        options.AddAllowedClass(typeof(AutoCadPolyline), true);
        while (true) {
            PromptEntityResult picked = editor.GetEntity(options);
            if (picked.Status != PromptStatus.OK) {
                return ObjectId.Null;
            }
            ObjectId id = picked.ObjectId;
            using OpenCloseTransaction peek = id.Database.TransactionManager.StartOpenCloseTransaction();
            if (((AutoCadPolyline)peek.GetObject(id, OpenMode.ForRead)).Closed) {
                return id;
            }
            // An open polyline prompts again instead of failing; only a cancelled pick leaves the
            // loop without a polyline.
            editor.WriteMessage("\nThat polyline is open. Close it (PEDIT > Close) or pick a closed one.");
        }
    }

    /// <summary>Registers the application name the hatch's extended data is filed under.</summary>
    private static void RegisterApplication(Database database, Transaction transaction) {
        RegAppTable regApps = (RegAppTable)transaction.GetObject(database.RegAppTableId, OpenMode.ForRead);
        if (regApps.Has("EVREZA")) {
            return;
        }
        // The table is opened for write only when the name is missing. The new record joins the
        // caller's transaction, so it commits with the hatch.
        regApps.UpgradeOpen();
        RegAppTableRecord record = new() { Name = "EVREZA" };
        regApps.Add(record);
        transaction.AddNewlyCreatedDBObject(record, true);
    }
}
