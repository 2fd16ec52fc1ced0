/*
 * Shows an admin board of positions, grouped by authority level, where each position has one
 * setting for how far it can see. The data is fetched through the API client and held in a
 * WhoSeesWhatDraft, which keeps unsaved edits, the change count and the values to send. If loading
 * fails, an inline error offers a retry that reloads. Saving sends the draft's request and then
 * fetches again into a new draft; discarding reverts the draft. A freshness registration reloads
 * the board only while it has no unsaved edits. An editor registration names the board while it is
 * dirty, and both registrations are released in Dispose.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.People;
using Raldalio.Core.Enums;
using Raldalio.Core.Visibility;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>One setting for every position: who it sees, across every centre.
/// The permission it holds in a centre is unchanged.</summary>
public class WhoSeesWhatBoard : ComponentBase, IDisposable
{
    /// <summary>One block of the levels, without a heading.</summary>
    private static readonly IReadOnlyList<DsPick.Group> LevelChoices = new[]
    {
        new DsPick.Group(null, WhoSeesWhatDraft.Levels.Select(l =>
            new DsPick.Option(l.ToString(), ReachRules.Label(l))).ToList()),
    };

    /// <summary>
    /// Three states are checked in order: a load failure wins, then a missing draft means loading
    /// is still under way, and otherwise the board is drawn. Sequence numbers stay fixed for each
    /// call site so the renderer can match elements across renders, so any new element needs its
    /// own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-card");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "Who sees what did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(6, "button");
                retry.AddAttribute(7, "class", "pctl");
                retry.AddAttribute(8, "type", "button");
                // LoadAsync clears both _failure and _draft first, so pressing retry switches to
                // the loading state until the call returns.
                retry.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(10, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_draft is null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "wsw-pad");
            builder.OpenComponent<DsStateLoading>(13);
            builder.AddComponentParameter(14, "Lines", 6);
            builder.AddComponentParameter(15, "Label", "Loading who sees what");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            var d = _draft;
            // The board is read-only when managing is not allowed or while a save is in flight, so
            // the draft cannot change under a request that is being sent.
            var locked = !CanManage || _saving;

            builder.OpenComponent<DsListBar>(16);
            builder.AddComponentParameter(17, "Search", _q);
            builder.AddComponentParameter(18, "SearchChanged",
                EventCallback.Factory.Create<string>(this, v => { _q = v; }));
            builder.AddComponentParameter(19, "Placeholder", "Search a position");
            builder.AddComponentParameter(20, "AboutLabel", "About who sees what");
            builder.AddComponentParameter(21, "About",
                "One setting for each position, used by every centre: people, clients, roster, forms, plans, funding, houses and dashboards. The To do list is not here. Where work goes is set on To do list and notifications. Everyone sees their own records. A team covered for leave, observed, or reached by a Teams › Access grant, counts as one they are in. Whoever holds a money centre's permission sees everyone there. Rank decides which records in reach open.");
            builder.CloseComponent();
            builder.AddMarkupContent(22, "\r\n            ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sr-list");
            // Because the query is trimmed, a search of only spaces matches every position, just
            // as an empty search does.
            var query = _q.Trim();
            // Names are matched case-insensitively, so "lead" keeps both "Team lead" and "Lead
            // carer". Groups are keyed by the label of the authority level derived from each rank.
            // GroupBy keeps the order in which each label first appears in d.Positions.
            var levels = d.Positions
                .Where(p => query.Length == 0 || p.RoleName.Contains(query, StringComparison.OrdinalIgnoreCase))
                .GroupBy(p => AuthorityOption.For(AuthorityLevelExtensions.FromRank(p.Rank).ToString()).Label);
            foreach (var level in levels)
            {
                builder.OpenComponent<DsLineGroup>(25);
                builder.AddComponentParameter(26, "Label", level.Key);
                // The band comes only from the first position in the group, and it is null when no
                // band matches that rank.
                builder.AddComponentParameter(27, "Band", AuthorityBandRules.ForPositionRank(level.First().Rank)?.Token);
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(rows =>
                {
                    foreach (var p in level)
                    {
                        rows.OpenComponent<DsLine>(29);
                        rows.AddComponentParameter(30, "Name", p.RoleName);
                        rows.AddComponentParameter(31, "Meta", PositionPaneRules.People(p.People));
                        rows.AddComponentParameter(32, "Note", d.Means(p));
                        rows.AddComponentParameter(33, "Focus", p.RoleId == Focus);
                        rows.AddComponentParameter(34, "Moved", d.Moved(p.RoleId));
                        rows.AddAttribute(35, "ChildContent", (RenderFragment)(cell =>
                        {
                            // A position shows a plain chip with its current label when it is
                            // fixed, when the board is locked, or when the MayChange rule rejects
                            // its role id.
                            if (p.Fixed || locked || !MayChangeRow(p.RoleId))
                            {
                                cell.OpenElement(36, "span");
                                cell.AddAttribute(37, "class", "sr-word");
                                cell.OpenComponent<DsChip>(38);
                                cell.AddComponentParameter(39, "Label", d.Label(p));
                                cell.CloseComponent();
                                cell.CloseElement();
                                return;
                            }
                            cell.OpenComponent<DsPick>(40);
                            cell.AddComponentParameter(41, "Groups", LevelChoices);
                            // The value is the level's enum name, which matches the option keys in
                            // LevelChoices, built with l.ToString(). LevelOf parses the name back
                            // into the level.
                            cell.AddComponentParameter(42, "Value", d.ValueOf(p.RoleId).ToString());
                            cell.AddComponentParameter(43, "Title", "Who " + p.RoleName + " can see");
                            cell.AddComponentParameter(44, "ValueChanged",
                                EventCallback.Factory.Create<string>(this, v => { d.Set(p, LevelOf(v)); }));
                            cell.CloseComponent();
                        }));
                        rows.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");

            builder.OpenComponent<DsSaveBar>(46);
            // The save bar takes its dirty flag, its count and its summary line from the draft, so
            // it reflects every Set and Discard.
            builder.AddComponentParameter(47, "HasChanges", d.IsDirty);
            builder.AddComponentParameter(48, "Count", d.ChangeCount);
            builder.AddComponentParameter(49, "Line", d.ChangeLine);
            builder.AddComponentParameter(50, "Problem", _saveFailure);
            builder.AddComponentParameter(51, "Saving", _saving);
            builder.AddComponentParameter(52, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
            builder.AddComponentParameter(53, "OnDiscard", EventCallback.Factory.Create(this, Discard));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The row whose role id equals this value is drawn with Focus set; when the value is null, no
    /// row is.
    /// </summary>
    [Parameter] public int? Focus { get; set; }
    /// <summary>Whether a change here is permitted at all; without it the board
    /// is read-only.</summary>
    [Parameter] public bool CanManage { get; set; }

    /// <summary>Turn a level's <c>Name</c> back into the level. <see cref="DsPick"/>
    /// carries its choice as a string.</summary>
    private static ReachDepth LevelOf(string key)
        => Enum.Parse<ReachDepth>(key);

    /// <summary>Whether this particular row may be changed. Without a rule every
    /// row may.</summary>
    [Parameter] public Func<int, bool>? MayChange { get; set; }

    /// <summary>
    /// With no rule supplied, every row counts as changeable, subject to Fixed and locked.
    /// </summary>
    private bool MayChangeRow(int roleId) => MayChange?.Invoke(roleId) ?? true;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    private async Task RefreshForPillAsync()
    {
        // A reload replaces the draft, so it is skipped while edits are unsaved; otherwise a
        // refresh signal would wipe them.
        if (_draft is not null && _draft.IsDirty) return;
        await LoadAsync();
        // InvokeAsync is used so the re-render runs on the renderer's context even when the
        // tracker calls back from elsewhere.
        await InvokeAsync(StateHasChanged);
    }

    protected override Task OnInitializedAsync()
    {
        // The ??= keeps the registration to one. When no tracker cascades, the source stays null
        // and the later Loaded and Dispose calls do nothing.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    public void Dispose()
    {
        // Both registrations are released, so neither the tracker nor the editor registry keeps
        // calling back into a disposed board.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    private IDisposable? _tracked;

    /// <summary>
    /// The registry receives a function that returns the board's name only while the draft is
    /// dirty, and null otherwise. It also receives the window's Closed token, or an empty token
    /// when no lifetime cascades.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(() => _draft is { IsDirty: true }
            ? "Who sees what" : null, Lifetime?.Closed ?? default);
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    private WhoSeesWhatDraft? _draft;
    private string _q = string.Empty;
    private string? _failure;
    private string? _saveFailure;
    private bool _saving;

    private async Task LoadAsync()
    {
        // Clearing _failure and _draft first puts the render into the loading state for the
        // duration of the call.
        _failure = null;
        _draft = null;
        try
        {
            var dto = await Api.GetWhoSeesWhatAsync();
            _draft = new WhoSeesWhatDraft(dto);
            // Loaded is reported only after a successful fetch. A failure leaves the message in
            // _failure, which the render shows with the retry button.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private void Discard()
    {
        // Any save error is cleared along with the edits, so the save bar no longer shows a
        // problem for changes that are gone.
        _draft?.Discard();
        _saveFailure = null;
    }

    private async Task SaveAsync()
    {
        // Without a draft or any change, nothing is sent.
        if (_draft is null || !_draft.IsDirty) return;
        _saving = true;
        _saveFailure = null;
        try
        {
            await Api.SaveWhoSeesWhatAsync(_draft.ToRequest());
            // After a successful save, fetching again builds a clean draft from the stored state.
            // If that fetch throws, the message goes to _saveFailure and the earlier draft stays
            // in place.
            var fresh = await Api.GetWhoSeesWhatAsync();
            _draft = new WhoSeesWhatDraft(fresh);
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            // The finally block clears _saving on success and on failure alike, which unlocks the
            // board and the save bar.
            _saving = false;
        }
    }
}
