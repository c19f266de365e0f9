// The host's part: a drawing in the INSUNITS given (millimetres by default) with a closed and an open
// polyline, made active; the method marked EVREZA is run as AutoCAD runs it, then the hatches are printed.
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using EvreZa.AutoCad.Addin;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// Builds a drawing holding one closed and one open polyline and makes it the active document. It
// then runs the single method whose command attribute is EVREZA, and prints each hatch in the
// current space. The first argument, if given, is read as a raw INSUNITS number, so any value,
// such as 5 for centimetres, can be passed.
Database database = new() { Insunits = args.Length > 0 ? (UnitsValue)int.Parse(args[0]) : UnitsValue.Millimeters };
using (Transaction transaction = database.TransactionManager.StartTransaction()) {
    BlockTableRecord space = (BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite);
    foreach (bool closed in new[] { true, false }) {
        Polyline polyline = new() { Closed = closed };
        space.AppendEntity(polyline);
        transaction.AddNewlyCreatedDBObject(polyline, true);
        // The editor picks an entity by its typed handle, so these handles are what a user answers
        // at the prompt.
        Console.WriteLine($"{(closed ? "Closed" : "Open")} polyline: handle {polyline.Handle}");
    }
    // Without Commit, disposing the transaction removes every object added since it began.
    transaction.Commit();
}
Application.DocumentManager.MdiActiveDocument = new Document(database);

// Single throws if no method, or more than one, carries the EVREZA name.
MethodInfo command = typeof(EvreZaCommand).Assembly.GetTypes().SelectMany(t => t.GetMethods())
    .Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == "EVREZA");
// The command is an instance method, so its class needs a parameterless constructor.
command.Invoke(Activator.CreateInstance(command.DeclaringType!), null);
Console.WriteLine();

using Transaction reading = database.TransactionManager.StartTransaction();
foreach (ObjectId id in (BlockTableRecord)reading.GetObject(database.CurrentSpaceId, OpenMode.ForRead)) {
    if (reading.GetObject(id, OpenMode.ForRead) is Hatch hatch) {
        Console.WriteLine($"Hatch {hatch.Handle}: {hatch.PatternName} ({hatch.PatternType}), scale {hatch.PatternScale:0.######}, angle "
            + $"{hatch.PatternAngle:0.####} rad, associative {hatch.Associative}, XData {string.Join(" | ", hatch.XData!.AsArray().Select(v => v.Value))}");
    }
}
