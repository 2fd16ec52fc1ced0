namespace ValraNix.DocumentStorage.Abstractions;

/// <summary>
/// Where a document lives — the owning root of its storage path. Each segment becomes one
/// directory level under the provider's base folder, producing a uniform, environment
/// agnostic layout:
///
///   tenants/{TenantId}/{EntityType}/{EntityId}/{Category}/{Year}/{Month}/{guid}-{name}.{ext}
/// </summary>
/// <param name="TenantId">Owning tenant's identifier — first partition level, so a tenant can
/// always be wiped (or exported) with a single prefix delete.</param>
/// <param name="EntityType">The kind of entity that owns the document (e.g. "ClientProfile", "Order").</param>
/// <param name="EntityId">That entity's identifier.</param>
/// <param name="Category">Document category (e.g. "Receipt", "Avatar", "Invoice").</param>
/// <remarks>
/// Every segment is validated by DocumentPathGenerator: letters, digits, '_', '-', '.' only —
/// no separators, no traversal ("..", "."). A location that fails throws immediately rather
/// than minting a path that could escape the tenant subtree.
/// </remarks>
public sealed record DocumentLocation(string TenantId, string EntityType, string EntityId, string Category);
