using System.Security.Cryptography;
using System.Text.Json;

namespace EvreZa.AutoCad.Core;

/// <summary>
/// Reads catalogue.example through the fetch it is given. Every failure, from the fetch or the JSON,
/// becomes a CatalogueException, so the command never mistakes a network error for a disk one.
/// </summary>
public sealed class EvreZaCatalogueReader(Func<Uri, int, byte[]> fetch) {
    private static readonly Uri Root = new("https://catalogue.example/");
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public IReadOnlyList<CatalogueProduct> ListProducts() => Read<List<CatalogueProduct>>("products.json");

    public ProductPackage ReadPackage(string productId) => Read<ProductPackage>("products/" + Uri.EscapeDataString(productId) + ".json");

    /// <summary>The pattern's bytes, only once they match the SHA-256 that the package gives for the size.</summary>
    public byte[] ReadPatternFile(ProductPackage package, ProductSize size) {
        byte[] bytes = Fetch("patterns/" + Uri.EscapeDataString(size.PatternFile!), 1 << 20);
        if (Sha256Of(bytes) != size.PatternSha256?.ToLowerInvariant()) {
            throw new CatalogueException($"The pattern file for {package.ProductName} {size.Label} does not match the catalogue's SHA-256, so it was not used. Nothing was applied.");
        }
        return bytes;
    }

    public static string Sha256Of(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    private T Read<T>(string path) {
        byte[] bytes = Fetch(path, 1 << 20);
        try {
            return JsonSerializer.Deserialize<T>(bytes, Json) ?? throw new JsonException();
        } catch (JsonException) {
            throw new CatalogueException($"The catalogue's {path} could not be read. Try again later, or update EvreZa for AutoCAD.");
        }
    }

    private byte[] Fetch(string path, int maximumBytes) {
        try {
            return fetch(new Uri(Root, path), maximumBytes);
        } catch (Exception ex) {
            throw new CatalogueException($"catalogue.example could not be reached ({ex.Message}). Try again later.");
        }
    }
}
