namespace EvreZa.AutoCad.Core;

/// <summary>A catalogue or pattern failure told in one plain sentence, which the command prints as it is.</summary>
public sealed class CatalogueException(string message) : Exception(message) {
}
