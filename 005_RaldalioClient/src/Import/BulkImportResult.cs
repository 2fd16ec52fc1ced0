using System.Collections.Generic;

namespace Raldalio.Client.Import;

/// <summary>What an import run achieved.</summary>
public sealed record BulkImportResult(int Imported, int Remaining, IReadOnlyList<string> Failures);
