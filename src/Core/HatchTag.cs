namespace EvreZa.AutoCad.Core;

/// <summary>The XData strings that record where a hatch came from.</summary>
public static class HatchTag {
    public static IReadOnlyList<string> Values(ProductPackage package, ProductSize size, ProductFinish finish, string sha256, AutoCadPattern pattern) =>
        [package.ProductId, package.Release, size.ConfigurationId, finish.Label, pattern.Name, sha256];
}
