/*
 * Lets an administrator view and edit record-access settings, one per position and section. It
 * loads a RecordAccessDto through the API client and wraps it in a RecordAccessDraft, which holds
 * the picked section, the pending edits and the dirty state. The render tree shows an error card
 * while a load has failed, a loading card while the draft is null, and otherwise a view strip
 * above a split board. In the board, the side list picks a section or a position, and the main
 * pane lists the other side, with one Setting fragment per row that writes edits back into the
 * draft. The save bar sends the draft's request and replaces the draft with the server's reply.
 * The component also registers with the freshness tracker, which can ask it to reload, and with
 * the editor registry, which it tells about unsaved changes; Dispose releases both registrations.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.People;
using Raldalio.Core.Entities.Tenant.Authorization;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Record access on the shared kind strip and split board.
///
/// <para>
/// One setting per position and section: the administrator picks a section
/// or a position on the side list, and the main pane lists the other side
/// with its setting (Open, Reason or Request). A row whose position does not
/// hold the section's permission is shown faint with a note; a setting that
/// was changed since loading is marked as moved. A section's scope decides
/// whom it opens for without asking.
/// </para>
///
/// <para>
/// Reads and writes go through <see cref="IRaldalioApiClient"/>.
/// </para>
/// </summary>
public class RecordAccessBoard : ComponentBase, IDisposable
{
    /// <summary>
    /// Position id to start on. In position view it is used only when the user has not picked a
    /// position, and in section view it marks the matching row with the Focus flag.
    /// </summary>
    [Parameter] public int? Focus { get; set; }
    /// <summary>
    /// When false, locked is true on every render, so every setting shows as a chip and the
    /// section's scope shows as plain text.
    /// </summary>
    [Parameter] public bool CanManage { get; set; }
    /// <summary>
    /// A row whose position this administrator may not change shows its
    /// setting as a word rather than a control.
    /// </summary>
    [Parameter] public Func<int, bool>? MayChange { get; set; }

    /// <summary>The shell's shared read of this workspace.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Handle returned by the freshness tracker. LoadAsync calls Loaded on it only after a
    /// successful read, and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Refreshes this board when the shared read asks, never where there are
    /// unsaved changes to lose.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // A reload builds a fresh draft and replaces the current one, so running it while the
        // draft is dirty would throw away the administrator's edits.
        if (_draft is { IsDirty: true }) return;
        await LoadAsync();
        // The tracker's call comes from outside this component's own events, so the re-render is
        // sent through InvokeAsync onto the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Raised only after a successful save, with the DTO the server returned rather than the
    /// request that was sent.
    /// </summary>
    [Parameter] public EventCallback<RecordAccessDto> Saved { get; set; }

    protected override Task OnInitializedAsync()
    {
        // With no cascading tracker this stays null, and every later use is null-conditional, so
        // the board then simply never refreshes on request.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Blazor runs OnInitialized before OnInitializedAsync, so the editor registry already has
        // Describe before this first load starts.
        return LoadAsync();
    }

    /// <summary>
    /// Releases both registrations so that neither the tracker nor the registry calls back into a
    /// component that is gone.
    /// </summary>
    public void Dispose() { _freshnessSource?.Dispose(); _tracked?.Dispose(); }
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    private IDisposable? _tracked;
    /// <summary>
    /// Passes the window's closing token when a lifetime cascades in, and CancellationToken.None
    /// otherwise; the returned handle is kept in _tracked for Dispose.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        Describe,
        Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>
    /// What the editor registry reports while there are unsaved changes.
    /// </summary>
    private string? Describe()
    {
        var d = _draft;
        // Returns null unless there are unsaved edits, so a loading or failed board with no draft
        // reports nothing.
        return d is { IsDirty: true } ? "Record access" : null;
    }

    private async Task LoadAsync()
    {
        try
        {
            // Clearing both fields first makes the next render show the loading card, rather than
            // an old error or stale rows, while the request is running.
            _failure = null;
            _draft = null;
            var dto = await Api.GetRecordAccessAsync();
            _draft = new RecordAccessDraft(dto);
            // Tells the tracker about this read only when it succeeded.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // On failure _draft stays null, so the render shows the error card, whose Try again
            // button calls this same method.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Turns a scope picker value back into the enum. The values come from ScopeChoices, which uses
    /// each option's ToString, so Enum.Parse gets a valid name; any other string would throw.
    /// </summary>
    private static OwnPeopleScope ScopeOf(string key) => Enum.Parse<OwnPeopleScope>(key);

    /// <summary>
    /// With no MayChange delegate, every row counts as changeable.
    /// </summary>
    private bool MayChangeRow(int roleId) => MayChange?.Invoke(roleId) ?? true;

    /// <summary>
    /// Keys come from RoleId.ToString() in the position list, so int.Parse gets them back as ids.
    /// </summary>
    private void SelectPosition(string key) => _positionId = int.Parse(key);

    private void SetQuery(string value) => _q = value;

    /// <summary>
    /// The integer arguments are Blazor's sequence numbers, which it uses to match frames between
    /// renders. Each one is a fixed position in this source, so any new frame needs its own unique
    /// constant.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-page");
        if (_failure is { } failure)
        {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "ds-card");
            __builder.OpenComponent<DsStateInlineError>(4);
            __builder.AddComponentParameter(5, "Title", "Record access did not load");
            __builder.AddComponentParameter(6, "Message", failure);
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(8, "button");
                __builder2.AddAttribute(9, "class", "pctl");
                __builder2.AddAttribute(10, "type", "button");
                __builder2.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                __builder2.AddContent(12, "Try again");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else if (_draft is null)
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "ds-card");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "sr-load");
            __builder.OpenComponent<DsStateLoading>(17);
            __builder.AddComponentParameter(18, "Lines", 6);
            __builder.AddComponentParameter(19, "Label", "Loading record access");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            var d = _draft;
            // A board that cannot be managed and a board that is saving render the same way, as
            // read-only chips.
            var locked = !CanManage || _saving;
            var bySection = _by == "section";
            var sections = d.Sections;
            // Falls back to the first section when the draft has no selection. With no sections at
            // all, sel is null and the main pane shows only the save bar.
            var sel = d.Selected ?? sections.FirstOrDefault();
            // Order of choice: the user's pick, then Focus, then the first position. For example,
            // with no pick and Focus 7, role 7 is shown if it is in the list; otherwise the first
            // position is shown.
            var pos = d.Positions.FirstOrDefault(p => p.RoleId == _positionId)
                ?? d.Positions.FirstOrDefault(p => p.RoleId == Focus)
                ?? d.Positions.FirstOrDefault();
            // The trimmed query is used in both views; an empty query lets every row through.
            var query = _q.Trim();

            __builder.OpenComponent<DsKindStrip>(20);
            __builder.AddComponentParameter(21, "AriaLabel", "View");
            __builder.AddComponentParameter(22, "Segments", ByTabs);
            __builder.AddComponentParameter(23, "Value", _by);
            // Switching views also clears the search, because section-name text typed in one view
            // would otherwise filter position names in the other.
            __builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                _by = v;
                _q = string.Empty;
            }));
            __builder.CloseComponent();

            __builder.OpenComponent<DsSplit>(26);
            __builder.AddComponentParameter(27, "SideLabel", bySection ? "Sections" : "Positions");
            __builder.AddAttribute(28, "Side", (RenderFragment)(__builder2 =>
            {
                if (bySection)
                {
                    __builder2.OpenComponent<DsPickList>(29);
                    __builder2.AddComponentParameter(30, "Title", "Sections");
                    __builder2.AddComponentParameter(31, "Count", (int?)sections.Count);
                    __builder2.AddComponentParameter(32, "Value", sel?.Key);
                    // The section pick is stored in the draft rather than in a field here.
                    // LoadAsync and SaveAsync both build a new draft, so this code does not carry
                    // the pick across a reload or a save.
                    __builder2.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, k => d.Select(k)));
                    // The draft's Groups pairs a heading with its sections. Each item shows the
                    // section's label with the draft's AskWord as its third field.
                    IReadOnlyList<DsPickList.Group> sectionGroups = d.Groups
                        .Select(g => new DsPickList.Group(g.Item1,
                            [.. g.Item2.Select(s => new DsPickList.Item(s.Key, s.Label, d.AskWord(s.Key), null, null, null))],
                            true, null))
                        .ToList();
                    __builder2.AddComponentParameter(34, "Groups", sectionGroups);
                    __builder2.CloseComponent();
                    return;
                }

                __builder2.OpenComponent<DsPickList>(35);
                __builder2.AddComponentParameter(36, "Title", "Positions");
                __builder2.AddComponentParameter(37, "Count", (int?)d.Positions.Count);
                __builder2.AddComponentParameter(38, "Value", pos?.RoleId.ToString());
                __builder2.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, SelectPosition));
                // All positions go into one unlabelled group. Each shows its AskWord and its
                // people count text, and its key is the role id as a string, which SelectPosition
                // parses back.
                IReadOnlyList<DsPickList.Group> positionGroups =
                [
                    new DsPickList.Group(null,
                        [.. d.Positions.Select(p => new DsPickList.Item(p.RoleId.ToString(), p.RoleName,
                            d.AskWord(p), PositionPaneRules.People(p.People), null, null))],
                        true, null)
                ];
                __builder2.AddComponentParameter(40, "Groups", positionGroups);
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(41, "Main", (RenderFragment)(__builder2 =>
            {
                if (bySection && sel is not null)
                {
                    var scope = d.ScopeOf(sel.Key);
                    // Positions are filtered by name, case-insensitively. Rows without the
                    // permission stay in the list, because they can still be set.
                    var listed = d.Positions
                        .Where(p => query.Length == 0 || p.RoleName.Contains(query, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    __builder2.OpenComponent<DsPaneHead>(42);
                    __builder2.AddComponentParameter(43, "Title", sel.Label);
                    // Falls back to the section's Centre when Where returns null.
                    __builder2.AddComponentParameter(44, "Line", RecordAccessDraft.Where(sel) ?? sel.Centre);
                    __builder2.AddAttribute(45, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        // Read-only boards show the scope by name. Otherwise a picker writes the
                        // new scope into the draft through SetScope.
                        if (locked)
                        {
                            __builder3.AddMarkupContent(46, "<b>Opens without asking for</b>");
                            __builder3.OpenElement(47, "span");
                            __builder3.AddContent(48, RecordAccessDraft.ScopeName(scope));
                            __builder3.CloseElement();
                        }
                        else
                        {
                            __builder3.OpenComponent<DsPick>(49);
                            __builder3.AddComponentParameter(50, "Label", "Opens without asking for");
                            __builder3.AddComponentParameter(51, "Title", "Who " + sel.Label + " opens for without a reason or a request");
                            __builder3.AddComponentParameter(52, "Groups", ScopeChoices);
                            __builder3.AddComponentParameter(53, "Value", scope.ToString());
                            __builder3.AddComponentParameter(54, "ValueChanged",
                                EventCallback.Factory.Create<string>(this, v => d.SetScope(sel.Key, ScopeOf(v))));
                            __builder3.CloseComponent();
                        }

                        __builder3.OpenElement(55, "span");
                        __builder3.AddAttribute(56, "class", "sr-d");
                        __builder3.AddContent(57, RecordAccessDraft.ScopeDescription(scope));
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();

                    __builder2.OpenComponent<DsListBar>(59);
                    __builder2.AddComponentParameter(60, "Search", _q);
                    __builder2.AddComponentParameter(61, "SearchChanged", EventCallback.Factory.Create<string>(this, SetQuery));
                    __builder2.AddComponentParameter(62, "Placeholder", "Search a position");
                    __builder2.AddComponentParameter(63, "About", About);
                    __builder2.AddComponentParameter(64, "AboutLabel", "About Open, Reason and Request");
                    __builder2.CloseComponent();

                    __builder2.OpenElement(66, "div");
                    __builder2.AddAttribute(67, "class", "sr-list");
                    // GroupBy keeps the order in which positions first appear, so authority groups
                    // follow the draft's position order. A group never ends up empty here, because
                    // it is built from the filtered list.
                    foreach (var level in listed.GroupBy(p => AuthorityOption.For(p.AuthorityLevel).Label))
                    {
                        __builder2.OpenComponent<DsLineGroup>(68);
                        __builder2.AddComponentParameter(69, "Label", level.Key);
                        // The band comes from the rank of the group's first position only.
                        __builder2.AddComponentParameter(70, "Band", AuthorityBandRules.ForPositionRank(level.First().Rank)?.Token);
                        __builder2.AddAttribute(71, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            foreach (var p in level)
                            {
                                __builder3.OpenComponent<DsLine>(72);
                                __builder3.AddComponentParameter(73, "Name", p.RoleName);
                                __builder3.AddComponentParameter(74, "Meta", PositionPaneRules.People(p.People));
                                // Note and Faint come from the same Holds check. A row that does
                                // not hold the permission is still given an editable Setting, as
                                // the About text describes.
                                __builder3.AddComponentParameter(75, "Note", d.Holds(p, sel.Key) ? null : "· does not hold the permission");
                                __builder3.AddComponentParameter(76, "Focus", p.RoleId == Focus);
                                // Moved is asked of the draft for each row, so it reflects edits
                                // made since the draft was built.
                                __builder3.AddComponentParameter(77, "Moved", d.Moved(p.RoleId, sel.Key));
                                __builder3.AddComponentParameter(78, "Faint", !d.Holds(p, sel.Key));
                                __builder3.AddAttribute(79, "ChildContent", (RenderFragment)(__builder4 =>
                                    __builder4.AddContent(80, Setting(d, p, sel, locked))));
                                __builder3.CloseComponent();
                            }
                        }));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                }
                else if (!bySection && pos is not null)
                {
                    __builder2.OpenComponent<DsPaneHead>(81);
                    __builder2.AddComponentParameter(82, "Title", pos.RoleName);
                    // The line pairs the people count with a section count. For example, if the
                    // position holds 3 of 5 sections, SectionLine receives 3 and 5.
                    __builder2.AddComponentParameter(83, "Line",
                        PositionPaneRules.People(pos.People) + " · " +
                        PositionVisibilityWords.SectionLine(sections.Count(s => d.Holds(pos, s.Key)), sections.Count));
                    __builder2.CloseComponent();

                    __builder2.OpenComponent<DsListBar>(85);
                    __builder2.AddComponentParameter(86, "Search", _q);
                    __builder2.AddComponentParameter(87, "SearchChanged", EventCallback.Factory.Create<string>(this, SetQuery));
                    __builder2.AddComponentParameter(88, "Placeholder", "Search a section");
                    __builder2.AddComponentParameter(89, "About", About);
                    __builder2.AddComponentParameter(90, "AboutLabel", "About Open, Reason and Request");
                    __builder2.CloseComponent();

                    __builder2.OpenElement(92, "div");
                    __builder2.AddAttribute(93, "class", "sr-list");
                    // Sections are filtered inside each heading, and a heading left with no
                    // matches is skipped, so a search can hide whole groups.
                    foreach (var (label, group) in d.Groups)
                    {
                        var listed = group
                            .Where(s => query.Length == 0 || s.Label.Contains(query, StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        if (listed.Count == 0) continue;

                        __builder2.OpenComponent<DsLineGroup>(94);
                        __builder2.AddComponentParameter(95, "Label", label);
                        __builder2.AddAttribute(96, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            foreach (var s in listed)
                            {
                                __builder3.OpenComponent<DsLine>(97);
                                __builder3.AddComponentParameter(98, "Name", s.Label);
                                __builder3.AddComponentParameter(99, "Meta", RecordAccessDraft.Where(s));
                                __builder3.AddComponentParameter(100, "Note", d.Holds(pos, s.Key) ? null : "· does not hold the permission");
                                __builder3.AddComponentParameter(101, "Moved", d.Moved(pos.RoleId, s.Key));
                                __builder3.AddComponentParameter(102, "Faint", !d.Holds(pos, s.Key));
                                __builder3.AddAttribute(103, "ChildContent", (RenderFragment)(__builder4 =>
                                    __builder4.AddContent(104, Setting(d, pos, s, locked))));
                                __builder3.CloseComponent();
                            }
                        }));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                }

                // The save bar is drawn outside both branches, so pending edits can still be saved
                // or discarded when no section or position is shown.
                __builder2.OpenComponent<DsSaveBar>(105);
                __builder2.AddComponentParameter(106, "HasChanges", d.IsDirty);
                __builder2.AddComponentParameter(107, "Count", d.ChangeCount);
                __builder2.AddComponentParameter(108, "Line", d.ChangeLine);
                __builder2.AddComponentParameter(109, "Problem", _saveFailure);
                __builder2.AddComponentParameter(110, "Saving", _saving);
                __builder2.AddComponentParameter(111, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
                __builder2.AddComponentParameter(112, "OnDiscard", EventCallback.Factory.Create(this, Discard));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds one row's control: a chip when the board is locked or the row may not be changed,
    /// otherwise a picker. Both show the draft's Title for this position and section.
    /// </summary>
    private RenderFragment Setting(RecordAccessDraft d, PositionRecordAccessDto p, RecordSectionDto s,
        bool locked) =>
        __builder =>
        {
            var v = d.ValueOf(p.RoleId, s.Key);
            if (locked || !MayChangeRow(p.RoleId))
            {
                __builder.OpenElement(113, "span");
                __builder.AddAttribute(114, "class", "sr-word");
                __builder.OpenComponent<DsChip>(115);
                __builder.AddComponentParameter(116, "Label", RecordAccessDraft.Label(v));
                __builder.AddComponentParameter(117, "Tone", RecordAccessDraft.Tone(v));
                __builder.AddComponentParameter(118, "Title", d.Title(p, s));
                __builder.CloseComponent();
                __builder.CloseElement();
                return;
            }

            __builder.OpenComponent<DsPick>(119);
            __builder.AddComponentParameter(120, "Groups", ValueChoices);
            __builder.AddComponentParameter(121, "Value", v.ToString());
            __builder.AddComponentParameter(122, "Title", d.Title(p, s));
            __builder.AddComponentParameter(123, "ValueChanged",
                EventCallback.Factory.Create<string>(this, k => d.Set(p.RoleId, s.Key, Enum.Parse<RecordAccessValue>(k))));
            __builder.CloseComponent();
        };

    /// <summary>
    /// Which of the three a setting answers with, given this holder.
    /// </summary>
    private static readonly IReadOnlyList<DsPick.Group> ValueChoices =
    [
        new(null,
        [
            new("Open", "Open", "without asking", RecordAccessDraft.Tone(RecordAccessValue.Open)),
            new("Reason", "Reason", "for anyone else, a reason first",
                RecordAccessDraft.Tone(RecordAccessValue.Reason)),
            new("Request", "Request", "for anyone else, an approved request",
                RecordAccessDraft.Tone(RecordAccessValue.Request)),
        ])
    ];

    /// <summary>
    /// The scopes a section can open without asking for.
    /// </summary>
    private static readonly IReadOnlyList<DsPick.Group> ScopeChoices =
    [
        new(null, [.. RecordAccessDraft.ScopeOptions.Select(o =>
            new DsPick.Option(o.Value.ToString(), o.Name))])
    ];

    /// <summary>
    /// Shown from the list bar in both views.
    /// </summary>
    private const string About =
        "Open: opens without asking. Reason: for anyone else, a reason first. " +
        "Request: for anyone else, an approved request. A position that does " +
        "not hold a section's permission can still be set, and the setting " +
        "applies the day it holds it.";

    /// <summary>
    /// The kind strip's two views; the value the strip writes is the
    /// segment's key.
    /// </summary>
    private static readonly IReadOnlyList<DsSegmentScope.Segment> ByTabs =
    [
        new("section", "By section"),
        new("position", "By position"),
    ];

    /// <summary>
    /// Either "section" or "position", the keys of ByTabs; any value other than "section" renders
    /// the position view.
    /// </summary>
    private string _by = "section";
    /// <summary>
    /// Search text, shared by both views and cleared whenever the view changes.
    /// </summary>
    private string _q = string.Empty;
    /// <summary>
    /// Null until the user picks a position, which lets Focus and then the first position decide
    /// which one is shown.
    /// </summary>
    private int? _positionId;
    /// <summary>
    /// Null while loading or after a failed load; the render treats null as loading unless _failure
    /// is set.
    /// </summary>
    private RecordAccessDraft? _draft;
    private string? _failure;
    /// <summary>
    /// Kept apart from _failure so that a failed save shows in the save bar and does not replace
    /// the board.
    /// </summary>
    private string? _saveFailure;
    /// <summary>
    /// True only while UpdateRecordAccessAsync is pending; it locks the rows and is passed to the
    /// save bar.
    /// </summary>
    private bool _saving;

    /// <summary>
    /// Discards edits back to what was last loaded, without reading the
    /// server again.
    /// </summary>
    private void Discard()
    {
        // Also clears any save error, since it described edits that are now gone.
        _draft?.Discard();
        _saveFailure = null;
    }

    private async Task SaveAsync()
    {
        // Does nothing when there is no draft or nothing has changed.
        if (_draft is not { IsDirty: true } d) return;

        // Setting this before the await locks the controls, so no edits land in the draft while
        // its request is in flight.
        _saving = true;
        _saveFailure = null;
        try
        {
            var saved = await Api.UpdateRecordAccessAsync(d.ToRequest());
            // Rebuilds the draft from the server's reply, so the board shows what was stored
            // rather than what was sent.
            _draft = new RecordAccessDraft(saved);
            await Saved.InvokeAsync(saved);
        }
        catch (Exception ex)
        {
            // On failure the draft and its edits are kept, so the administrator can retry or
            // discard.
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on both paths, so the controls unlock even when the save throws.
            _saving = false;
        }
    }
}
