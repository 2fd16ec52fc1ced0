using System.Collections.Generic;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client.Admin;
using Raldalio.Client.People;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One position as the pane draws it — the pure row builder.
/// </summary>
public sealed record PositionRow(
    int RoleId,
    string Name,
    int Rank,
    string Band,
    int BandOrder,
    string ReportsTo,
    string Source,
    int HolderCount,
    int BundleCount,
    int DirectKeyCount,
    int? OutsideKind = null,
    bool Administers = false)
{
    /// <summary>The group an outside login's positions sit under in the list —
    /// their authority band is the tenant's, not theirs, so grouping them by it
    /// would be untrue.</summary>
    public const string OutsideGroup = "Outside logins";

    /// <summary>A position's own clean sentence: its rank, holders and
    /// directly held keys, marked where it administers the product.</summary>
    public string Meta =>
        PositionPaneRules.RowMeta(Rank, HolderCount, DirectKeyCount)
        + (Administers ? " · administers Raldalio" : string.Empty);

    /// <summary>The row's tag, where it has one — administrators are marked;
    /// so is a position this tenant added itself (the rare, informative mark
    /// of holdings added here).</summary>
    public string Badge => Administers ? "Administrator"
        : Source == "TenantAdded" ? "Added here" : string.Empty;

    /// <summary>One position's response off the wire.</summary>
    public static PositionRow From(PositionSummaryDto p) => new(
        p.RoleId, p.RoleName, p.Rank, p.AuthorityLevel, p.AuthorityOrder,
        p.ReportsTo, p.Source, p.HolderCount, p.BundleCount, p.DirectKeyCount,
        p.OutsideKind, p.Administers);
}

/// <summary>
/// The position grid's row — the pane's own row (<see cref="PositionRow"/>)
/// carrying the grid facts beside it: its band group, its worked-with
/// context ("Worked with": a position reached only through shared work),
/// and the note tier held against it.
/// </summary>
public sealed record PositionGridRow(
    PositionRow Row,
    string Group,
    string NoteTier,
    bool WorkedWithOnly)
{
    /// <summary>This view's grouping — the authority bands in order with
    /// <see cref="PositionRow.OutsideGroup"/> first (outside logins lead the list).</summary>
    public static readonly IReadOnlyList<string> GroupOrder =
        [PositionRow.OutsideGroup, "Administration", "Senior management", "Management",
         "Supervisor", "Staff", "Contractor", "Client"];

    /// <summary>The "Worked with" cell's label for a position governed through
    /// my own tree.</summary>
    public const string TeamTree = "Team tree";

    /// <summary>The "Worked with" cell's label for the relationship-context
    /// branch of <see cref="Reach"/> — also the grid's value filter's one
    /// option; one constant, so the filter and the cell cannot drift.</summary>
    public const string WorkedWith = "Worked with";

    /// <summary>The "Note against it" cell's label when no note tier is
    /// recorded against the position — and the note column's filter value
    /// for a position with no note at all.</summary>
    public const string NoTier = "Not set";

    /// <summary>The position's id.</summary>
    public int RoleId => Row.RoleId;

    /// <summary>The position's name.</summary>
    public string Name => Row.Name;

    /// <summary>The row's tag, as the pane's row gives it.</summary>
    public string Badge => Row.Badge;

    /// <summary>The position's rank.</summary>
    public int Rank => Row.Rank;

    /// <summary>How many people hold the position.</summary>
    public int People => Row.HolderCount;

    /// <summary>How many keys the position holds directly.</summary>
    public int Permissions => Row.DirectKeyCount;

    /// <summary>Whether the position administers the product.</summary>
    public bool Administers => Row.Administers;

    /// <summary>Reached: <see cref="TeamTree"/> when I govern it through my
    /// own tree, <see cref="WorkedWith"/> when it is reached only through
    /// someone I worked with.</summary>
    public string Reach => WorkedWithOnly ? WorkedWith : TeamTree;

    /// <summary>The note tier column's display and filter value — the server's
    /// <see cref="NoteTier"/>, or <see cref="NoTier"/> where none is recorded;
    /// one derivation, so the filter's options and the cells cannot drift.</summary>
    public string Tier => string.IsNullOrEmpty(NoteTier) ? NoTier : NoteTier;

    /// <summary>The position's own authority band for the grid's colour cue;
    /// null for an outside login's position (its authority is the tenant's,
    /// and the <see cref="Group"/> already names it).</summary>
    public AuthorityBand? Band => Row.OutsideKind == null
        ? AuthorityBandRules.ForPositionRank(Row.Rank) : null;

    /// <summary>One position's response off the wire joined with its band
    /// label and its note tier; an outside login's position goes under the
    /// outside group.</summary>
    public static PositionGridRow From(PositionSummaryDto p, string bandLabel, string? noteTier)
    {
        // The pane row is built first because the group choice below reads its OutsideKind. Band
        // reads the same field, so a row never gets both the outside group and a band colour. It
        // also never gets neither. Any non-null OutsideKind counts as outside, whatever its value.
        var row = PositionRow.From(p);
        // An outside login's position is grouped under OutsideGroup and bandLabel is ignored for
        // it, because its band is the tenant's. For every other position, bandLabel is used
        // exactly as given. Only a label spelled the same as an entry in GroupOrder sorts into
        // that entry's place. The noteTier is stored as given, even when null or empty; Tier turns
        // either of those into NoTier, so the display value and the filter value come from one
        // place. WorkedWithOnly comes straight off the response because PositionRow has no field
        // for it. It only decides which of TeamTree or WorkedWith the Reach cell shows.
        return new(row,
            Group: row.OutsideKind == null ? bandLabel : PositionRow.OutsideGroup,
            NoteTier: noteTier,
            WorkedWithOnly: p.WorkedWithOnly);
    }
}

/// <summary>One undescribed key resolved against the tenant's seeded
/// inventory — a key not seeded for this database reads literally
/// as that, never as an error. A pure presentation record.</summary>
public sealed record KeyLine(string Key, string Line, string Subject, bool IsUndescribed)
{
    /// <summary>The literal an unseeded share key reads off the wire.</summary>
    public const string Undescribed = "No description seeded for this key";

    /// <summary>One key, given the inventory's line for it (or none): the line
    /// when one was seeded, the literal stand-in when not.</summary>
    public static KeyLine From(string key, PermissionLineDto? line) =>
        line is not null && !string.IsNullOrWhiteSpace(line.Line)
            ? new(key, line.Line, line.Subject ?? string.Empty, false)
            : new(key, Undescribed, string.Empty, true);
}

/// <summary>One pane row — reference data, a hand running order, a process, or
/// an instrument — with its count.</summary>
public sealed record ReferenceRow(string Key, string Name, string CountText, bool Unavailable);

/// <summary>One of the pane's supporting notes.</summary>
public sealed record ReferenceNote(string Tag, string Text, bool Warns = false);
