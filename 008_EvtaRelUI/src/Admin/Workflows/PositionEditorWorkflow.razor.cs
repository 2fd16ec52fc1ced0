/*
 * Runs a three-step wizard that adds, edits or duplicates a position, where the rank comes from
 * picking a place among the band's other positions rather than typing a number. The constructor
 * seeds the form from the edited or copied position, then builds the offered places for the
 * current band. Changing the band rebuilds those places and resets the pick. Every setter calls
 * Notify after changing state. FinishAsync sends an update, clone or create request inside
 * RunAsync and passes the resulting id to Done only when RunAsync reports success.
 */
using System.Linq;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using static Raldalio.Client.Admin.RankStops;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Adding, editing or duplicating a position.
///
/// The rank is never chosen as a number. A place among the band's other positions is
/// picked instead, and places at or above the viewer's own rank are not offered.
/// </summary>
public sealed class PositionEditorWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly PositionSummaryDto? _editing;
    private readonly PositionSummaryDto? _from;
    /// <summary>
    /// The full position list, used to find the edited position's parent by name and to gather the
    /// band's other positions when building places.
    /// </summary>
    private readonly IReadOnlyList<PositionSummaryDto> _all;
    private readonly int _viewerRank;
    /// <summary>
    /// Set only when editing, and null when no position's name matches ReportsTo; it is sent back
    /// unchanged in the update request.
    /// </summary>
    private readonly int? _parentRoleId;

    /// <summary>
    /// Covers adding (editing is null) and editing; duplicating goes through Duplicate.
    /// </summary>
    public PositionEditorWorkflow(
        IRaldalioApiClient api,
        IReadOnlyList<PositionSummaryDto> all,
        PositionSummaryDto? editing, int viewerRank)
        : this(api, all, editing, from: null, viewerRank)
    {
    }

    /// <summary>
    /// Band must be assigned before BuildStops runs, because the places are drawn from Band.Level;
    /// a new position keeps the initializer's band.
    /// </summary>
    private PositionEditorWorkflow(
        IRaldalioApiClient api,
        IReadOnlyList<PositionSummaryDto> all,
        PositionSummaryDto? editing, PositionSummaryDto? from, int viewerRank)
    {
        _api = api;
        _all = all;
        _editing = editing;
        _from = from;
        _viewerRank = viewerRank;

        if (editing is not null)
        {
            Subtitle = editing.RoleName;
            Name = editing.RoleName;
            Band = AuthorityOption.For(editing.AuthorityLevel);
            Rostered = editing.Rostered;
            SitsOnBoard = editing.SitsOnBoard;
            // Matching is by name, so when several positions share the ReportsTo name the first
            // one in the list wins.
            _parentRoleId = all.FirstOrDefault(p => p.RoleName == editing.ReportsTo)?.RoleId;
        }
        else if (from is not null)
        {
            // For HolderCount 1 this reads "1 person holds"; for 1200 it reads "1,200 people hold"
            // under a culture that groups with commas.
            Subtitle = $"A copy of {from.RoleName}, which {(from.HolderCount == 1 ? "1 person holds" : from.HolderCount.ToString("N0") + " people hold")} today.";
            Name = from.RoleName + " (copy)";
            Band = AuthorityOption.For(from.AuthorityLevel);
            Rostered = from.Rostered;
            SitsOnBoard = from.SitsOnBoard;
        }

        BuildStops();
    }

    public static PositionEditorWorkflow Duplicate(
        IRaldalioApiClient api, IReadOnlyList<PositionSummaryDto> all,
        PositionSummaryDto from, int viewerRank) =>
        new(api, all, editing: null, from, viewerRank);

    public bool IsEdit => _editing is not null;
    public bool IsCopy => _from is not null;

    public string Name { get; private set; } = string.Empty;
    public string Description { get; private set; } = string.Empty;
    public AuthorityOption Band { get; private set; } = AuthorityOption.All[3];

    public IReadOnlyList<Stop> Stops { get; private set; } = Array.Empty<Stop>();
    /// <summary>
    /// -1 means no place is picked, which makes Stop null and blocks step 2.
    /// </summary>
    public int StopIndex { get; private set; } = -1;

    public override string Title => IsEdit ? "Edit this position"
        : IsCopy ? "Duplicate a position" : "Add a position";

    public override IReadOnlyList<string> StepNames =>
        ["Name and band", "Where it sits", "Review"];

    public override string FinishLabel =>
        IsEdit ? "Save the position" : IsCopy ? "Create the copy" : "Create the position";

    /// <summary>
    /// True only on step 2.
    /// </summary>
    public override bool Fill => Step == 2;

    public override string Rule => Step switch
    {
        1 => "The band decides the rank range, and rank decides whose records somebody may act on.",
        2 => RankStops.BandLine(Band.Level),
        _ => IsEdit
            ? "Changing a position's rank changes what everybody holding it may do, immediately."
            : IsCopy
                ? "Duplicating copies the permissions and the rank. The people stay on " + _from!.RoleName + "."
                : "The position starts with a copy of the " + Band.Label + " defaults. What it grants is changed on the Permissions page afterwards.",
    };

    public IReadOnlyList<AuthorityOption> Bands => AuthorityOption.All;

    public bool Rostered { get; private set; }
    public void SetRostered(bool v) { Rostered = v; Notify(); }

    public bool SitsOnBoard { get; private set; }
    public void SetSitsOnBoard(bool v) { SitsOnBoard = v; Notify(); }

    public void SetName(string v) { Name = v; Notify(); }
    public void SetDescription(string v) { Description = v; Notify(); }

    public void SetBand(AuthorityOption band)
    {
        // Re-picking the current band returns here, so the chosen place is not thrown away.
        if (band.Level == Band.Level) return;
        Band = band;
        // Rebuilding resets StopIndex, so a place picked under the old band never carries over.
        BuildStops();
        Notify();
    }

    /// <summary>
    /// Whether an edited position has been given a different band, in which case it
    /// may start again from that band's defaults.
    /// </summary>
    public bool BandMoved => IsEdit && (int)Band.Level != _editing!.AuthorityOrder;

    /// <summary>
    /// Has effect only when BandMoved is also true; WillLines and FinishAsync both check the pair.
    /// SetBand does not clear it.
    /// </summary>
    public bool StartFromDefaults { get; private set; }
    public void SetStartFromDefaults(bool v) { StartFromDefaults = v; Notify(); }

    public string? NameError
    {
        get
        {
            // Limits apply to the trimmed name, so "  ab  " counts as 2 characters and fails the
            // minimum.
            var n = Name.Trim();
            if (n.Length == 0) return "A position needs a name.";
            if (n.Length < 3) return "A position's name is at least 3 characters.";
            if (n.Length > 100) return "A position's name is at most 100 characters.";
            return null;
        }
    }

    public string NameNote =>
        "This is the word that appears on every holder's record and in the Logins grid. " +
        "The two panes must never disagree about it, so free-text job titles are gone.";

    /// <summary>
    /// How many places in this band are not offered because they are at or above the
    /// viewer's own rank.
    /// </summary>
    public int WithheldStops { get; private set; }

    /// <summary>
    /// Bounds-checked, so -1 or an index left over from a longer list yields null instead of
    /// throwing.
    /// </summary>
    public Stop? Stop => StopIndex >= 0 && StopIndex < Stops.Count ? Stops[StopIndex] : null;

    /// <summary>
    /// Picks the place the position sits at, and with it the rank.
    /// </summary>
    public void PickStop(int index) { StopIndex = index; Notify(); }

    public string? WithheldLine => WithheldStops == 0 ? null
        : WithheldStops == 1
            ? "One place in this band is not offered: it is at or above your own rank, and nobody creates a position with authority to match their own."
            : $"{WithheldStops} places in this band are not offered: they are at or above your own rank, and nobody creates a position with authority to match their own.";

    private void BuildStops()
    {
        // Every position in the band except the one being edited, which vacates its
        // own place and may stay exactly where it is.
        var others = _all
            .Where(p => p.AuthorityOrder == (int)Band.Level)
            .Where(p => _editing is null || p.RoleId != _editing.RoleId)
            .Select(p => new Placed(p.RoleId, p.RoleName, p.Rank));

        // The offer's Stops become the list shown, and its Cut count becomes WithheldStops, which
        // drives WithheldLine.
        var offer = RankStops.OfferTo(Band.Level, others, _viewerRank);
        Stops = offer.Stops;
        WithheldStops = offer.Cut;

        // Landing on the same rank is landing on the same place.
        var from = _editing ?? _from;
        // A brand-new position has no rank to match, so it starts at -1 and the user must pick; an
        // empty list also gives -1.
        StopIndex = from is not null && Stops.Count > 0
            ? RankStops.NearestIndex(Stops, from.Rank) : -1;
    }

    /// <summary>
    /// With no place picked, the Sits row reads "Not chosen" and the Rank row a dash.
    /// </summary>
    public IReadOnlyList<SummaryRow> Summary =>
    [
        new("Name", Name.Trim()),
        new("Band", Band.Label),
        new("Sits", Stop?.Label ?? "Not chosen"),
        new("Rank", Stop?.Rank.ToString("N0") ?? "—"),
        new("Rostered", PositionPaneRules.RosteredValue(Rostered)),
        new("Sits on the Board", PositionPaneRules.BoardValue(SitsOnBoard)),
    ];

    public IReadOnlyList<string> WillLines
    {
        get
        {
            var lines = new List<string>();
            if (IsEdit)
            {
                // For 3 holders this reads "3 people hold this position, and the change applies to
                // all of them at once."
                lines.Add(_editing!.HolderCount == 0
                    ? "Nobody holds this position, so nothing changes for anybody today."
                    : (_editing.HolderCount == 1 ? "1 person holds" : _editing.HolderCount.ToString() + " people hold") +
                      " this position, and the change applies to all of them at once.");
                // Added only when a place is picked and its rank differs from the saved rank.
                if (Stop is { } s && s.Rank != _editing.Rank)
                    lines.Add($"Their rank moves from {_editing.Rank:N0} to {s.Rank:N0}, which changes whose records they may open.");
                // Mirrors the condition FinishAsync uses to replace the key set.
                lines.Add(BandMoved && StartFromDefaults
                    ? "Its permissions are replaced by the " + Band.Label + " defaults."
                    : "Its permissions are untouched. What it grants is changed on the Permissions page.");
            }
            else if (_from is not null)
            {
                // The permission count comes from DirectKeyCount on the source position as listed,
                // not from a fresh fetch.
                lines.Add(_from.DirectKeyCount == 0
                    ? "It is created holding no permissions, because " + _from.RoleName + " holds none today. Anybody given it can sign in and nothing else."
                    : $"It is created holding the {PermissionEditorRules.Permissions(_from.DirectKeyCount)} {_from.RoleName} holds today. " +
                      "This is a copy, not a link — later changes to " + _from.RoleName + " do not follow it.");
                lines.Add("The people stay on " + _from.RoleName + ". Nobody moves.");
                lines.Add("Nobody holds it until somebody's record is changed to it.");
            }
            else
            {
                lines.Add("A new position at the rank above, starting with a copy of the " + Band.Label + " defaults.");
                lines.Add("Later changes to the defaults do not follow it. What it grants is changed on the Permissions page.");
                lines.Add("Nobody holds it until somebody's record is changed to it.");
            }
            return lines;
        }
    }

    /// <summary>
    /// The review step rechecks both conditions, since either could have changed after moving
    /// forward.
    /// </summary>
    public override bool CanNext => Step switch
    {
        1 => NameError is null,
        2 => Stop is not null,
        _ => NameError is null && Stop is not null,
    };

    /// <summary>
    /// Adding and copying count as dirty once the name is non-blank, so a copy, which starts with a
    /// name, is dirty from the start. Editing compares the trimmed name, band, rank and both flags
    /// with the saved values; a null Stop counts as a rank change.
    /// </summary>
    public override bool IsDirty => !IsEdit
        ? Name.Trim().Length > 0 : Name.Trim() != _editing!.RoleName ||
            (int)Band.Level != _editing.AuthorityOrder || Stop?.Rank != _editing.Rank ||
            Rostered != _editing.Rostered || SitsOnBoard != _editing.SitsOnBoard;

    public override string DiscardLine => IsEdit
        ? "Nothing has been saved. The position is as it was."
        : IsCopy
            ? "Nothing has been created. " + _from!.RoleName + " is as it was."
            : "Nothing has been created. The details you typed haven't been saved.";

    protected override async Task FinishAsync()
    {
        // With no place picked there is no rank to send, so nothing happens.
        if (Stop is not { } stop) return;

        int? id = null;
        // When RunAsync returns false, the method returns without calling Done.
        if (!await RunAsync(async () =>
        {
            if (_editing is not null)
            {
                // A blank or whitespace-only description is sent as null.
                await _api.UpdateRoleAsync(_editing.RoleId, new UpdateRoleRequest
                {
                    RoleName = Name.Trim(),
                    AuthorityLevel = Band.Level,
                    Rank = stop.Rank,
                    Description = Description.Trim().Length == 0 ? null : Description.Trim(),
                    ParentRoleId = _parentRoleId,
                    IsActive = _editing.IsActive,
                    Rostered = Rostered,
                    SitsOnBoard = SitsOnBoard,
                });
                id = _editing.RoleId;

                // The role update has already been sent by this point, so if fetching or replacing
                // the key set throws, the new band and rank are kept with the old permissions.
                if (BandMoved && StartFromDefaults)
                {
                    var editor = await _api.GetPermissionEditorAsync();
                    // Each band's level is normalised through AuthorityOption.For before
                    // comparing. When no band matches, the key set is left unchanged.
                    var defaults = editor.Bands.FirstOrDefault(b => AuthorityOption.For(b.AuthorityLevel).Level == Band.Level);
                    if (defaults is not null)
                        await _api.UpdatePositionKeySetAsync(_editing.RoleId, new UpdateKeySetRequest
                        {
                            Keys = defaults.Keys.ToList(),
                        });
                }
            }
            else if (_from is not null)
            {
                var duplicate = await _api.CloneRoleAsync(_from.RoleId, new CloneRoleRequest
                {
                    NewRoleName = Name.Trim(),
                    AuthorityLevel = Band.Level,
                    Rank = stop.Rank,
                    Description = Description.Trim().Length == 0 ? null : Description.Trim(),
                    Rostered = Rostered,
                    SitsOnBoard = SitsOnBoard,
                });
                // A null clone response leaves id null, and Done still receives it.
                id = duplicate?.Id;
            }
            else
            {
                // CreateRoleAsync returns the new id directly.
                id = await _api.CreateRoleAsync(new CreateRoleRequest
                {
                    RoleName = Name.Trim(),
                    AuthorityLevel = Band.Level,
                    Rank = stop.Rank,
                    Description = Description.Trim().Length == 0 ? null : Description.Trim(),
                    Rostered = Rostered,
                    SitsOnBoard = SitsOnBoard,
                });
            }
        }))
            return;

        Done(id);
    }
}

/// <summary>
/// One labelled line of the review step, as produced by Summary.
/// </summary>
public sealed record SummaryRow(string Key, string Value);
