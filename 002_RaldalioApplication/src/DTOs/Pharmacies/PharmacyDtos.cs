using Raldalio.Application.DTOs.Medications;
using Raldalio.Core.Medications;

namespace Raldalio.Application.DTOs.Pharmacies;

/// <summary>Does this client sit at a pharmacy — and where to?</summary>
public sealed class PharmacySittingDto
{
    /// <summary>False unless a pharmacy is actively linked for the client — the client page shows nothing then, so the switch turns the whole feature off.</summary>
    public bool IsPharmacy { get; set; }
    /// <summary>
    /// Defaults to empty, not null, so the client page can show it without a null check.
    /// </summary>
    public string PharmacyName { get; set; } = "";
    /// <summary>The pharmacy's person, when this account is one — "you" in the AI's address book.</summary>
    public int? PersonId { get; set; }
    public string? PersonName { get; set; }
    /// <summary>
    /// A plain int, not an enum, so this shape does not limit its values.
    /// </summary>
    public int? Role { get; set; }
    public bool MayCheck { get; set; }
    /// <summary>When a check must land to reach today's connection.</summary>
    public DateTime? LocksAt { get; set; }
    /// <summary>
    /// Null when there is nothing to report.
    /// </summary>
    public string? Problem { get; set; }
}

public sealed class PharmacyCodeRequest
{
    /// <summary>
    /// The code request, the sign-in and reset shapes below make every field nullable, so a missing
    /// field binds to null rather than failing.
    /// </summary>
    public string? Code { get; set; }
}

/// <summary>A pharmacy person's sign-in — their own username and password.</summary>
public sealed class PharmacyPersonSignIn
{
    public string? Username { get; set; }
    public string? Password { get; set; }
}

/// <summary>The one-time code a pharmacy person's watch answers with — their username, their own.</summary>
public sealed class PharmacyPersonCode
{
    public string? Username { get; set; }
    public string? Code { get; set; }
}

/// <summary>A pharmacy person who cannot remember — the manager's answer, then the three-part confirmation.</summary>
public sealed class PharmacyPasswordResetAsk
{
    public string? Username { get; set; }
}

public sealed class PharmacyPasswordResetConfirm
{
    /// <summary>
    /// All three parts travel in one body.
    /// </summary>
    public string? Username { get; set; }
    public string? Code { get; set; }
    public string? NewPassword { get; set; }
}

/// <summary>What one pharmacy action came back with.</summary>
public sealed class PharmacyAppResultDto
{
    /// <summary>The redo code — what a click means now.</summary>
    public string? Problem { get; set; }
    /// <summary>The done code — what landed.</summary>
    public string? Done { get; set; }
    /// <summary>For the prior-notice ask: the request the person confirms.</summary>
    public int? RequestId { get; set; }
    /// <summary>For the prior-notice ask: who received it.</summary>
    public string? SentTo { get; set; }
}

/// <summary>Does this account have a pharmacy watch on — and under whose username?</summary>
public sealed class PharmacyLoginStateDto
{
    /// <summary>
    /// When IsOn is false, Username has nothing to name.
    /// </summary>
    public bool IsOn { get; set; }
    public string? Username { get; set; }
}

/// <summary>The login's reply — the redo code for its text, or the done code and the account it left behind.</summary>
public sealed class PharmacyLoginResultDto
{
    /// <summary>The redo code — what the screen says before any login.</summary>
    public string? Problem { get; set; }
    /// <summary>The done code — what the screen says once the watch is on.</summary>
    public string? Done { get; set; }
    /// <summary>The username the watch is signed in as, carried into the password office.</summary>
    public string? Username { get; set; }
    public string? Password { get; set; }
}

/// <summary>One client the pharmacy tracks — who they are, and their list.</summary>
public sealed class PharmacyClientRowDto
{
    /// <summary>The number the box and the cupboard use.</summary>
    public int ClientId { get; set; }
    /// <summary>
    /// Defaults to empty. DateOfBirth and Nhi are nullable because a client may lack them.
    /// </summary>
    public string Name { get; set; } = "";
    public DateTime? DateOfBirth { get; set; }
    /// <summary>Today's New Zealand health number — the reference on a medicine label.</summary>
    public string? Nhi { get; set; }
    /// <summary>
    /// A count of medicines, not a list. WaitingForCheck is a count too.
    /// </summary>
    public int Medicines { get; set; }
    /// <summary>How many pushes sit in their tray waiting for the check.</summary>
    public int WaitingForCheck { get; set; }
}

/// <summary>One client's page in the pharmacy app — who they are and the chart the service has recorded.</summary>
public sealed class PharmacyClientPageDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public DateTime? DateOfBirth { get; set; }
    /// <summary>The New Zealand health number, carried from the service at the link.</summary>
    public string? Nhi { get; set; }
    /// <summary>
    /// Starts as an empty chart, so the page never carries a null Chart when the property is
    /// omitted.
    /// </summary>
    public ClientChartDto Chart { get; set; } = new();
}

/// <summary>
/// One linked client ↔ linked pharmacy placement: where they are medicated from and for how long.
/// </summary>
public class PharmacyClientAssignmentDto
{
    /// <summary>
    /// PharmacyOrganizationId and ServiceClientId tie the placement to one pharmacy and one client.
    /// </summary>
    public int Id { get; set; }
    public int PharmacyOrganizationId { get; set; }
    public int ServiceClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, separate from ServiceClientId.
    /// </summary>
    public string? ClientNumber { get; set; }

    /// <summary>When this placement ran from (the client's MedicinesStartDate).</summary>
    public DateTime EntryDate { get; set; }

    /// <summary>
    /// When the placement ended — <c>null</c> while the client is still there. Set automatically when
    /// the record's person leaves; can also be ended by hand for a pharmacy that simply lost them.
    /// </summary>
    public DateTime? ExitDate { get; set; }

    public string? Notes { get; set; }

    /// <summary>True while the client is still placed here (no exit date).</summary>
    public bool IsActive => ExitDate is null;
}

/// <summary>The provider-side body for creating or correcting a placement.</summary>
public class SavePharmacyClientAssignmentRequest
{
    /// <summary>
    /// Both ids are non-nullable, so a missing one binds to 0.
    /// </summary>
    public int PharmacyOrganizationId { get; set; }
    public int ServiceClientId { get; set; }

    /// <summary>When the placement ran from; defaults to today on the remote side if left at <c>default</c>.</summary>
    public DateTime EntryDate { get; set; }

    /// <summary>
    /// Leaving ExitDate null keeps the placement active, as IsActive reads it.
    /// </summary>
    public DateTime? ExitDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>One slot on an add-medicine sheet — nine slots and seven days render as a microlite stamp.</summary>
public sealed class MedicineSlotRequest
{
    /// <summary>
    /// Nullable: a slot with no round still parses.
    /// </summary>
    public MedicationRound? Round { get; set; }

    /// <summary>The days as a 7-bit mask, Monday = bit 0 — 127 is every day.</summary>
    public int Days { get; set; } = 127;
}

/// <summary>The room's standard add — the same sheet the service's Medicines drawer opens here.</summary>
public class AddMedicineRequest
{
    public string? Name { get; set; }
    public string? Dosage { get; set; }
    /// <summary>
    /// Route and Frequency are non-nullable enums, so if they are omitted they bind to the zero
    /// member.
    /// </summary>
    public MedicationRoute Route { get; set; }
    public MedicationFrequency Frequency { get; set; }
    public bool IsPrn { get; set; }
    /// <summary>
    /// Paired with IsPrn. It is left null on a scheduled medicine.
    /// </summary>
    public string? PrnIndication { get; set; }
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public bool IsCritical { get; set; }
    /// <summary>
    /// Nullable: no review date set.
    /// </summary>
    public DateTime? NextReviewOn { get; set; }

    /// <summary>One per tick on the sheet — a PRN has none, a scheduled medicine at least one.</summary>
    public List<MedicineSlotRequest> Slots { get; set; } = new();

    /// <summary>Labels the service has set up for this client — sticky line, stub tags, session tags.</summary>
    public List<int> LabelIds { get; set; } = new();
    /// <summary>
    /// Null when no override is given.
    /// </summary>
    public string? AllergyOverrideReason { get; set; }
    /// <summary>The sheet's tracking number — an Add keyed twice stays one entry.</summary>
    public string? ClientRequestId { get; set; }
}

/// <summary>One pack on a written prescription — its own name, span, supply period, and next supply date.</summary>
public sealed class PrescriptionPackRequest
{
    /// <summary>The sheet's key for the pack — its name, and a blank name'S "Current".</summary>
    public string? Key { get; set; }
    public string? Name { get; set; }
    public DateTime? StartsOn { get; set; }
    public DateTime? EndsOn { get; set; }

    /// <summary>
    /// Each pack may carry its own supply period and next-supply date. A line may carry its own
    /// too.
    /// </summary>
    public SupplyPeriod? SupplyPeriod { get; set; }
    public DateTime? NextSupplyOn { get; set; }
    /// <summary>
    /// Nullable, kept apart from 0 supplies left.
    /// </summary>
    public int? SuppliesRemaining { get; set; }
}

/// <summary>One line on a written prescription — the merged entry table's shape, minus the rooms.</summary>
public sealed class PrescriptionLineRequest
{
    /// <summary>Zero for a new medicine; the entry's id when the row is a running one carried on.</summary>
    public int EntryId { get; set; }

    /// <summary>Which pack it shows in — normally the same key as its own pack's.</summary>
    public string? PackKey { get; set; }

    /// <summary>The little line in brackets — split into quantity, instructions, and anything spare, the way the room's entry is.</summary>
    public string? Notes { get; set; }

    /// <summary>Prescription long cycles can run their own supply period and next-supply date on one line.</summary>
    public SupplyPeriod? SupplyPeriod { get; set; }
    public DateTime? NextSupplyOn { get; set; }
    public int? SuppliesRemaining { get; set; }
}

/// <summary>
/// One written prescription, in the document the doctor or nurse wrote: packs, the lines under
/// them, and the cycle's bounds. The same shape as the room's "New medicines" table, sitting
/// beside it with its own coloured background; running lines come along by id.
/// </summary>
public sealed class AddPrescriptionRequest
{
    public string? PrescriberName { get; set; }
    public string? PrescriberRegistration { get; set; }
    /// <summary>
    /// The prescription's dates are all nullable, so any of them can be left off the form.
    /// </summary>
    public DateTime? PrescribedOn { get; set; }
    public DateTime? SuppliedOn { get; set; }
    public DateTime? EndsOn { get; set; }

    /// <summary>Circled text the pdf pass put outside the table — the sheet's footing line, which the clinician's note reads too.</summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Lines point to packs through PackKey, not through nesting, so the two lists are sent side by
    /// side.
    /// </summary>
    public List<PrescriptionPackRequest> Packs { get; set; } = new();
    public List<PrescriptionLineRequest> Lines { get; set; } = new();
    public string? AllergyOverrideReason { get; set; }
    /// <summary>
    /// A plain bool that defaults to false when omitted.
    /// </summary>
    public bool ConfirmOverdueReview { get; set; }

    /// <summary>The sheet's tracking number for the whole form — one written prescription once.</summary>
    public string? ClientRequestId { get; set; }
}
