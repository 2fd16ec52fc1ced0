using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

/// <summary>
/// One dated, stated piece of a register - a review of a contract or of a risk.
///
/// One table rather than one per kind, because a review is the same shape whatever it
/// reviews, and <see cref="Register"/> is what says which row it is.
/// </summary>
public class GovEntry
{
    public int Id { get; set; }
    public GovRegister Register { get; set; }
    /// <summary>
    /// The row within the register that Register names.
    /// </summary>
    public int RecordId { get; set; }

    /// <summary>When the review happened, as the document dates it.</summary>
    public DateTime OnDate { get; set; }

    /// <summary>What the subject is, at the time - sparse.</summary>
    public string? State { get; set; }
    public string Text { get; set; } = "";
    public int? FileId { get; set; }
    /// <summary>
    /// When the entry was recorded, as opposed to OnDate.
    /// </summary>
    public DateTime At { get; set; }
    public int ById { get; set; }
}
