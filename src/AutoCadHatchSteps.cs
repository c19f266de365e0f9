/*
 * Builds one hatch inside a transaction and a block record that the caller supplies. The boundary
 * polyline is used in two ways: its plane sets the hatch's normal and elevation, and its ObjectId
 * becomes the single outer loop. AppendToSpace must run first because every later step works on
 * the Hatch property it sets. Nothing here commits, so the whole hatch stands or falls with the
 * caller's transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using EvreZa.AutoCad.Core;
using AutoCadPolyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace EvreZa.AutoCad.Addin;

/// <summary>
/// The AutoCAD backend for <see cref="IHatchSteps"/>: each step of the hatch recipe, run against the
/// transaction it was given. AutoCAD reports every failure as an exception.
/// </summary>
internal sealed class AutoCadHatchSteps : IHatchSteps {
    private readonly Database database;
    private readonly Transaction transaction;
    private readonly BlockTableRecord space;
    private readonly AutoCadPolyline boundary;
    private readonly ObjectId boundaryId;

    public AutoCadHatchSteps(Database database, Transaction transaction, BlockTableRecord space, AutoCadPolyline boundary, ObjectId boundaryId) {
        this.database = database;
        this.transaction = transaction;
        this.space = space;
        this.boundary = boundary;
        this.boundaryId = boundaryId;
    }

    /// <summary>
    /// Stays null until AppendToSpace runs, so calling any other step first throws a
    /// NullReferenceException.
    /// </summary>
    public Hatch Hatch { get; private set; } = null!;

    public void AppendToSpace() {
        Hatch hatch = new();
        hatch.SetDatabaseDefaults(database);
        // Normal and elevation are copied from the boundary so the hatch lies in the same plane as
        // the loop it will take from the polyline.
        hatch.Normal = boundary.Normal;
        hatch.Elevation = boundary.Elevation;
        space.AppendEntity(hatch);
        // Registering the hatch with the transaction means it is committed or discarded together
        // with everything else the caller does there.
        transaction.AddNewlyCreatedDBObject(hatch, true);
        Hatch = hatch;
    }

    public void SetPattern(PatternKind kind, string name) {
        // PatternKind.Hatch maps to CustomDefined, so AutoCAD looks up a .pat file of that name on
        // its search path; every other kind maps to PreDefined.
        Hatch.SetHatchPattern(kind == PatternKind.Hatch ? HatchPatternType.CustomDefined : HatchPatternType.PreDefined, name);
    }

    public void SetScaleAndAngle(double scale, double angleRadians) {
        Hatch.PatternScale = scale;
        Hatch.PatternAngle = angleRadians;
    }

    public void MakeAssociative() {
        Hatch.Associative = true;
    }

    public void AppendOutermostLoop() {
        // The loop refers to the boundary by id rather than by copied geometry.
        Hatch.AppendLoop(HatchLoopTypes.Default | HatchLoopTypes.Outermost, new ObjectIdCollection([boundaryId]));
    }

    public void Evaluate() {
        Hatch.EvaluateHatch(true);
    }
}
