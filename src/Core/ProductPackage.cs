namespace EvreZa.AutoCad.Core;

/// <summary>A product as products.json lists it.</summary>
public sealed record CatalogueProduct(string ProductId, string ManufacturerName, string ProductName);

/// <summary>A product's current release: its sizes and the finishes each is offered in.</summary>
public sealed record ProductPackage(string ProductId, string Manufacturer, string ProductName, string Release,
    IReadOnlyList<ProductSize> Sizes, IReadOnlyList<ProductFinish> Finishes) {
    public IReadOnlyList<ProductSize> PatternSizes => Sizes.Where(s => s.PatternFile is not null).ToList();

    public IReadOnlyList<ProductFinish> FinishesFor(string configurationId) =>
        Finishes.Where(f => f.ConfigurationIds.Contains(configurationId)).ToList();
}

/// <summary>A size of a product; PatternFile and PatternSha256 are null where it has no hatch pattern.</summary>
public sealed record ProductSize(string ConfigurationId, string Label, double LayingAngleDegrees, string? PatternFile, string? PatternSha256);

/// <summary>A finish and the configuration ids of the sizes it is offered for.</summary>
public sealed record ProductFinish(string Label, IReadOnlyList<string> ConfigurationIds);
