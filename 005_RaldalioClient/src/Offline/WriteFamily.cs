namespace Raldalio.Client.Offline;

/// <summary>
/// One write family: its id (P01, O59, ...), its name, its category as a whole, and the held-item
/// family ("notes", "journals") its writes are kept under while the service cannot be reached.
/// </summary>
public sealed record WriteFamily(string Id, string Name, WriteCategory Category, string? HeldFamily = null);

/// <summary>A calling member, the family it is mapped to (<c>null</c> when unmapped), and its category.</summary>
public sealed record WriteFamilyEntry(string Member, WriteFamily? Family, WriteCategory Category);
