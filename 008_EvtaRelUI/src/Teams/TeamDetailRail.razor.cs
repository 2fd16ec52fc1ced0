/*
 * Renders the detail rail for one selected team and keeps its own copy of that team's detail in
 * step with the page's parameters. OnParametersSetAsync compares the (TeamId, Version) pair with
 * the last pair loaded; when they differ, LoadAsync fetches through the kept loader and turns the
 * result into a TeamDetail. BuildRenderTree then draws one of four states: no team picked, a read
 * failure with a retry button, a loading skeleton, or the full rail. The markup is built by hand,
 * and each helper opens a region so its own sequence numbers start again at zero. Edits to the
 * team go up to the page through event callbacks, while observing is done here against the API and
 * then reported upward; a cascaded freshness tracker can also ask for a reload, and its
 * registration is released in Dispose.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams;

/// <summary>
/// The right rail of the standing tab: the leader, the team line, YOUR line in
/// the team, every person in it grouped by kind, and the child teams.
/// </summary>
/// <remarks>
/// It loads its own detail rather than taking it from the page, so the rail and
/// the header keep on reading when a member is added, a leader changes or the
/// team is renamed. The page passes a <see cref="Version"/> that it bumps after
/// such a change. The read goes through <see cref="KeptLoad"/>, which is keyed
/// per team, so switching teams and back is warm.
/// </remarks>
public class TeamDetailRail : ComponentBase, IDisposable
{
    /// <summary>
    /// Created on first use from the injected service provider and reused after that, so every load
    /// in this component goes through the same KeptLoad instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;
    /// <summary>
    /// The (TeamId, Version) pair last loaded. It starts with a Version of -1, so the usual first
    /// parameter set (Version 0) does not match it and triggers a load.
    /// </summary>
    private (int? Team, int Version) _loaded = (null, -1);
    private TeamDetail? _detail;
    private string? _failure;
    /// <summary>
    /// The member filter text belongs to one team: _filteredTeam records which team the text was
    /// typed for, so LoadAsync can clear the text when the team changes but keep it on a reload of
    /// the same team.
    /// </summary>
    private string _memberFilter = string.Empty;
    private int? _filteredTeam;

    /// <summary>
    /// Dereferenced with ! throughout rendering and loading, so it must be set before the first
    /// render; its ManagesStructure and ManagesMembers flags decide which edit controls appear.
    /// </summary>
    [Parameter, EditorRequired] public TeamsModel? Model { get; set; }
    [Parameter] public int? TeamId { get; set; }
    [Parameter] public int Version { get; set; }

    [Parameter] public EventCallback<int> OnPickChild { get; set; }

    [Parameter] public EventCallback OnEdit { get; set; }
    [Parameter] public EventCallback OnMove { get; set; }
    [Parameter] public EventCallback OnChangeLeader { get; set; }
    [Parameter] public EventCallback OnManageMembers { get; set; }
    [Parameter] public EventCallback OnAddChild { get; set; }
    [Parameter] public EventCallback OnArchive { get; set; }

    /// <summary>
    /// Raised with the team id after a single-team Observe request succeeds.
    /// </summary>
    [Parameter] public EventCallback<int> OnObserved { get; set; }

    /// <summary>
    /// Carries the two sets of teams a change of observing touched: the teams
    /// now observed, the teams no longer observed.
    /// </summary>
    [Parameter]
    public EventCallback<(IReadOnlyList<int> Started, IReadOnlyList<int> Stopped)>
        OnObservingChanged
    { get; set; }

    /// <summary>
    /// The leave cover board, so the leader's line can show their cover.
    /// Loaded once by the page and passed down. Null while it is loading.
    /// </summary>
    [Parameter] public LeaveCoverBoardDto? Covers { get; set; }

    /// <summary>
    /// The checks run in a fixed order, and each early return leaves out the rest. A missing team
    /// wins over a failure, and a failure wins over a pending load, so a stale error is never shown
    /// once the selection is cleared.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (TeamId is null)
        {
            // The sequence numbers in this method (0 to 41) are unique across all branches, so the
            // diff can tell the four states apart when the rail switches between them.
            builder.AddMarkupContent(0, "<div class=\"tm-rail-empty\"><span class=\"tm-k\">Pick a team to read it here.</span></div>");
            return;
        }

        if (_failure is { } failure)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tm-fail");
            builder.OpenComponent<DsStateInlineError>(3);
            builder.AddComponentParameter(4, "Title", "This team could not be read");
            builder.AddComponentParameter(5, "Message", failure);
            // The retry button is passed as the error component's child content. It calls
            // ReloadAsync, which loads the same team again without waiting for a parameter change.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(0, "button");
                retry.AddAttribute(1, "class", "pctl");
                retry.AddAttribute(2, "type", "button");
                retry.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                retry.AddContent(4, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // _detail is null both before the first load finishes and just after LoadAsync clears it
        // for a new team, so this skeleton also covers switching teams.
        if (_detail is null)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tm-rhead");
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Lines", 4);
            builder.AddComponentParameter(11, "Label", "Loading the team");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        var d = _detail;

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tm-rhead");
        builder.AddAttribute(14, "data-tour", "teams-team-head");
        RenderHead(builder, 15, d);
        // The coordination note sits between the head and the counts line and only appears for
        // coordination teams.
        if (d.IsCoordination)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tm-rnote");
            builder.AddContent(18, "Coordination team. The leader coordinates the work and is not the manager, so this cannot be anyone's primary team.");
            builder.CloseElement();
        }
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "tm-k tm-counts");
        builder.AddContent(21, d.CountsLine);
        builder.CloseElement();
        Gap(builder, 22);
        RenderLeader(builder, 23, d);
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tm-rbody");
        RenderRelation(builder, 26, d);
        Gap(builder, 27);
        RenderMembers(builder, 28, d);
        // The children section is left out entirely when the team has no child teams, rather than
        // drawn with a count of zero.
        if (d.HasChildren)
            RenderChildren(builder, 29, d);
        builder.CloseElement();

        // The archive footer appears only for users who can manage structure; the button only
        // raises OnArchive, and the page does the archiving.
        if (Model!.ManagesStructure)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tm-railfoot");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "tm-k");
            builder.AddContent(34, "Archiving hides the team from lists and filters. Nothing is deleted.");
            builder.CloseElement();
            Gap(builder, 35);
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "tm-btn");
            builder.AddAttribute(39, "data-t", "danger");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnArchive));
            builder.AddContent(41, "Archive team");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>The badge, name, kind chips, parent line and record id, with the edit and move buttons.</summary>
    private void RenderHead(RenderTreeBuilder builder, int sequence, TeamDetail d)
    {
        // The region gives this helper its own sequence space, so the numbers below can start at 0
        // without clashing with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-rid");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tm-sqi");
        builder.AddAttribute(4, "data-size", "32");
        builder.AddContent(5, d.Abbr);
        builder.CloseElement();
        Gap(builder, 6);
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "style", "flex:1;min-width:0;display:grid;gap:3px");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "tm-rname");
        builder.AddContent(11, d.Name);
        builder.CloseElement();
        Gap(builder, 12);
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "tm-rmeta");
        Chip(builder, 15, d.TypeLabel);
        if (d.IsSystem)
            Chip(builder, 16, "System");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "tm-k");
        builder.AddContent(19, d.ParentLine);
        builder.CloseElement();
        builder.CloseElement();
        Gap(builder, 20);
        builder.OpenComponent<DsRecordId>(21);
        builder.AddComponentParameter(22, "Kind", "Team");
        builder.AddComponentParameter(23, "Id", (object)d.Id);
        builder.CloseComponent();
        builder.CloseElement();
        // Edit is offered to anyone who manages structure. Move is also left out for system teams,
        // so a system team can be renamed but never re-parented from here.
        if (Model!.ManagesStructure)
        {
            SquareButton(builder, 24, "Edit name, description, badge and colour", "Edit team", "pencil", OnEdit);
            if (!d.IsSystem)
                SquareButton(builder, 25, "Move this team under another team", "Move team", "transfer", OnMove);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The leader's row, their cover while away, and their phone and lock lines.</summary>
    private void RenderLeader(RenderTreeBuilder builder, int sequence, TeamDetail d)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-lead");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-prow");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "tm-av");
        builder.AddContent(6, d.LeaderAbbr);
        builder.CloseElement();
        Gap(builder, 7);
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "tm-pbody");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tm-v");
        builder.AddContent(12, d.LeaderName);
        builder.CloseElement();
        Gap(builder, 13);
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "tm-k tm-sub");
        // The sub line shows "Team leader" alone when LeaderRole is empty, and "Team leader · "
        // followed by the role otherwise.
        builder.AddContent(16, d.LeaderRole.Length > 0 ? "Team leader · " + d.LeaderRole : "Team leader");
        builder.CloseElement();
        builder.CloseElement();
        // The email link is drawn only for a non-empty address; an empty string is treated the
        // same as null.
        if (d.LeaderEmail is { Length: > 0 } email)
        {
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "class", "tm-sq");
            builder.AddAttribute(19, "href", "mailto:" + email);
            builder.AddAttribute(20, "title", "Email " + d.LeaderName);
            builder.AddAttribute(21, "aria-label", "Email " + d.LeaderName);
            Icon(builder, 22, "email", "15px");
            builder.CloseElement();
        }
        if (Model!.ManagesMembers)
            SquareButton(builder, 23, "Change the leader", "Change the leader", "pencil", OnChangeLeader);
        builder.CloseElement();

        // The cover line needs three things: the cover board has finished loading, a team is
        // selected, and LeaveCoverBoard.LeaderLine finds a cover for that team on NzClock.Today.
        // If any of these is missing, no cover row is drawn.
        if (Covers is { } covers && TeamId is { } teamId
            && LeaveCoverBoard.LeaderLine(covers, teamId, NzClock.Today) is { } cover)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tm-cover");
            // The cover's tone is passed through ChipTone, so tones the chip component does not
            // know about fall back to a known one.
            Chip(builder, 26, "Cover", tone: ChipTone(cover.Tone));
            builder.OpenElement(27, "span");
            builder.AddContent(28, cover.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The phone and lock lines share the tm-lock styling and each appears only when its value
        // is non-null.
        if (d.LeaderPhoneLine is { } phone)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "tm-k tm-lock");
            builder.AddContent(31, phone);
            builder.CloseElement();
        }
        if (d.LeaderLockLine is { } lockLine)
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "tm-k tm-lock");
            builder.AddContent(34, lockLine);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>"You and this team": the relation, its note, and the observe buttons.</summary>
    private void RenderRelation(RenderTreeBuilder builder, int sequence, TeamDetail d)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-sec");
        CardHead(builder, 2, "You and this team", null);
        Gap(builder, 3);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tm-relbox");
        builder.AddAttribute(6, "data-tour", "teams-you");
        // Only the tags "You" and "You lead" get the info tone; any other relation tag is shown as
        // neutral.
        Chip(builder, 7, d.RelTag, tone: d.RelTag is "You" or "You lead" ? "info" : "neutral");
        Gap(builder, 8);
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "tm-relline");
        builder.AddContent(11, d.RelLine);
        builder.CloseElement();
        if (d.RelNote.Length > 0)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "tm-k tm-relsub");
            builder.AddContent(14, d.RelNote);
            builder.CloseElement();
        }
        // The label switches to "Observing…" while any observe request is running; ObserveButton
        // also disables every button in this box during that time.
        if (d.OfferObserve)
            ObserveButton(builder, 15, _observing ? "Observing…" : "Observe", ObserveAsync);
        // Stop observing sends this team alone as the stop list and nothing to start.
        if (d.OfferStopObserve)
            ObserveButton(builder, 16, "Stop observing",
                () => ChangeObservingAsync(Array.Empty<int>(), [d.Id]));
        // The observe-below and stop-below buttons pass the id lists that TeamDetail has already
        // worked out, so this rail makes one request per listed team.
        if (d.ObserveBelowIds.Count > 0)
            ObserveButton(builder, 17, "Observe the teams under this one",
                () => ChangeObservingAsync(d.ObserveBelowIds, Array.Empty<int>()));
        if (d.StopBelowIds.Count > 0)
            ObserveButton(builder, 18, "Stop observing the teams under this one",
                () => ChangeObservingAsync(Array.Empty<int>(), d.StopBelowIds));
        // Shows the message from the last failed observe change until the next observe attempt or
        // the next load clears it.
        if (_observeFailure is { } observeFailure)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "dbad tm-relsub");
            builder.AddContent(21, observeFailure);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The members section: its head, the filter, then staff and clients.</summary>
    private void RenderMembers(RenderTreeBuilder builder, int sequence, TeamDetail d)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-sec");
        builder.AddAttribute(2, "data-tour", "teams-members");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tm-mhead");
        // When any house keeps this team's membership, the actions slot shows the keeping line and
        // returns early, so Manage members is hidden even for users who manage members.
        CardHead(builder, 5, "Members", d.Total, actions =>
        {
            if (d.Source.KeptByHouses.Count > 0)
            {
                actions.OpenElement(0, "span");
                actions.AddAttribute(1, "class", "tm-k");
                actions.AddAttribute(2, "data-tour", "teams-kept-by");
                actions.AddContent(3, HouseTeamKeeping.KeptLine(d.Source.KeptByHouses));
                actions.CloseElement();
                return;
            }
            if (Model!.ManagesMembers)
            {
                actions.OpenElement(4, "button");
                actions.AddAttribute(5, "type", "button");
                actions.AddAttribute(6, "class", "tm-slink");
                actions.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnManageMembers));
                actions.AddAttribute(8, "data-tour", "teams-manage-members");
                actions.AddContent(9, "Manage members");
                actions.CloseElement();
            }
        });
        // The filter input is drawn only when TeamDetail decides the team is large enough to need
        // it; the filtering below still runs on whatever text _memberFilter holds.
        if (d.ShowsFilter)
        {
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "tm-fil");
            builder.OpenElement(8, "span");
            Icon(builder, 9, "search", "14px");
            builder.CloseElement();
            Gap(builder, 10);
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "search");
            builder.AddAttribute(13, "placeholder", "Filter by name or role");
            builder.AddAttribute(14, "aria-label", "Filter this team's members by name or role");
            builder.AddAttribute(15, "value", _memberFilter);
            // The handler only stores the text. Because the callback's receiver is this component,
            // Blazor re-renders after it runs, and that re-render filters the lists below.
            builder.AddAttribute(16, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                _memberFilter = e.Value?.ToString() ?? string.Empty;
            }));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The filter text is trimmed once, and the same needle is used for staff and clients.
        // TeamDetail.Matches decides what counts as a match, including an empty needle.
        var needle = _memberFilter.Trim();
        var staff = d.Staff.Where(p => TeamDetail.Matches(p, needle)).ToList();
        var clients = d.Clients.Where(p => TeamDetail.Matches(p, needle)).ToList();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tm-subh");
        builder.AddMarkupContent(19, "<span class=\"tm-sl\">Staff</span>");
        // The staff chip is always shown. Shown gives the bare total when no filter is typed, and
        // "shown of total" otherwise: 3 matches out of 10 staff reads "3 of 10".
        Chip(builder, 20, Shown(staff.Count, d.StaffTotal), kind: "count");
        builder.CloseElement();
        foreach (var member in staff)
            MemberRow(builder, 21, member, showLeader: true);
        // The empty messages tell two cases apart: a team with no staff at all, and a team whose
        // staff are all hidden by the filter.
        if (d.StaffTotal == 0)
            builder.AddMarkupContent(22, "<div class=\"tm-k\" style=\"padding:4px 7px 2px\">No staff sit in this team.</div>");
        else if (staff.Count == 0)
            builder.AddMarkupContent(23, "<div class=\"tm-k\" style=\"padding:4px 7px 2px\">No staff match.</div>");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tm-subh");
        builder.AddMarkupContent(26, "<span class=\"tm-sl\">Clients</span>");
        // Unlike staff, the clients chip is left out when the team has no clients, so only the "No
        // clients sit" line appears.
        if (d.ClientTotal > 0)
            Chip(builder, 27, Shown(clients.Count, d.ClientTotal), kind: "count");
        builder.CloseElement();
        foreach (var member in clients)
            MemberRow(builder, 28, member, showLeader: false);
        if (d.ClientTotal == 0)
            builder.AddMarkupContent(29, "<div class=\"tm-k\" style=\"padding:4px 7px 2px\">No clients sit in this team.</div>");
        else if (clients.Count == 0)
            builder.AddMarkupContent(30, "<div class=\"tm-k\" style=\"padding:4px 7px 2px\">No clients match.</div>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The teams under this one, each a button that picks it.</summary>
    private void RenderChildren(RenderTreeBuilder builder, int sequence, TeamDetail d)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-sec");
        CardHead(builder, 2, "Teams under this one", d.ChildCount, actions =>
        {
            if (Model!.ManagesStructure)
            {
                actions.OpenElement(0, "button");
                actions.AddAttribute(1, "type", "button");
                actions.AddAttribute(2, "class", "tm-slink");
                actions.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddChild));
                actions.AddContent(4, "+ Add a team under this one");
                actions.CloseElement();
            }
        });
        // Every child button reuses the same sequence numbers on each pass of the loop, so the
        // diff matches children by their position in ChildTeams.
        foreach (var child in d.ChildTeams)
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "tm-prow");
            builder.AddAttribute(6, "data-pick", "1");
            // The lambda captures this iteration's child, so each button reports its own team id
            // to the page through OnPickChild.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnPickChild.InvokeAsync(child.Id)));
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tm-av");
            builder.AddAttribute(10, "data-square", "1");
            builder.AddContent(11, child.Abbr);
            builder.CloseElement();
            Gap(builder, 12);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tm-pbody");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tm-v");
            builder.AddContent(17, child.Name);
            builder.CloseElement();
            if (child.LeaderLine.Length > 0)
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "tm-k");
                builder.AddContent(20, child.LeaderLine);
                builder.CloseElement();
            }
            builder.CloseElement();
            Gap(builder, 21);
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "tm-k");
            builder.AddContent(24, child.Split);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one member row; it reads only the member it is given, so it is static and the callers
    /// choose which rows to pass in.
    /// </summary>
    private static void MemberRow(RenderTreeBuilder builder, int sequence, RailMember member, bool showLeader)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-prow");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tm-av");
        builder.AddContent(4, member.Abbr);
        builder.CloseElement();
        Gap(builder, 5);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "tm-pbody");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "tm-pline");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tm-v");
        builder.AddContent(12, member.Name);
        builder.CloseElement();
        // The Leader chip appears only when the caller asks for it (the staff list does, the
        // clients list does not) and the member is the leader.
        if (showLeader && member.IsLeader)
            Chip(builder, 13, "Leader");
        if (member.ShowPrimaryChip)
            Chip(builder, 14, "Primary team");
        builder.CloseElement();
        Gap(builder, 15);
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "tm-k tm-sub");
        builder.AddContent(18, member.Role);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Every observe button shares the _observing flag, so while one request runs all of them are
    /// disabled together.
    /// </summary>
    private void ObserveButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tm-relsub");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "tm-btn");
        builder.AddAttribute(5, "disabled", _observing);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(7, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The title gives the hover text and the aria-label gives the accessible name; callers can
    /// pass different strings for each.
    /// </summary>
    private void SquareButton(RenderTreeBuilder builder, int sequence, string title, string label,
        string icon, EventCallback onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "tm-sq");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", label);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        Icon(builder, 6, icon, "15px");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Count is passed only when it has a value, so a null count lets DsCardHead use its own
    /// default. Actions goes in as an attribute that carries the render fragment.
    /// </summary>
    private static void CardHead(RenderTreeBuilder builder, int sequence, string title, int? count,
        RenderFragment? actions = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", title);
        if (count is not null)
            builder.AddComponentParameter(2, "Count", count);
        builder.AddComponentParameter(3, "Level", 0);
        builder.AddComponentParameter(4, "Size", "body");
        builder.AddComponentParameter(5, "Class", "tm-sh");
        if (actions is not null)
            builder.AddAttribute(6, "Actions", actions);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Kind and Tone are sent only when given, so a chip without them uses DsChip's defaults.
    /// </summary>
    private static void Chip(RenderTreeBuilder builder, int sequence, string label,
        string? tone = null, string? kind = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsChip>(0);
        if (kind is not null)
            builder.AddComponentParameter(1, "Kind", kind);
        builder.AddComponentParameter(2, "Label", label);
        if (tone is not null)
            builder.AddComponentParameter(3, "Tone", tone);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void Icon(RenderTreeBuilder builder, int sequence, string kind, string size)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsStrokeIcon>(0);
        builder.AddComponentParameter(1, "Kind", kind);
        builder.AddComponentParameter(2, "Size", size);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds a newline text node between two sibling elements, the same whitespace that hand-written
    /// markup would put there.
    /// </summary>
    private static void Gap(RenderTreeBuilder builder, int sequence) =>
        builder.AddMarkupContent(sequence, "\n");

    /// <summary>
    /// Registration with the freshness tracker is tried on every parameter set until it succeeds,
    /// because the cascaded tracker may be absent at first; once a source exists, ??= keeps the
    /// first one.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // A load happens only when the team or the page's version changes, so re-renders with the
        // same parameters reuse the detail already shown.
        if (_loaded == (TeamId, Version)) return;
        _loaded = (TeamId, Version);
        await LoadAsync();
    }

    /// <summary>
    /// Called by the freshness tracker, not by a parameter change, so it reloads the current team
    /// as it is and leaves _loaded untouched.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        if (TeamId is null) return;
        await LoadAsync();
        // This call comes from the tracker rather than a UI event, so StateHasChanged is run
        // through InvokeAsync on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private async Task ReloadAsync()
    {
        // Marks the current pair as loaded, so the next parameter set with the same team and
        // version does not load a second time.
        _loaded = (TeamId, Version);
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing all three first puts the rail into its loading state and drops any old error or
        // observe message before the new read.
        _detail = null;
        _failure = null;
        _observeFailure = null;

        // Example: with "ann" typed for team 4, switching to team 9 clears the text, while a
        // reload of team 4 keeps "ann".
        if (_filteredTeam != TeamId)
        {
            _memberFilter = string.Empty;
            _filteredTeam = TeamId;
        }

        // With no team selected, the method stops after clearing, and BuildRenderTree shows the
        // "pick a team" prompt.
        if (TeamId is not { } id) return;

        try
        {
            // The key includes the team id, so each team has its own kept entry. A null API result
            // becomes KeyNotFoundException, which the first catch turns into the "not there"
            // message. The _loaded.Team check inside onLoaded stops a late answer for an earlier
            // team from overwriting the rail after the user has moved on.
            await Kept.RunAsync(KeptScreens.Key("teams.detail", id),
                async () => await Api.GetTeamByIdAsync(id)
                            ?? throw new KeyNotFoundException(),
                onLoaded: detail => { _freshnessSource?.Loaded(); if (_loaded.Team == id) _detail = TeamDetail.From(detail, Model!); },
                onFail: StateHasChanged);
        }
        catch (KeyNotFoundException)
        {
            // The same current-team check applies to failures, so an error from an earlier team's
            // read is dropped.
            if (_loaded.Team == id) _failure = "That team is not there any more.";
        }
        catch (Exception e)
        {
            // Any other failure is shown through ToUserMessage, and the retry button in
            // BuildRenderTree calls ReloadAsync.
            if (_loaded.Team == id) _failure = e.ToUserMessage();
        }
    }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Releases the freshness registration so the tracker stops calling RefreshForPillAsync after
    /// the rail is gone.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private string? _observeFailure;
    /// <summary>
    /// True while an observe request runs. It blocks re-entry in ObserveAsync and
    /// ChangeObservingAsync and disables the observe buttons.
    /// </summary>
    private bool _observing;

    /// <summary>The total, or "shown of total" while a filter is typed.</summary>
    private string Shown(int shown, int total) =>
        _memberFilter.Trim().Length == 0 ? total.ToString() : $"{shown} of {total}";

    /// <summary>
    /// Folds a cover line's tone onto the chip tones; accent reads as info and
    /// anything unknown as neutral.
    /// </summary>
    private static string ChipTone(string tone) => tone switch
    {
        "warn" => "warn",
        "accent" => "info",
        "info" => "info",
        "muted" => "muted",
        _ => "neutral",
    };

    private async Task ObserveAsync()
    {
        // A click that arrives while another observe change is running, or while no team is
        // selected, does nothing.
        if (_observing || TeamId is not { } id) return;
        _observing = true;
        _observeFailure = null;

        try
        {
            await Api.StartObservingAsync(id);
            // OnObserved runs inside the try, so an exception thrown by the page's handler is also
            // shown as the observe failure message.
            await OnObserved.InvokeAsync(id);
        }
        catch (Exception e)
        {
            _observeFailure = e.ToUserMessage();
        }
        finally
        {
            _observing = false;
        }
    }

    /// <summary>
    /// Starts on every team in <paramref name="start"/> ("Observe the teams
    /// under this one") and stops on every team in <paramref name="stop"/>
    /// (this one, or the teams under it), one request per team. A failure stops
    /// the batch and keeps what already succeeded; whatever did succeed still
    /// reports upward, so the page can refetch.
    /// </summary>
    private async Task ChangeObservingAsync(IReadOnlyList<int> start,
        IReadOnlyList<int> stop)
    {
        // A call that arrives while another change is running returns at once and does not raise
        // OnObservingChanged.
        if (_observing) return;
        _observing = true;
        _observeFailure = null;
        // These lists record only the ids whose request finished. Example: start [4, 7, 9] failing
        // at 7 reports started [4] and stopped [], and the stop list is never reached.
        var started = new List<int>();
        var stopped = new List<int>();

        // All starts run before any stops, one request at a time, in the order the lists give.
        try
        {
            foreach (var id in start)
            {
                await Api.StartObservingAsync(id);
                started.Add(id);
            }
            foreach (var id in stop)
            {
                await Api.StopObservingAsync(id);
                stopped.Add(id);
            }
        }
        catch (Exception e)
        {
            _observeFailure = e.ToUserMessage();
        }
        finally
        {
            _observing = false;
        }

        // This runs after the finally block on both success and failure, so the page learns about
        // partial changes as well as complete ones.
        await OnObservingChanged.InvokeAsync((started, stopped));
    }
}
