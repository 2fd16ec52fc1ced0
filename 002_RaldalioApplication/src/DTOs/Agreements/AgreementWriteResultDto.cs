using Raldalio.Core.Agreements;

namespace Raldalio.Application.DTOs.Agreements;

/// <summary>
/// Outcome of a write: Problem set means it failed and Record may be absent.
/// </summary>
public class AgreementWriteResultDto
{
    public string? Problem { get; set; }

    public AgreementRecordDto? Record { get; set; }

    /// <summary>True when the document was taken away (discard).</summary>
    public bool Discarded { get; set; }
}
