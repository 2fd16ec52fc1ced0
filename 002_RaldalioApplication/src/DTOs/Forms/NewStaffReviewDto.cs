/*
 * Immutable review record for one new-staff row, holding saved names, headed sections, bank
 * account check state, an optional match, permissions and attached documents. Strings and lists
 * default to empty rather than null, and Row defaults to a new instance, except where a field is
 * declared nullable.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record NewStaffReviewDto
{
    public NewStaffRowDto Row { get; init; } = new();
    public string SavedAs { get; init; } = "";
    public string SavedLegalName { get; init; } = "";
    public string PreferredLeftOff { get; init; } = "";
    public string SubLine { get; init; } = "";
    public List<NewStaffSectionDto> Sections { get; init; } = [];

    public string BankAccount { get; init; } = "";
    public bool BankChecked { get; init; }
    public string? BankCheckedBy { get; init; }
    public DateTime? BankCheckedAt { get; init; }
    public bool CanCheckBank { get; init; }

    public NewStaffMatchDto? Match { get; init; }
    public bool CanCreate { get; init; }
    public string Held { get; init; } = "";
    public bool ForAnotherPerson { get; init; }

    /// <summary>
    /// The May flags are nullable bools, so null stays distinct from false.
    /// </summary>
    public bool? MayCreate { get; init; }
    public string? CreateNeeds { get; init; }
    public bool? MayApply { get; init; }
    public string? ApplyNeeds { get; init; }
    public bool? MayDeclineMatch { get; init; }
    /// <summary>When the detail and the document are removed on their own.</summary>
    public DateTime DeletesOn { get; init; }
    public List<FormDocumentDto> Documents { get; init; } = [];
}
