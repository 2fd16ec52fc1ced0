using System;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One sent offer: which requested version went out, and what the person did
/// about it. The approval block (approver, time, until) lives on the row; the
/// fill is an ordinary form-type record, [FormRecordId].
///
/// [AgreementVersionId] is the form-type version of the agreement shown around
/// the fill (0 when there is no agreement).
///
/// One invitation can carry any number of offers.
///
/// [Fingerprint] is a stamp of what the form could see around the fill as it
/// was sent; [Values] are the fills.
/// </summary>
public class FormEmploymentOffer
{
    /// <summary>
    /// Upper bound on the length of the Values JSON text; the default "{}" is an empty object, so a
    /// new offer carries no fills.
    /// </summary>
    public const int MaxValuesLength = 4000;

    public const int MaxNameLength = 120;

    public const int MaxTitleLength = 120;

    public int Id { get; set; }

    public int InvitationId { get; set; }

    public int FormRecordId { get; set; }

    public int OfferVersionId { get; set; }

    /// <summary>
    /// Which version of the recipient agreement travelled around the form (0 = none).
    /// </summary>
    public int AgreementVersionId { get; set; }

    /// <summary>
    /// Fills as JSON text, starting as the empty object "{}" rather than null, so readers can
    /// always parse it.
    /// </summary>
    public string Values { get; set; } = "{}";

    public string Fingerprint { get; set; } = "";

    /// <summary>
    /// Approver block: ApprovedByName and ApprovedByTitle hold the name and title as they stood at
    /// approval, not looked up later.
    /// </summary>
    public int ApprovedByUserId { get; set; }

    public string ApprovedByName { get; set; } = "";

    public string ApprovedByTitle { get; set; }

    public DateTime ApprovedAt { get; set; }

    /// <summary>
    /// Null when the offer has no acceptance deadline.
    /// </summary>
    public DateTime? AcceptBy { get; set; }

    /// <summary>What the person asked when they did not act — shown to the approver.</summary>
    public string Question { get; set; }

    public DateTime? QuestionAt { get; set; }

    /// <summary>The code fingerprint as mailed; never the code itself.</summary>
    public string CodeHash { get; set; }

    /// <summary>
    /// CodeSentAt and CodeExpiresAt are both null until a code has been mailed.
    /// </summary>
    public DateTime? CodeSentAt { get; set; }

    public DateTime? CodeExpiresAt { get; set; }

    /// <summary>
    /// Wrong code entries counted against the current code.
    /// </summary>
    public int CodeMisses { get; set; }

    /// <summary>
    /// Null until accepted; AcceptedName and AcceptedVia are filled at the same time.
    /// </summary>
    public DateTime? AcceptedAt { get; set; }

    public string AcceptedName { get; set; }

    public string AcceptedVia { get; set; }

    /// <summary>Tick labels that were visible (and ticked) at acceptance — and their version. Audit only. JSON: [{ "label", "version" }].</summary>
    public string Confirmations { get; set; }

    /// <summary>
    /// Null when no copy document was kept.
    /// </summary>
    public Guid? CopyDocumentId { get; set; }

    public DateTime CreatedAt { get; set; }
}
