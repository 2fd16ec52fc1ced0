namespace Raldalio.Client.Offline;

/// <summary>One write family: its id (P01, O59, ...), its name, and its category as a whole.</summary>
public sealed record WriteFamily(string Id, string Name, WriteCategory Category);

/// <summary>A calling member, the family it is mapped to (<c>null</c> when unmapped), and its category.</summary>
public sealed record WriteFamilyEntry(string Member, WriteFamily? Family, WriteCategory Category);
