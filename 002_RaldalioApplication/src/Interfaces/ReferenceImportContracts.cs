namespace Raldalio.Application.Interfaces;

/// <summary>Thrown when a foreign-authority write or delete is requested.</summary>
public sealed class ReferenceWriteRefusedException(string message) : Exception(message);

/// <summary>
/// The precondition a <c>replayStamp</c> asserts: the item, the version of
/// the writer, and the schema version.
/// </summary>
public sealed record ReplayStamp(string ItemId, string WriterVersion, int SchemaVersion);
