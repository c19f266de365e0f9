// Stand-in for AutoCAD's geometry types: see Runtime.cs.
namespace Autodesk.AutoCAD.Geometry;

/// <summary>A direction in 3D, such as an entity's normal.</summary>
public readonly record struct Vector3d(double X, double Y, double Z);
