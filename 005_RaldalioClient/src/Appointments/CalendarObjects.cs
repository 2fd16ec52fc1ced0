using Raldalio.Core;
using Raldalio.Core.Entities;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Small computed layout shapes shared by the calendar page and the PDF templates — one
/// definition rather than two copies of the same mapping, so the two views cannot drift apart.
/// <para>
/// These are an honest copy, not a reference: every value on one is final, so the template
/// can write it without a helper or a switch, and a decision lives here once. A template
/// reaches nothing behind its model, so the data has to arrive ready.
/// </para>
/// </summary>
#region LayoutLink
/// <summary>
/// One link between two visits — the words the template prints and the pair it prints them
/// between, so the template does not look visits up.
/// </summary>
public sealed record LayoutLink(string Key, string Title, DateTime Start, DateTime End, string Words);
#endregion

#region LayoutClient
/// <summary>One block on the day — the shape the calendar page and the day PDF both bind to, so neither has its own copy.</summary>
public sealed record LayoutClient
{
    /// <summary>
    /// Required, so no block can be built without an Id and a Name for the template to bind.
    /// </summary>
    public required int Id { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Nullable, so a block can reach the page with no start time; the template has to handle a
    /// missing Start or End itself.
    /// </summary>
    public DateTime? Start { get; init; }
    public DateTime? End { get; init; }
    /// <summary>What went ahead, or went against the block — colours it.</summary>
    public VisitOutcome? Outcome { get; init; }
    /// <summary>Who broke a post-allocation block. Not the outcome — the group says the same carer stands at both visits.</summary>
    public ApptCancelledBy? CancelledBy { get; init; }
    /// <summary>The line under the name — the service and who it was with.</summary>
    public string Service { get; init; }
    /// <summary>The block's service's funding — null when its plan has none in play today.</summary>
    public LayoutFunding? Funding { get; init; }
    /// <summary>What this client carries on the day — the day PDF's right-hand strip.</summary>
    public LayoutRoutines Routines { get; init; }
    /// <summary>Whether they are away today — their funding is not open, so a block is filed against the day's funding, not against a row.</summary>
    public bool Away { get; init; }
}
#endregion

#region LayoutFunding
/// <summary>
/// One funding row's running total — what a block's commitment owed it.
/// </summary>
public sealed record LayoutFunding(string Service, double Used, double Authorised, DateTime From, DateTime To)
{
    /// <summary>
    /// Set apart from the positional values, so a row can carry the used and authorised totals
    /// while this stays null; the template shows nothing rather than a computed zero when it is not
    /// given.
    /// </summary>
    public double? LeftToCover { get; init; }

    /// <summary>More used than authorised.</summary>
    public bool Over => Used > Authorised;
};
#endregion

#region LayoutRoutines
/// <summary>A client's carried routines — how they read on the day PDF and in the calendar.</summary>
public sealed record LayoutRoutines(int Count, int ToDo, bool MustOpen, IReadOnlyList<string> Names);
#endregion

#region LayoutGroup
/// <summary>
/// A block that is more than a visit group on the calendar — travel carried in his, or a care
/// day segmented one span at a time. Kept apart from <see cref="LayoutClient"/> rather than
/// folded onto it: most blocks are not one, and a swatch is only drawn for the ones that are.
/// </summary>
public sealed record LayoutGroup
{
    /// <summary>
    /// Required with Kind, so every group reaching the calendar carries both.
    /// </summary>
    public required string Id { get; init; }
    public required ApptGroupKind Kind { get; init; }
    /// <summary>
    /// Defaults to empty, not null, so the template can print it without a null check.
    /// </summary>
    public string Name { get; init; } = "";
    /// <summary>Which one of the count this block is — read across the calendar, so a stay reads by where he is in it.</summary>
    public int Index { get; init; } = 1;
    /// <summary>
    /// Defaults to 1 with Index, so a group built without either reads as one of one (Index 1,
    /// Count 1) rather than as zero of zero.
    /// </summary>
    public int Count { get; init; } = 1;
    /// <summary>
    /// Cap, Split and Charge carry no initialiser, so a group that never sets them holds each
    /// enum's default value rather than null.
    /// </summary>
    public GroupTravelCap Cap { get; init; }
    public GroupShareSplit Split { get; init; }
    public GroupShareCharge Charge { get; init; }
    /// <summary>Who is on it, and the funding each of them is reading against here.</summary>
    public IReadOnlyList<LayoutGroupMember> Members { get; init; } = [];
};
#endregion
