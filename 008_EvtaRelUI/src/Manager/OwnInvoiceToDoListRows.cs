using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What a contractor invoice awaiting its answer contributes to the My Day card and the queue.
/// </summary>
/// <remarks>
/// "To approve" is the submitted invoice and "To claim" the one that has been approved; the two
/// split on <see cref="ManagerToDoListRowDto.OwnInvoiceApproved"/>.
/// </remarks>
public static class OwnInvoiceToDoListRows
{
    public const string Kind = "owninvoice";
    public const string ToApprove = "Invoice to approve";
    public const string ToClaim = "Invoice to claim";
    public const string Tile = "Invoices";
    public const string ApproveWhy = "Your contractor sent an invoice for their hours: approve it, or send it back";
    public const string ClaimWhy = "Approved: add the claim so your contractor is paid";

    /// <summary>Which answer a tile's title names.</summary>
    public static bool IsWhat(string what) => what is ToApprove or ToClaim;

    /// <summary>The two answers, which the tile counts apart.</summary>
    public static readonly string[] Whats = [ToApprove, ToClaim];

    public static ToDoListRow From(ManagerToDoListRowDto dto, int age)
    {
        // This flag alone splits the invoice into the to-approve and to-claim rows, and chooses
        // the matching Why line.
        var approved = dto.OwnInvoiceApproved;
        // The key uses the invoice id, so two invoices from the same client stay as two rows.
        return new(
            Key: $"{Kind}:{dto.OwnInvoiceId}",
            What: approved ? ToClaim : ToApprove,
            ClientId: dto.ClientId,
            Client: dto.ClientName,
            Team: "Your own roster",
            TeamIds: dto.TeamIds,
            Record: Record(dto),
            RecordSub: dto.ServiceName,
            Who: string.IsNullOrEmpty(dto.SubmittedByName) ? "Your contractor" : dto.SubmittedByName!,
            Since: dto.SubmittedOn,
            SinceLabel: Raldalio.Client.Funding.FundingText.Stamp(dto.SubmittedOn),
            Why: approved ? ClaimWhy : ApproveWhy,
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age),
            Urgent: false,
            Route: Route(dto.ClientId),
            AboutKind: "Client",
            OwnInvoiceId: dto.OwnInvoiceId);
    }

    /// <remarks>
    /// The number, hours and amount the invoice is known by. A missing piece drops out rather than
    /// leaving a dangling separator, so a week with no hours still reads cleanly.
    /// </remarks>
    public static string Record(ManagerToDoListRowDto dto)
    {
        const string sep = " · ";
        // A missing number falls back to "Invoice", so the record always has a first field even
        // when hours and amount are both absent.
        string[] fields =
        [
            dto.OwnInvoiceNumber ?? "Invoice",
            dto.OwnInvoiceHours is { } hours ? EvtaRel.UI.Appointments.Own.OwnRosterWords.Hours(hours) : null!,
            dto.OwnInvoiceAmount is { } amount ? EvtaRel.UI.Appointments.Own.OwnRosterWords.Money(amount) : null!,
        ];
        // Only null fields drop out, so an invoice with no hours reads "INV-12 · $300.00" with no
        // doubled separator.
        return string.Join(sep, fields.Where(f => f is not null));
    }

    /// <summary>
    /// Where a manager answers: that client's roster tab.
    /// </summary>
    public static string Route(int clientId) => $"/people/{clientId}?tab=roster";
}
