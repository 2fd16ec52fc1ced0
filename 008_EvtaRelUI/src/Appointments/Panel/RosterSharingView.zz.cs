/*
 * Shows who the current user's roster is shared with, with a Stop sharing button on each row and a
 * picker plus Share button for adding a team or person, all built by hand in BuildRenderTree. The
 * data comes from one API read, which runs when the Version parameter changes or when the
 * cascading freshness tracker calls back. Each share or unshare call replaces that data with the
 * sharing it returns. Loads and actions share the _seq counter, so an older read that arrives late
 * never overwrites newer state, and _busy lets only one share or unshare run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DsPick = EvtaRel.UI.Components.DsPick;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// Lets you decide who you share your roster with, and change it. Sharing is cumulative: those above
/// you already see your roster, and a pick only adds the team or person you pick.
/// </summary>
public class RosterSharingView : ComponentBase, IDisposable
{
    /// <summary>
    /// Bumping Version from the parent forces a reread; a value equal to _readFor is skipped.
    /// </summary>
    [Parameter] public int Version { get; set; }
    [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Created on the first parameter set only, and disposed with the component.
    /// </summary>
    private Services.FreshnessSource? _freshnessSource;

    /// <summary>
    /// Version last loaded for; null before the first load, so a Version of 0 still triggers a read
    /// on first render.
    /// </summary>
    private int? _readFor;
    /// <summary>
    /// Null while loading, and also when the API returns nothing, in which case _failure carries
    /// the explanation.
    /// </summary>
    private ApptRosterSharingDto? _sharing;
    private string? _failure;
    /// <summary>
    /// Key of the option chosen in the picker; cleared after a successful share, kept after a
    /// failure so the user can retry.
    /// </summary>
    private string? _pick;
    /// <summary>
    /// Incremented by every load and every action; a load whose captured value no longer matches is
    /// discarded.
    /// </summary>
    private int _seq;
    private bool _busy;
    /// <summary>
    /// Six hex characters from a new GUID make the heading id distinct per instance, so several
    /// views on one page don't collide on aria-labelledby.
    /// </summary>
    private readonly string _id = "rsv" + Guid.NewGuid().ToString("N")[..6];
    public void Dispose() => _freshnessSource?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "own-pane");
        // The section renders only once data exists; the failure line below is independent, so a
        // failed action shows its message under the still-visible list.
        if (_sharing is { } data)
        {
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "aria-labelledby", _id + "-st");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "id", _id + "-st");
            builder.AddContent(6, "Shared with");
            builder.CloseElement();
            if (data.Shares.Count == 0)
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "abk-k");
                builder.AddContent(9, "Only you, and those above you, see your roster.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "own-list");
                foreach (var share in data.Shares)
                {
                    builder.OpenElement(12, "li");
                    builder.AddAttribute(13, "class", "own-row");
                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "own-row-n");
                    builder.AddContent(16, share.Name);
                    builder.AddMarkupContent(17, " · ");
                    builder.AddContent(18, share.Line);
                    builder.CloseElement();
                    builder.AddMarkupContent(19, " ");
                    builder.OpenElement(20, "button");
                    builder.AddAttribute(21, "type", "button");
                    builder.AddAttribute(22, "class", "dlink");
                    // The attribute only marks the button; repeat clicks during an action are
                    // dropped by the _busy check in ActAsync.
                    builder.AddAttribute(23, "aria-disabled", _busy ? "true" : null);
                    // The foreach variable is fresh per iteration, so each row's callback unshares
                    // its own entry.
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnshareAsync(share)));
                    builder.AddAttribute(25, "aria-label", "Stop sharing with " + share.Name);
                    builder.AddContent(26, "Stop sharing");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // With no teams and no people Groups is empty, and the picker is replaced by the
            // explanatory note.
            if (Groups.Count > 0)
            {
                builder.OpenComponent<DsPick>(27);
                builder.AddComponentParameter(28, "Label", "Share with");
                // Placeholder text only while nothing is picked.
                builder.AddComponentParameter(29, "Text", _pick == null ? "Choose a team or a person" : null);
                builder.AddComponentParameter(30, "Title", "Choose a team or a person to share your roster with");
                builder.AddComponentParameter(31, "Groups", Groups);
                builder.AddComponentParameter(32, "Value", _pick);
                // Only stores the choice; nothing is sent until Share is clicked.
                builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _pick = v; }));
                builder.AddComponentParameter(34, "SearchLabel", "Search teams and people");
                builder.AddComponentParameter(35, "Foot", "Only people who open the Team roster are listed. Those above you see your roster already.");
                builder.CloseComponent();
                builder.AddMarkupContent(36, " ");
                builder.OpenComponent<DsButtonOutlinePrimary>(37);
                builder.AddComponentParameter(38, "Label", "Share");
                builder.AddComponentParameter(39, "Disabled", _pick == null || _busy);
                builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(ShareAsync)));
                builder.CloseComponent();
                builder.AddMarkupContent(41, " ");
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "abk-k");
                builder.AddContent(44, "They see your shifts and the time you block out, and change nothing on them.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "abk-k");
                builder.AddContent(47, "Only people who open the Team roster are listed. Those above you see your roster already.");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // A failure message wins over the loading indicator, which shows only when there is
        // neither data nor a message.
        if (_failure is { } failure)
        {
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "dnote");
            builder.AddAttribute(50, "data-tone", "bad");
            builder.AddAttribute(51, "role", "alert");
            builder.AddContent(52, failure);
            builder.CloseElement();
        }
        else if (_sharing == null)
        {
            builder.OpenComponent<DsStateLoading>(53);
            builder.AddComponentParameter(54, "Label", "Loading who you share your roster with");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Rebuilt from _sharing on each read. Team options carry their note and person options don't;
    /// an empty category adds no group, so 2 teams and 0 people give a single teams group.
    /// </summary>
    private IReadOnlyList<DsPick.Group> Groups
    {
        get
        {
            var data = _sharing;
            if (data == null) return [];
            var list = new List<DsPick.Group>();
            if (data.Teams.Count > 0)
                list.Add(new DsPick.Group("Your teams", data.Teams.Select(t =>
                    new DsPick.Option(t.Key, t.Name, t.Note, Line: t.Line)).ToList()));
            if (data.People.Count > 0)
                list.Add(new DsPick.Group("People", data.People.Select(p =>
                    new DsPick.Option(p.Key, p.Name, Line: p.Line)).ToList()));
            return list;
        }
    }

    /// <summary>
    /// The callback reloads and then asks for a render itself, since it fires outside the normal
    /// parameter cycle.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_freshnessSource == null)
        {
            _freshnessSource = Freshness?.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
        }
        // Same Version as last time: keep the current data rather than refetch on every parent
        // render.
        if (_readFor == Version) return;
        _readFor = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Example: a load captures 3, then an action bumps _seq to 4; when the load returns, 3 !=
        // 4 and its result is dropped.
        var issued = ++_seq;
        try
        {
            var data = await Api.GetRosterSharingAsync();
            if (issued != _seq) return;
            _sharing = data;
            // A null payload is reported as a message saying the position has no roster sharing,
            // which also suppresses the loading indicator.
            _failure = data == null ? "Your position does not share its roster." : null;
            // Freshness is marked only for a load that was not superseded.
            if (_freshnessSource != null) _freshnessSource.Loaded();
        }
        catch (Exception ex) { if (issued == _seq) _failure = ex.ToUserMessage(); }
    }

    private Task ShareAsync()
    {
        // When the pick doesn't parse into a team and person pair, the click does nothing.
        if (RosterShareRules.Parse(_pick) is not (var teamId, var personId)) return Task.CompletedTask;
        return ActAsync(() => Api.ShareRosterAsync(new ApptRosterShareRequest { TeamId = teamId, PersonId = personId }));
    }

    private Task UnshareAsync(ApptRosterShareDto share) =>
        ActAsync(() => Api.UnshareRosterAsync(new ApptRosterShareRequest { TeamId = share.TeamId, PersonId = share.PersonId }));

    /// <summary>
    /// Runs one share or unshare: clears the old message, invalidates any load in flight, then
    /// applies the returned sharing and problem.
    /// </summary>
    private async Task ActAsync(Func<Task<ApptRosterShareResultDto>> act)
    {
        if (_busy) return;
        _busy = true;
        _failure = null;
        // Invalidates an in-flight LoadAsync so its older snapshot cannot replace the one this
        // action returns.
        _seq++;
        try
        {
            var result = await act();
            // A result without sharing data keeps the previous list.
            if (result.Sharing != null) _sharing = result.Sharing;
            _failure = result.Problem;
            // Clearing the pick also disables Share again until a new choice is made.
            if (result.Problem == null) _pick = null;
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
