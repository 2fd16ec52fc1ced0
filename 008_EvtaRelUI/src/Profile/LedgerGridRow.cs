namespace EvtaRel.UI.Profile;

/// <summary>A row projected for the ledger data grid.</summary>
/// <remarks>
/// Each cell is the text that is drawn, and each numeric column carries the value the grid
/// orders it by.
/// </remarks>
/// <param name="Id">The entry's identity.</param>
/// <param name="Kind">The kind of entry: purchase, sales, or TF1/TF2/TF3 transfer movement.</param>
/// <param name="KindToneKey">The colour tone for the kind.</param>
/// <param name="Date">The date the money moves, shown.</param>
/// <param name="DateSort">The move date as the sort key: year, then month, then day.</param>
/// <param name="HasMoveDate">False when an entry has no move date.</param>
/// <param name="EnteredDate">The date the entry was received.</param>
/// <param name="Counterparty">For a purchase, the person owed; for a sale, the person owing.</param>
/// <param name="Purpose">The budget row it is against.</param>
/// <param name="Period">The ledger period the entry belongs to.</param>
/// <param name="Amount">The amount, shown.</param>
/// <param name="AmountSort">The amount as the sort key.</param>
/// <param name="GstLine">The GST line under the amount, or null for none.</param>
/// <param name="Status">The payment status.</param>
/// <param name="StatusToneKey">The colour tone for the status.</param>
/// <param name="Reference">The reference under the status, or null when there is none.</param>
/// <param name="Note">The free note, or null when there is none.</param>
/// <param name="Balance">What it leaves unpaid, shown.</param>
/// <param name="BalanceSort">The balance as the sort key.</param>
/// <param name="Opens">Where clicking the row opens the entry.</param>
/// <param name="PaidInto">What the money became: where a movement's balance was put.</param>
/// <param name="PaidIntoSub">
/// The supporting line under <see cref="PaidInto"/>, or null when it is not needed.
/// </param>
/// <param name="EnteredSort">The entry date as the sort key.</param>
/// <param name="Paid">How much of the amount has been paid.</param>
/// <param name="ClaimValue">
/// The movement's GST-exclusive value where its GST has been claimed; 0 when there is no figure.
/// Kept apart from <see cref="GstFigure"/>.
/// </param>
/// <param name="ClaimGst">
/// The movement's GST where it has been claimed; 0 when there is none.
/// </param>
/// <param name="GstFigure">
/// The movement's own GST, where it carries one; null otherwise.
/// </param>
/// <param name="IncludingGstFigure">
/// The movement's own figure GST-inclusive, where it carries one; null otherwise.
/// </param>
public sealed record LedgerGridRow(
    string Id,
    string Kind,
    string KindToneKey,
    string Date,
    int DateSort,
    bool HasMoveDate,
    string EnteredDate,
    string Counterparty,
    string Purpose,
    string Period,
    string Amount,
    decimal AmountSort,
    string? GstLine,
    string Status,
    string StatusToneKey,
    string? Reference,
    string? Note,
    string Balance,
    decimal BalanceSort,
    string Opens,
    string PaidInto = "—",
    string? PaidIntoSub = null,
    int EnteredSort = 0,
    string Paid = "—",
    decimal ClaimValue = 0,
    decimal ClaimGst = 0,
    decimal? GstFigure = null,
    decimal? IncludingGstFigure = null,
    bool Projected = false,
    DateTime? ProjectedWeek = null);
