/*
 * Drives the EVREZA command and its parts through a shared Database, a temporary roamable root and
 * the HTTPS catalogue. The constructor points HostApplicationServices.Current at a fresh temp
 * folder and commits one closed and one open polyline into the current space. Command tests feed
 * typed answers through Run and read back the editor's output and the drawing's hatches. Tests
 * must run one at a time because HostApplicationServices.Current and the active document are
 * static.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using EvreZa.AutoCad.Addin;
using EvreZa.AutoCad.Core;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// The stand-in host's documents and folders are process-wide, as AutoCAD's are.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreZa.AutoCad.Tests;

/// <summary>EVREZA and the rules it rests on, in the stand-in AutoCAD against the stand-in catalogue.</summary>
public sealed class EvreZaTests : IDisposable {
    private static readonly AutoCadPattern Pattern = new("EVZ_T", true);
    /// <summary>
    /// The ;%EVREZA line is what WrittenByEvreZa looks for, so Install treats these bytes as its
    /// own.
    /// </summary>
    private static readonly byte[] PatternBytes = "*EVZ_T,test\n;%EVREZA 2\n"u8.ToArray();
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    private readonly Database database = new();
    private readonly Polyline closed = new() { Closed = true };
    private readonly Polyline open = new();

    public EvreZaTests() {
        HostApplicationServices.Current = new(root);
        using Transaction transaction = database.TransactionManager.StartTransaction();
        Space(transaction).AppendEntity(closed);
        Space(transaction).AppendEntity(open);
        // Without this Commit, the transaction's Dispose would remove both polylines again.
        transaction.Commit();
    }

    private string Support => Path.Combine(root, "Support");

    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void EvrezaHatchesTheClosedPolylineInTheChosenSize() {
        database.Insunits = UnitsValue.Inches;
        // Answers go line by line to the prompts; the open polyline's handle comes first, so it is
        // rejected and the prompt repeats until the closed one is given.
        Assert.Contains("That polyline is open.", Run($"1\n1\n2\n{open.Handle}\n{closed.Handle}\n"));

        Hatch hatch = Assert.Single(Hatches());
        Assert.Equal((HatchPatternType.CustomDefined, "EVZ_OAK_120", true), (hatch.PatternType, hatch.PatternName, hatch.Associative));
        // An inch drawing (INSUNITS 1) gets 1/25.4 from MillimetrePatternScale; the angle is in
        // radians, π/2 being 90°.
        Assert.Equal((1 / 25.4, Math.PI / 2), (hatch.PatternScale, hatch.PatternAngle));
        (HatchLoopTypes type, ObjectIdCollection ids) = Assert.Single(hatch.Loops);
        Assert.Equal((HatchLoopTypes.Outermost, closed.ObjectId), (type, Assert.Single(ids)));
        byte[] served = HttpsFetch.Fetch(new Uri("https://catalogue.example/patterns/EVZ_OAK_120.pat"), 4096);
        Assert.Equal(served, File.ReadAllBytes(Path.Combine(Support, "EVZ_OAK_120.pat")));
        // The registered application name comes first, then HatchTag.Values in its order, ending
        // with the hash of the served bytes.
        Assert.Equal(["EVREZA", "oak-plank", "2026.2", "oak-120", "White lacquer", "EVZ_OAK_120", EvreZaCatalogueReader.Sha256Of(served)],
            hatch.XData!.AsArray().Select(v => v.Value));
    }

    [Theory]
    [InlineData("2\n", "Slate Tile has no EvreZa hatch pattern in its current release yet. Nothing was applied.")]
    [InlineData("3\n", "The pattern does not declare millimetres. Nothing was applied.")]
    [InlineData("1\n1\n2\n\n", "Select a closed polyline to hatch: ")]
    public void EvrezaEndsWithNothingApplied(string answers, string end) {
        Assert.EndsWith(end, Run(answers));
        Assert.Empty(Hatches());
        // The constructor never creates Support, so its absence shows that no pattern file was
        // written.
        Assert.False(Directory.Exists(Support));
    }

    [Fact]
    public void EvrezaWithNoDrawingOpenEndsSilently() {
        Application.DocumentManager.MdiActiveDocument = null;
        // Passes if Run returns without throwing when no drawing is active.
        new EvreZaCommand().Run();
    }

    [Fact]
    public void ReaderOffersPatternedSizesWithTheirFinishesAndRefusesAWrongHash() {
        EvreZaCatalogueReader reader = new(HttpsFetch.Fetch);
        ProductPackage package = reader.ReadPackage("oak-plank");

        Assert.Equal(["oak-120", "oak-180"], package.PatternSizes.Select(s => s.ConfigurationId));
        Assert.Equal(["Natural oil"], package.FinishesFor("oak-180").Select(f => f.Label));
        // The with-expression copies the size with a PatternSha256 that the fetched bytes do not
        // hash to, so ReadPatternFile throws instead of returning them.
        ProductSize tampered = package.PatternSizes[0] with { PatternSha256 = new string('0', 64) };
        Assert.Throws<CatalogueException>(() => reader.ReadPatternFile(package, tampered));
    }

    [Fact]
    public void ReaderTurnsAFailedFetchAndBrokenJsonIntoCatalogueExceptions() {
        Assert.Throws<CatalogueException>(() => new EvreZaCatalogueReader((_, _) => throw new HttpRequestException("refused")).ListProducts());
        // "[{" is cut-off JSON; the JsonException from Deserialize becomes a CatalogueException in
        // Read.
        Assert.Throws<CatalogueException>(() => new EvreZaCatalogueReader((_, _) => "[{"u8.ToArray()).ListProducts());
    }

    [Fact]
    public void PatternReadsItsNameAndUnitsAndRefusesAFileWithNone() {
        // CRLF lines end up without their \r because Lines splits on \n with TrimEntries; the
        // leading comment line is skipped because it has no '*'.
        AutoCadPattern pattern = AutoCadPattern.Parse("; oak\r\n*EVZ_T,test\r\n;%UNITS=MM\r\n"u8.ToArray());

        Assert.Equal(("EVZ_T", "EVZ_T.pat", true), (pattern.Name, pattern.FileName, pattern.Millimetres));
        Assert.Throws<CatalogueException>(() => AutoCadPattern.Parse("; none\n"u8.ToArray()));
    }

    [Fact]
    public void DrawingUnitsAssumeMillimetresScaleInchesAndRefuseOthers() {
        Assert.Equal((1.0, true, "millimetres"), DrawingUnits.MillimetrePatternScale(0));
        Assert.Equal((1 / 25.4, false, "inches"), DrawingUnits.MillimetrePatternScale(1));
        // INSUNITS 3 matches no case in the switch, so the default arm throws.
        Assert.Throws<CatalogueException>(() => DrawingUnits.MillimetrePatternScale(3));
    }

    [Fact]
    public void HatchRecipeNamesTheRefusedStepAndPassesOtherFailuresOn() {
        using Transaction transaction = database.TransactionManager.StartTransaction();
        // A local function, so each Run gets its own steps over the same uncommitted transaction.
        AutoCadHatchSteps Steps() => new(database, transaction, Space(transaction), closed, closed.ObjectId);

        HatchStepException refused = Assert.Throws<HatchStepException>(() => HatchRecipe.Run(Steps(), "EVZ_T", 1, 0, _ => "refused"));
        Assert.Equal(("refused", "SetPattern"), (refused.Reason, refused.Step));
        // No EVZ_T.pat is on the support path, so FindFile in SetHatchPattern throws; with
        // reasonOf giving null, that Runtime.Exception escapes unchanged.
        Assert.Throws<Autodesk.AutoCAD.Runtime.Exception>(() => HatchRecipe.Run(Steps(), "EVZ_T", 1, 0, _ => null));
    }

    [Fact]
    public void InstallerKeepsAForeignFileAndReplacesItsOwn() {
        string path = Path.Combine(Directory.CreateDirectory(Support).FullName, "EVZ_T.pat");
        // This file has no ;%EVREZA line, so Install must refuse it and leave its text as it was.
        File.WriteAllText(path, "*EVZ_T,foreign\n");
        Assert.Throws<CatalogueException>(Install);
        Assert.Equal("*EVZ_T,foreign\n", File.ReadAllText(path));

        // With the marker present, the file counts as EvreZa's and is overwritten with
        // PatternBytes.
        File.WriteAllText(path, "*EVZ_T,older\n;%EVREZA 1\n");
        Assert.Equal(path, Install());
        Assert.Equal(PatternBytes, File.ReadAllBytes(path));
    }

    [Fact]
    public void InstallerRefusesAFileThatAutoCadWouldNotRead() {
        List<string> searched = HostApplicationServices.Current.SupportPath;
        // With the search path emptied, AutoCAD would never find the installed file.
        searched.Clear();
        Assert.Contains("does not search", Assert.Throws<CatalogueException>(Install).Message);

        string earlier = Directory.CreateDirectory(Path.Combine(root, "Earlier")).FullName;
        File.WriteAllText(Path.Combine(earlier, "EVZ_T.pat"), "*EVZ_T,shadow\n");
        searched.AddRange([earlier, Support]);
        // Earlier comes before Support, so FindFile would return its EVZ_T.pat first.
        Assert.Contains("would use a different", Assert.Throws<CatalogueException>(Install).Message);
    }

    [Fact]
    public void FetchRefusesPlainHttpAndOversizedResponses() {
        Assert.Throws<InvalidOperationException>(() => HttpsFetch.Fetch(new Uri("http://catalogue.example/products.json"), 4096));
        // The JSON file is longer than 10 bytes, so the size limit is exceeded.
        Assert.Throws<HttpRequestException>(() => HttpsFetch.Fetch(new Uri("https://catalogue.example/products.json"), 10));
    }

    /// <summary>
    /// Installs a fresh Document on the shared database as the active one and returns everything
    /// the command wrote.
    /// </summary>
    private string Run(string answers) {
        Document document = new(database);
        document.Editor.Input = new StringReader(answers);
        document.Editor.Output = new StringWriter();
        Application.DocumentManager.MdiActiveDocument = document;
        new EvreZaCommand().Run();
        return document.Editor.Output.ToString()!;
    }

    private string Install() => PatternInstaller.Install(database, Pattern, PatternBytes);

    private BlockTableRecord Space(Transaction transaction) => (BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite);

    private Hatch[] Hatches() {
        using Transaction transaction = database.TransactionManager.StartTransaction();
        // Enumerating the space yields only objects it owns, so hatches added by the command show
        // up here.
        return Space(transaction).Select(id => transaction.GetObject(id, OpenMode.ForRead)).OfType<Hatch>().ToArray();
    }
}
