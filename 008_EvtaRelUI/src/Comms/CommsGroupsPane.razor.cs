/*
 * Lists the viewer's mail-merge groups and edits one at a time, drawing every figure from the
 * people list read alongside them. LoadAsync reads people and groups together, and ReadGroupsAsync
 * turns each group into a draft keyed by id and settles which one is selected. Rendering always
 * goes through Draft, which falls back to the saved draft until Edit clones it on the first
 * change, and Dirty then compares that clone with the saved one. Save, copy and delete all run
 * through WriteAsync. It sends the write, clears the transient UI state, reads the groups again,
 * restores the selection and raises OnChanged. The selection is held in three fields: _currentId,
 * _new and _draft.
 */
using Raldalio.Client;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
namespace EvtaRel.UI.Comms;

using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;

/// <summary>
/// The mail merge's groups. Rules pick the people, the list reads them back with who is in it and
/// why, and people can be added or left out by hand.
///
/// The group being edited is a copy of the saved one, so Dirty is computed against the group as it
/// was last read. The rules in Raldalio.Client.Comms count the members shown here.
/// </summary>
public class CommsGroupsPane : ComponentBase, IDisposable
{
    /// <summary>The person looking, and what they may do.</summary>
    [Parameter, EditorRequired] public CommsViewerDto Viewer { get; set; } = new();
    /// <summary>Asks the pane to open a group, or a new one when there is none.</summary>
    [Parameter] public CommsGroupOpen OpenRequest { get; set; }
    /// <summary>Use it in the mail merge: the id of the group now selected there.</summary>
    [Parameter] public EventCallback<int> OnUse { get; set; }
    /// <summary>Saved, copied or deleted, so whatever reads their number behind them reads it again.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// Optional cascade; when absent, OnInitializedAsync registers no freshness source, so the pill
    /// refresh and the Loaded signal are simply skipped.
    /// </summary>
    [CascadingParameter] public FreshnessTracker Freshness { get; set; }
    /// <summary>
    /// Optional cascade whose Closed token bounds the editor tracking; without it the tracker gets
    /// a default token.
    /// </summary>
    [CascadingParameter] public WindowLifetime Lifetime { get; set; }
    /// <summary>
    /// Registry that is asked, through a callback, whether this pane holds unsaved work and under
    /// what name.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; }
    /// <summary>
    /// Source of the people list and of the group create, change, delete and list calls.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Everyone the viewer can see; rule counts, member lists, pick values and searches are all
    /// computed from this list on each render.
    /// </summary>
    private List<CommsPersonDto> _people = new();
    /// <summary>
    /// The groups exactly as last read, kept for the name checks in SaveProblem and NameProblem.
    /// </summary>
    private List<CommsGroupDto> _groups = new();
    /// <summary>
    /// One draft per saved group, keyed by group id; replaced wholesale on every read, so it is
    /// never edited in place.
    /// </summary>
    private Dictionary<int, CommsGroupDraft> _saved = new();

    /// <summary>
    /// Id of the saved group on screen; ignored while _new is true.
    /// </summary>
    private int? _currentId;
    private bool _new;
    /// <summary>
    /// The edited clone, or null while nothing has changed; a new group's draft also lives here.
    /// </summary>
    private CommsGroupDraft _draft;
    /// <summary>
    /// Index into Draft.Rules of the rule whose value picker is open, or null when none is open.
    /// </summary>
    private int? _pick;
    private bool _addOpen;
    private string _pickQuery = "";
    private string _query = "";
    private bool _confirmDelete;
    /// <summary>
    /// True while a write is in flight; guards SaveAsync and disables the write buttons.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Starts true, so the first render shows the loading state instead of an empty pane.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Load failure text; when set, the whole pane is replaced by the error and a retry button.
    /// </summary>
    private string _failure;
    /// <summary>
    /// Problem from a save check or a write, shown under the group heading; any edit clears it.
    /// </summary>
    private string _problem;
    /// <summary>
    /// Serial of the last OpenRequest acted on, so the same request is not applied twice.
    /// </summary>
    private int _appliedOpen;
    private FreshnessSource _freshnessSource;
    private IDisposable _tracked;

    // The heading over the viewer's own groups.
    private const string Yours = "Yours";

    // Who can use the group, whether all or any of the rules must match, and is / is not.
    private static readonly IReadOnlyList<DsSegment.Option> OwnOptions =
    [
        new DsSegment.Option("me", "Only me"),
        new DsSegment.Option("everyone", "Everyone"),
    ];
    /// <summary>
    /// Value "any" selects any-match; the render maps every other Match value to "all".
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> MatchOptions =
    [
        new DsSegment.Option("all", "All of these"),
        new DsSegment.Option("any", "Any of these"),
    ];
    /// <summary>
    /// Only "not" is treated as negation when rendering; any other Op reads as "is".
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> OpOptions =
    [
        new DsSegment.Option("is", "is"),
        new DsSegment.Option("not", "is not"),
    ];

    // The saved group picked, or nothing; the draft being edited, else the saved group, else a new one.
    private CommsGroupDraft Saved => !_new && _currentId is int id
        ? _saved.GetValueOrDefault(id) : null;
    /// <summary>
    /// The last fallback assigns into _draft, so a brand-new draft is created once and then reused.
    /// It never happens while a saved group is selected, because Saved answers first.
    /// </summary>
    private CommsGroupDraft Draft => _draft ?? Saved ?? (_draft = CommsGroupDraft.New(Viewer.Name));

    // New counts however little it contains; a group already saved only needs Save once something
    // in it differs from how it was read, so opening one and reading it is not a dirty screen.
    private bool Dirty => _new || (_draft is not null && Saved is { } s && !_draft.SameAs(s));

    // Your own first, then what people share with you.
    private IEnumerable<(string Heading, List<CommsGroupDraft> Drafts)> Sections
    {
        get
        {
            // Groups are sorted by name, ignoring case under the current culture, before being
            // split, so both sections come out alphabetical.
            List<CommsGroupDraft> groups = _saved.Values.OrderBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            List<CommsGroupDraft> yours = groups.Where(g => g.IsMine).ToList();
            List<CommsGroupDraft> shared = groups.Where(g => !g.IsMine).ToList();
            // An empty section is not yielded at all, so no heading appears without items under
            // it.
            if (yours.Count > 0) yield return (Yours, yours);
            if (shared.Count > 0) yield return ("Shared with you", shared);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, one per source position, because Blazor diffs renders
    /// by them; a branch or loop must keep its own numbers stable between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A load failure takes over the whole pane; Try again runs LoadAsync directly, which
        // clears _failure first.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Groups did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenComponent<DsButtonControl>(4);
                inner.AddComponentParameter(5, "Label", "Try again");
                inner.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, LoadAsync));
                inner.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }
        // The spinner shows only when no people have been read yet. A later reload from the pill
        // keeps the current pane on screen, together with any unsaved edits.
        if (_loading && _people.Count == 0)
        {
            builder.OpenComponent<DsStateLoading>(7);
            builder.AddComponentParameter(8, "Label", "Reading the groups and the people on your list");
            builder.CloseComponent();
            return;
        }

        // Read once so the whole render works on one object. Draft can create a new draft for a
        // new group, so it must not be read repeatedly to no purpose.
        CommsGroupDraft draft = Draft;
        bool may = draft.IsMine;
        // Members is computed once here and reused for the stats, type counts and member list
        // further down.
        List<CommsGroupMember> members = CommsGroupEngine.Members(draft, _people);
        bool dirty = Dirty;
        // A blank or whitespace-only name shows as "New group"; for example "  Parents " shows as
        // "Parents".
        string title = draft.Name.Trim() is { Length: > 0 } named ? named : "New group";

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "cgp-o");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "cgp");

        // The groups.
        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "cgp-card");
        builder.AddAttribute(15, "aria-label", "Groups");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "cgp-lh");
        builder.AddMarkupContent(18, "<b class=\"cgp-h\">Groups</b>\r\n                    ");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "cml-btn");
        builder.AddAttribute(22, "data-t", "accent");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewGroup));
        builder.AddContent(24, "New group");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n                ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "cgp-list");
        // While a new group is being made, it gets its own pressed entry under a "Yours" heading
        // of its own, since it is not yet in _saved.
        if (_new)
        {
            builder.AddMarkupContent(28, "<span class=\"ccm-sec\">Yours</span>\r\n                        ");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "ccm-it cgp-it");
            builder.AddAttribute(32, "data-on", "1");
            builder.AddAttribute(33, "aria-pressed", "true");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "ccm-it-n");
            builder.AddContent(36, title);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n                            ");
            builder.AddMarkupContent(38, "<span class=\"ccm-it-m\">Not saved yet</span>");
            builder.CloseElement();
        }
        foreach ((string heading, List<CommsGroupDraft> drafts) in Sections)
        {
            // That heading is already printed above the unsaved entry, so the Yours heading from
            // Sections is skipped to avoid showing it twice.
            if (!_new || heading != Yours)
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "ccm-sec");
                builder.AddContent(41, heading);
                builder.CloseElement();
            }
            foreach (CommsGroupDraft group in drafts)
            {
                // Only a saved group can be marked selected; while _new is true none is.
                bool on = !_new && group.Id == _currentId;
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", "ccm-it cgp-it");
                builder.AddAttribute(45, "data-on", on ? "1" : null);
                builder.AddAttribute(46, "aria-pressed", on ? "true" : "false");
                // Every entry here comes from _saved, which is keyed by Id, so Id has a value.
                // Picking throws away any unsaved edits to the current group.
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(group.Id.Value)));
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "ccm-it-n");
                builder.AddContent(50, group.Name);
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                                ");
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "ccm-it-m");
                // Each listed group's size comes from running the rules against every person, so
                // this list costs one membership pass per group on every render.
                builder.AddContent(54, CommsGroupEngine.SizeLine(group, CommsGroupEngine.Members(group, _people).Count));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // The empty message is held back while a new group is shown, since the list then holds
        // that one entry.
        if (!_new && _saved.Count == 0)
            builder.AddMarkupContent(55, "<span class=\"ccm-none\">No groups yet. Make one with New group.</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n\r\n            ");

        // The group picked.
        builder.OpenElement(57, "section");
        builder.AddAttribute(58, "class", "cgp-card");
        builder.AddAttribute(59, "aria-label", title);
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "cgp-gh");
        // Only the owner gets an editable name; each keystroke goes through Edit, which creates
        // the draft on the first change.
        if (may)
        {
            builder.OpenElement(62, "input");
            builder.AddAttribute(63, "class", "cgp-name");
            builder.AddAttribute(64, "value", draft.Name);
            builder.AddAttribute(65, "maxlength", "100");
            builder.AddAttribute(66, "placeholder", "Name the group");
            builder.AddAttribute(67, "aria-label", "Group name");
            builder.AddAttribute(68, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Edit(d => d.Name = e.Value?.ToString() ?? string.Empty)));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(69, "b");
            builder.AddAttribute(70, "class", "cgp-name-ro");
            builder.AddContent(71, draft.Name);
            builder.CloseElement();
        }
        builder.OpenComponent<DsRecordId>(72);
        builder.AddComponentParameter(73, "Kind", "Group");
        // A new group has no id yet, so the record id is passed as null.
        builder.AddComponentParameter(74, "Id", _new ? null : _currentId);
        builder.CloseComponent();
        builder.AddMarkupContent(75, "\r\n                    ");
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "cgp-row");
        builder.OpenElement(78, "span");
        builder.AddAttribute(79, "class", "cgp-own");
        builder.AddContent(80, CommsGroupEngine.OwnerLine(draft));
        builder.CloseElement();
        // Sharing can be changed only by an owner whose viewer rights allow sharing groups;
        // everyone else just sees the owner line.
        if (may && Viewer.CanShareGroups)
        {
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "cgp-who");
            builder.AddMarkupContent(83, "<span class=\"cgp-who-k\" id=\"cgp-who\">Who can use it</span>\r\n                                ");
            builder.OpenComponent<DsSegment>(84);
            builder.AddComponentParameter(85, "Small", true);
            builder.AddComponentParameter(86, "Options", OwnOptions);
            builder.AddComponentParameter(87, "Value", draft.Shared ? "everyone" : "me");
            builder.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Edit(d => d.Shared = v == "everyone")));
            builder.AddComponentParameter(89, "LabelledBy", "cgp-who");
            builder.CloseComponent();
            builder.CloseElement();
        }
        // A group the viewer does not own can only be copied; CopyAsync saves a new group owned by
        // the viewer.
        if (!may)
        {
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "type", "button");
            builder.AddAttribute(92, "class", "cml-btn");
            builder.AddAttribute(93, "disabled", _busy);
            builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
            builder.AddContent(95, "Make a copy to change it");
            builder.CloseElement();
        }
        builder.CloseElement();
        // Set by a failed save check or write and cleared by the next Edit, so it describes the
        // last attempt only.
        if (_problem is { } problem)
        {
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "cgp-err");
            builder.AddAttribute(98, "role", "alert");
            builder.AddContent(99, problem);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(100, "\r\n                ");
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "cgp-body");
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "cgp-sum");
        builder.AddContent(105, CommsGroupEngine.Summary(draft));
        builder.CloseElement();
        // The dropped-search note appears only to the owner, who is the one able to act on it.
        if (draft.DroppedSearch is { } dropped && may)
        {
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "cgp-note");
            builder.AddContent(108, CommsGroupEngine.DroppedSearchLine(dropped));
            builder.CloseElement();
        }

        // The rules.
        builder.OpenElement(109, "section");
        builder.AddAttribute(110, "class", "cgp-sec");
        builder.AddAttribute(111, "aria-label", "Who the rules find");
        builder.OpenComponent<DsCardHead>(112);
        builder.AddComponentParameter(113, "Title", "Who the rules find");
        builder.AddComponentParameter(114, "Level", 0);
        builder.AddComponentParameter(115, "Size", "body");
        builder.AddAttribute(116, "Actions", (RenderFragment)(inner =>
        {
            // The all/any choice matters only when two or more rules are joined, so it is hidden
            // for zero or one rule.
            if (draft.Rules.Count > 1)
            {
                inner.OpenComponent<DsSegment>(117);
                inner.AddComponentParameter(118, "Small", true);
                inner.AddComponentParameter(119, "Options", MatchOptions);
                inner.AddComponentParameter(120, "Value", draft.Match == "any" ? "any" : "all");
                inner.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => Edit(d => d.Match = v)));
                inner.AddComponentParameter(122, "Disabled", !may);
                inner.AddComponentParameter(123, "AriaLabel", "Match");
                inner.CloseComponent();
            }
        }));
        builder.CloseComponent();
        for (int i = 0; i < draft.Rules.Count; i++)
        {
            // Copied because a C# for loop shares a single loop variable; lambdas that captured i
            // would all see its final value after the loop.
            int index = i;
            CommsGroupRuleDto rule = draft.Rules[index];
            CommsGroupField field = CommsGroupEngine.Field(rule.Field);
            // A rule whose field is not known to CommsGroupEngine is not drawn but stays in the
            // draft, so saving keeps it.
            if (field is null) continue;
            // Nobody but the owner can have a picker open, even if _pick still holds this index.
            bool picking = _pick == index && may;

            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "cgp-rule");
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "cgp-rule-h");
            builder.OpenElement(128, "span");
            builder.AddAttribute(129, "class", "cgp-join");
            // The first rule reads "Where", and each later one is joined with "or" or "and" to
            // match the all/any setting; for example, two rules under any read "Where …" then "or
            // …".
            builder.AddContent(130, index == 0 ? "Where" : draft.Match == "any" ? "or" : "and");
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n                                    ");
            builder.OpenElement(132, "b");
            builder.AddAttribute(133, "class", "cgp-rule-l");
            builder.AddContent(134, field.Label);
            builder.CloseElement();
            // Range fields such as age have no is / is not choice; only value rules do.
            if (!field.IsRange)
            {
                if (may)
                {
                    builder.OpenComponent<DsSegment>(135);
                    builder.AddComponentParameter(136, "Small", true);
                    builder.AddComponentParameter(137, "Options", OpOptions);
                    builder.AddComponentParameter(138, "Value", rule.Op == "not" ? "not" : "is");
                    builder.AddComponentParameter(139, "ValueChanged", EventCallback.Factory.Create<string>(this,
                        v => Edit(d => d.Rules[index].Op = v)));
                    builder.AddComponentParameter(140, "AriaLabel", field.Label + " is or is not");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(141, "span");
                    builder.AddAttribute(142, "class", "cgp-op");
                    builder.AddContent(143, rule.Op == "not" ? "is not" : "is");
                    builder.CloseElement();
                }
            }
            // An empty filler span that separates the label from the remove button.
            builder.AddMarkupContent(144, "<span class=\"cmg-fill\"></span>");
            if (may)
            {
                builder.OpenElement(145, "button");
                builder.AddAttribute(146, "type", "button");
                builder.AddAttribute(147, "class", "cgp-x");
                builder.AddAttribute(148, "aria-label", "Remove the " + field.Label.ToLowerInvariant() + " rule");
                builder.AddAttribute(149, "title", "Remove this rule");
                // The remove button passes the captured index, so after one rule is removed, the
                // buttons rebuilt on the next render point at the shifted positions.
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRule(index)));
                builder.AddMarkupContent(151, "✕");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Range rules take a from/to pair in place of picked values.
            if (field.IsRange)
            {
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "cgp-range");
                builder.AddMarkupContent(154, "\r\n                                        From\r\n                                        ");
                builder.OpenElement(155, "input");
                builder.AddAttribute(156, "type", "number");
                builder.AddAttribute(157, "min", "0");
                builder.AddAttribute(158, "max", "150");
                // A null Min renders as an empty box, which is how an open lower end is shown.
                builder.AddAttribute(159, "value", rule.Min);
                builder.AddAttribute(160, "disabled", !may);
                builder.AddAttribute(161, "aria-label", "Youngest age");
                builder.AddAttribute(162, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Edit(d => d.Rules[index].Min = Age(e.Value))));
                builder.CloseElement();
                builder.AddMarkupContent(163, "\r\n                                        to\r\n                                        ");
                builder.OpenElement(164, "input");
                builder.AddAttribute(165, "type", "number");
                builder.AddAttribute(166, "min", "0");
                builder.AddAttribute(167, "max", "150");
                builder.AddAttribute(168, "value", rule.Max);
                builder.AddAttribute(169, "disabled", !may);
                builder.AddAttribute(170, "aria-label", "Oldest age");
                builder.AddAttribute(171, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Edit(d => d.Rules[index].Max = Age(e.Value))));
                builder.CloseElement();
                builder.AddMarkupContent(172, "\r\n                                        ");
                builder.AddContent(173, "years, either end can be left open. People with no date of birth are not found.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(174, "div");
                builder.AddAttribute(175, "class", "cgp-chips");
                // Each picked value becomes a chip; an owner can remove it from the chip directly.
                foreach (string value in rule.Values)
                {
                    builder.OpenElement(176, "span");
                    builder.AddAttribute(177, "class", "cgp-chip");
                    builder.AddContent(178, value);
                    if (may)
                    {
                        builder.OpenElement(179, "button");
                        builder.AddAttribute(180, "type", "button");
                        builder.AddAttribute(181, "aria-label", "Remove " + value);
                        builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => Edit(d => d.Rules[index].Values.Remove(value))));
                        builder.AddMarkupContent(183, "✕");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // The add button is hidden while the picker is open, because the picker replaces
                // it.
                if (may && !picking)
                {
                    builder.OpenElement(184, "button");
                    builder.AddAttribute(185, "type", "button");
                    builder.AddAttribute(186, "class", "cgp-add");
                    builder.AddAttribute(187, "aria-expanded", "false");
                    builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPick(index)));
                    builder.AddContent(189, CommsGroupEngine.AddWord(field, rule));
                    builder.CloseElement();
                }
                // An empty value rule is reported as skipped rather than as matching nobody.
                if (rule.Values.Count == 0 && !picking)
                {
                    builder.OpenElement(190, "span");
                    builder.AddAttribute(191, "class", "cgp-skip");
                    builder.AddContent(192, "Nothing picked, so this rule is skipped.");
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (picking)
                {
                    // Choices are built from the values actually present among the people, then
                    // narrowed by the search text.
                    List<CommsGroupValue> values = CommsGroupEngine.Values(field.Key, _people);
                    List<CommsGroupValue> matching = values.Where(o => CommsGroupEngine.ValueMatches(o, _pickQuery)).ToList();
                    // The placeholder is given the full number of values, not the filtered number.
                    string placeholder = CommsGroupEngine.PickPlaceholder(field, values.Count);
                    builder.OpenElement(193, "div");
                    builder.AddAttribute(194, "class", "cgp-pick");
                    builder.OpenElement(195, "input");
                    builder.AddAttribute(196, "class", "ccm-q");
                    builder.AddAttribute(197, "value", _pickQuery);
                    builder.AddAttribute(198, "placeholder", placeholder);
                    builder.AddAttribute(199, "aria-label", placeholder);
                    builder.AddAttribute(200, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => _pickQuery = e.Value?.ToString() ?? string.Empty));
                    // Escape closes the picker; every other key is ignored.
                    builder.AddAttribute(201, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnPickKey));
                    builder.CloseElement();
                    builder.AddMarkupContent(202, "\r\n                                            ");
                    builder.OpenElement(203, "div");
                    builder.AddAttribute(204, "class", "cgp-opts");
                    builder.AddAttribute(205, "role", "group");
                    builder.AddAttribute(206, "aria-label", field.Label);
                    foreach (CommsGroupValue option in matching)
                    {
                        // The checked state is compared ordinally, matching the exact-match Remove
                        // that Toggle uses.
                        bool on = rule.Values.Contains(option.Value, StringComparer.Ordinal);
                        builder.OpenElement(207, "button");
                        builder.AddAttribute(208, "type", "button");
                        builder.AddAttribute(209, "class", "cgp-opt");
                        builder.AddAttribute(210, "role", "checkbox");
                        builder.AddAttribute(211, "aria-checked", on ? "true" : "false");
                        // Clicking an option adds it if absent or removes it if present, through
                        // Toggle.
                        builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(index, option.Value)));
                        builder.OpenElement(213, "span");
                        builder.AddAttribute(214, "class", "cgp-box");
                        builder.AddAttribute(215, "data-on", on ? "1" : null);
                        builder.AddAttribute(216, "aria-hidden", "true");
                        builder.AddContent(217, on ? "✓" : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(218, "\r\n                                                        ");
                        builder.OpenElement(219, "span");
                        builder.AddAttribute(220, "class", "cgp-opt-t");
                        builder.AddContent(221, option.Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(222, "\r\n                                                        ");
                        builder.OpenElement(223, "span");
                        builder.AddAttribute(224, "class", "cgp-opt-n");
                        // Counts are formatted with group separators under the current culture,
                        // for example 1234 as "1,234".
                        builder.AddContent(225, option.Count.ToString("N0"));
                        builder.CloseElement();
                        // The extra words line is shown only for the relationship field, and only
                        // when the option has words.
                        if (option.Words.Count > 0 && field.Key == "relationship")
                        {
                            builder.OpenElement(226, "span");
                            builder.AddAttribute(227, "class", "cgp-opt-w");
                            builder.AddContent(228, CommsGroupEngine.WordsLine(option, _pickQuery));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    // Shown when the search text filters out every value, and also when the people
                    // carry no values for this field.
                    if (matching.Count == 0)
                        builder.AddMarkupContent(229, "<span class=\"cgp-none\">Nothing matches.</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(230, "\r\n                                            ");
                    builder.OpenElement(231, "div");
                    builder.AddAttribute(232, "class", "cgp-pick-f");
                    builder.OpenElement(233, "span");
                    builder.AddAttribute(234, "class", "cgp-note");
                    builder.AddContent(235, CommsGroupEngine.PickFoot(field));
                    builder.CloseElement();
                    builder.AddMarkupContent(236, "\r\n                                                ");
                    builder.OpenElement(237, "button");
                    builder.AddAttribute(238, "type", "button");
                    builder.AddAttribute(239, "class", "cml-btn");
                    // Done only closes the picker; each toggle was already applied to the draft as
                    // it was clicked.
                    builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePick));
                    builder.AddContent(241, "Done");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // The field's note, if it has one, is shown for range and value rules alike.
            if (CommsGroupEngine.RuleNote(field) is { } ruleNote)
            {
                builder.OpenElement(242, "span");
                builder.AddAttribute(243, "class", "cgp-note");
                builder.AddContent(244, ruleNote);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // An owner sees the add-rule control instead, so this note is only for read-only viewers.
        if (draft.Rules.Count == 0 && !may)
            builder.AddMarkupContent(245, "<span class=\"cgp-note\">No rules. The group is only the people added by hand.</span>");
        if (may)
        {
            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "cgp-addrule");
            builder.OpenElement(248, "button");
            builder.AddAttribute(249, "type", "button");
            builder.AddAttribute(250, "class", "cml-btn");
            builder.AddAttribute(251, "data-s", "band");
            builder.AddAttribute(252, "aria-expanded", _addOpen ? "true" : "false");
            // Opening the field list also closes any open value picker.
            builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAdd));
            builder.AddContent(254, "+ Add a rule");
            builder.CloseElement();
            if (_addOpen)
            {
                builder.OpenElement(255, "div");
                builder.AddAttribute(256, "class", "cgp-fields");
                builder.AddAttribute(257, "role", "group");
                builder.AddAttribute(258, "aria-label", "Fields a rule can use");
                // Fields are shown under their section names, in the order
                // CommsGroupEngine.Sections gives them.
                foreach (string part in CommsGroupEngine.Sections)
                {
                    builder.OpenElement(259, "div");
                    builder.AddAttribute(260, "class", "cgp-fsec");
                    builder.OpenElement(261, "span");
                    builder.AddAttribute(262, "class", "cgp-fsec-t");
                    builder.AddContent(263, part);
                    builder.CloseElement();
                    // A section with no fields still gets its heading.
                    foreach (CommsGroupField adding in CommsGroupEngine.Fields.Where(x => x.Section == part))
                    {
                        builder.OpenElement(264, "button");
                        builder.AddAttribute(265, "type", "button");
                        builder.AddAttribute(266, "class", "cgp-field");
                        // Adding a value rule opens its picker at once; a range rule opens
                        // nothing.
                        builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRule(adding)));
                        builder.OpenElement(268, "span");
                        builder.AddAttribute(269, "class", "cgp-field-l");
                        builder.AddContent(270, adding.Label);
                        builder.CloseElement();
                        if (adding.Note is { } fieldNote)
                        {
                            builder.OpenElement(271, "span");
                            builder.AddAttribute(272, "class", "cgp-field-n");
                            builder.AddContent(273, fieldNote);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(274, "\r\n\r\n                    ");

        // Family and contacts.
        builder.OpenElement(275, "section");
        builder.AddAttribute(276, "class", "cgp-sec");
        builder.AddAttribute(277, "aria-label", "Their family and contacts");
        builder.AddMarkupContent(278, "<div class=\"cgp-sec-t\"><b>Their family and contacts</b>\r\n                            <span class=\"cgp-note\">For each client the rules find.</span></div>\r\n                        ");
        builder.OpenElement(279, "div");
        builder.AddAttribute(280, "class", "cgp-fam");
        builder.AddAttribute(281, "role", "radiogroup");
        builder.AddAttribute(282, "aria-label", "Their family and contacts");
        // Each choice carries its own count from the current people, so the figures follow the
        // rules as they change.
        foreach ((string family, string label, string count) in CommsGroupEngine.FamilyChoices(draft, _people))
        {
            bool chosen = draft.Family == family;
            builder.OpenElement(283, "button");
            builder.AddAttribute(284, "type", "button");
            builder.AddAttribute(285, "class", "cgp-rd");
            builder.AddAttribute(286, "role", "radio");
            builder.AddAttribute(287, "aria-checked", chosen ? "true" : "false");
            // Disabled for non-owners; Edit would refuse the change anyway.
            builder.AddAttribute(288, "disabled", !may);
            builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(d => d.Family = family)));
            builder.AddMarkupContent(290, "<span class=\"cgp-dot\" aria-hidden=\"true\"></span>\r\n                                    ");
            builder.OpenElement(291, "span");
            builder.AddAttribute(292, "class", "cgp-rd-l");
            builder.AddContent(293, label);
            builder.CloseElement();
            builder.AddMarkupContent(294, "\r\n                                    ");
            builder.OpenElement(295, "span");
            builder.AddAttribute(296, "class", "cgp-rd-n");
            builder.AddContent(297, count);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Left out by hand.
        List<CommsPersonDto> leftOut = LeftOutPeople(draft);
        if (leftOut is { Count: > 0 })
        {
            builder.OpenElement(298, "section");
            builder.AddAttribute(299, "class", "cgp-sec");
            builder.AddAttribute(300, "aria-label", "Left out by hand");
            builder.AddMarkupContent(301, "<b class=\"cgp-sec-b\">Left out by hand</b>");
            foreach (CommsPersonDto person in leftOut)
            {
                builder.OpenElement(302, "div");
                builder.AddAttribute(303, "class", "cgp-out");
                builder.OpenElement(304, "span");
                builder.AddAttribute(305, "class", "cgp-out-w");
                builder.OpenElement(306, "span");
                builder.AddAttribute(307, "class", "cgp-m-n");
                builder.AddContent(308, person.Name);
                builder.CloseElement();
                builder.AddMarkupContent(309, "\r\n                                        ");
                builder.OpenElement(310, "span");
                builder.AddAttribute(311, "class", "cgp-m-s");
                builder.AddContent(312, CommsGroupEngine.Sub(person));
                builder.CloseElement();
                builder.CloseElement();
                if (may)
                {
                    builder.OpenElement(313, "button");
                    builder.AddAttribute(314, "type", "button");
                    builder.AddAttribute(315, "class", "cml-btn");
                    builder.AddAttribute(316, "data-s", "sm");
                    builder.AddAttribute(317, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Edit(d => d.LeftOut.Remove(CommsGroupEngine.Who(person)))));
                    builder.AddContent(318, "Put back");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(319, "\r\n                ");

        // Delete, discard, save or use.
        builder.OpenElement(320, "div");
        builder.AddAttribute(321, "class", "cgp-foot");
        // Delete is offered only for an owned, already saved group, and is hidden while the
        // confirmation is showing.
        if (may && !_new && !_confirmDelete)
        {
            builder.OpenElement(322, "button");
            builder.AddAttribute(323, "type", "button");
            builder.AddAttribute(324, "class", "cml-btn");
            builder.AddAttribute(325, "data-t", "danger");
            builder.AddAttribute(326, "data-s", "band");
            builder.AddAttribute(327, "disabled", _busy);
            // The first click only asks; deletion waits for the second Delete below.
            builder.AddAttribute(328, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDelete = true));
            builder.AddContent(329, "Delete");
            builder.CloseElement();
        }
        if (_confirmDelete)
        {
            builder.OpenElement(330, "span");
            builder.AddAttribute(331, "class", "cgp-q");
            // The question is built from the saved group when there is one, so it names the group
            // as stored rather than as half-edited.
            builder.AddContent(332, CommsGroupEngine.DeleteQuestion(Saved ?? draft));
            builder.CloseElement();
            builder.AddMarkupContent(333, "\r\n                        ");
            builder.OpenElement(334, "button");
            builder.AddAttribute(335, "type", "button");
            builder.AddAttribute(336, "class", "cml-btn");
            builder.AddAttribute(337, "data-s", "band");
            // Keep it cancels the confirmation; any Edit cancels it too.
            builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDelete = false));
            builder.AddContent(339, "Keep it");
            builder.CloseElement();
            builder.AddMarkupContent(340, "\r\n                        ");
            builder.OpenElement(341, "button");
            builder.AddAttribute(342, "type", "button");
            builder.AddAttribute(343, "class", "cml-btn cgp-del");
            builder.AddAttribute(344, "data-s", "band");
            builder.AddAttribute(345, "disabled", _busy);
            builder.AddAttribute(346, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            builder.AddContent(347, "Delete");
            builder.CloseElement();
        }
        builder.AddMarkupContent(348, "<span class=\"cmg-fill\"></span>");
        // Unsaved owner edits replace the use button with discard and save, so a group cannot be
        // used in its unsaved form.
        if (dirty && may)
        {
            builder.OpenElement(349, "button");
            builder.AddAttribute(350, "type", "button");
            builder.AddAttribute(351, "class", "cml-btn");
            builder.AddAttribute(352, "data-s", "band");
            builder.AddAttribute(353, "disabled", _busy);
            builder.AddAttribute(354, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
            builder.AddContent(355, "Discard changes");
            builder.CloseElement();
            builder.AddMarkupContent(356, "\r\n                        ");
            builder.OpenComponent<DsButtonPrimary>(357);
            // The label turns to "Saving…" while _busy is set.
            builder.AddComponentParameter(358, "Label", _busy ? "Saving…" : "Save group");
            builder.AddComponentParameter(359, "Busy", _busy);
            builder.AddComponentParameter(360, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
            builder.CloseComponent();
        }
        else if (Viewer.CanMerge)
        {
            builder.OpenComponent<DsButtonPrimary>(361);
            builder.AddComponentParameter(362, "Label", "Use in mail merge");
            // A dirty or new group cannot be used until it is saved, and the tooltip says so.
            builder.AddComponentParameter(363, "Disabled", dirty || _new);
            builder.AddComponentParameter(364, "Title", dirty || _new ? "Save the group first" : null);
            builder.AddComponentParameter(365, "OnClick", EventCallback.Factory.Create(this, UseAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(366, "\r\n\r\n            ");

        // Who is in it.
        builder.OpenElement(367, "section");
        builder.AddAttribute(368, "class", "cgp-card cgp-m");
        builder.AddAttribute(369, "aria-label", "Who is in it");
        builder.OpenElement(370, "div");
        builder.AddAttribute(371, "class", "cgp-mh");
        builder.OpenElement(372, "div");
        builder.AddAttribute(373, "class", "cgp-stats");
        // Figures come from the member list computed at the top of the render.
        foreach ((string figure, string label) in CommsGroupEngine.Stats(members))
        {
            builder.OpenElement(374, "span");
            builder.AddAttribute(375, "class", "cml-fig");
            builder.OpenElement(376, "span");
            builder.AddAttribute(377, "class", "cml-fig-n");
            builder.AddContent(378, figure);
            builder.CloseElement();
            builder.OpenElement(379, "span");
            builder.AddAttribute(380, "class", "cml-fig-l");
            builder.AddContent(381, label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        IReadOnlyList<(string, string)> types = CommsGroupEngine.TypeCounts(members);
        // The type breakdown appears only when there is at least one type to show.
        if (types is { Count: > 0 })
        {
            builder.OpenElement(382, "div");
            builder.AddAttribute(383, "class", "cgp-types");
            foreach ((string type, string count) in types)
            {
                builder.OpenElement(384, "span");
                builder.AddAttribute(385, "class", "cgp-type");
                builder.AddContent(386, type);
                builder.AddContent(387, " ");
                builder.OpenElement(388, "b");
                builder.AddContent(389, count);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // A note appears only when the engine finds people in the group who are not on the
        // viewer's list.
        if (CommsGroupEngine.NotOnYourListLine(CommsGroupEngine.NotOnYourList(draft, _people)) is { } notOnList)
        {
            builder.OpenElement(390, "span");
            builder.AddAttribute(391, "class", "cgp-note");
            builder.AddContent(392, notOnList);
            builder.CloseElement();
        }
        builder.OpenElement(393, "input");
        builder.AddAttribute(394, "class", "ccm-q");
        builder.AddAttribute(395, "value", _query);
        builder.AddAttribute(396, "aria-label", "Find someone");
        // For owners the box doubles as the search for people to add by hand.
        builder.AddAttribute(397, "placeholder", may ? "Find someone, or add someone who is not in it" : "Find someone in the group");
        builder.AddAttribute(398, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _query = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(399, "\r\n                ");
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class", "cgp-ml");
        // The search is trimmed, so a query of spaces only counts as empty and matches everyone.
        string q = _query.Trim();
        List<CommsGroupMember> found = members.Where(m => Matches(m.Person, q)).ToList();
        // Membership is keyed by the (type, id) pair from Who, so a person is matched whether the
        // rules found them or they were added by hand.
        HashSet<(int, int)> inIt = members.Select(m => CommsGroupEngine.Who(m.Person)).ToHashSet();
        // Outsiders are suggested only to an owner with a non-empty query, and at most eight of
        // them, in people-list order.
        List<CommsPersonDto> others = q.Length == 0 || !may
            ? new List<CommsPersonDto>()
            : _people.Where(p => !inIt.Contains(CommsGroupEngine.Who(p)) && Matches(p, q)).Take(8).ToList();
        foreach (CommsGroupMember member in found)
        {
            builder.OpenElement(402, "div");
            builder.AddAttribute(403, "class", "cgp-mr");
            builder.OpenElement(404, "span");
            builder.AddAttribute(405, "class", "cgp-mw");
            builder.OpenElement(406, "span");
            builder.AddAttribute(407, "class", "cgp-m-n");
            builder.AddContent(408, member.Person.Name);
            builder.CloseElement();
            builder.AddMarkupContent(409, "\r\n                                ");
            builder.OpenElement(410, "span");
            builder.AddAttribute(411, "class", "cgp-m-s");
            builder.AddContent(412, CommsGroupEngine.Sub(member.Person));
            builder.CloseElement();
            builder.AddMarkupContent(413, "\r\n                                ");
            builder.OpenElement(414, "span");
            builder.AddAttribute(415, "class", "cgp-m-f");
            builder.AddContent(416, CommsGroupEngine.Foot(member));
            builder.CloseElement();
            builder.CloseElement();
            if (may)
            {
                builder.OpenElement(417, "button");
                builder.AddAttribute(418, "type", "button");
                builder.AddAttribute(419, "class", "cml-btn");
                builder.AddAttribute(420, "data-s", "sm");
                builder.AddAttribute(421, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Out(member)));
                // Someone added by hand is removed outright; someone the rules found is left out
                // instead, because removing them would not stop the rules.
                builder.AddContent(422, member.ByHand ? "Remove" : "Leave out");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // With no search this is the empty-group hint; with a search it means nobody inside or
        // outside matched.
        if (found.Count == 0 && others.Count == 0)
        {
            builder.OpenElement(423, "div");
            builder.AddAttribute(424, "class", "cgp-empty");
            builder.OpenElement(425, "b");
            builder.AddContent(426, q.Length > 0 ? "Nobody by that name" : "Nobody in it yet");
            builder.CloseElement();
            if (q.Length == 0)
                builder.AddMarkupContent(427, "<span>Add a rule on the left, or search here to add people by hand.</span>");
            builder.CloseElement();
        }
        if (others.Count > 0)
        {
            builder.AddMarkupContent(428, "<span class=\"ccm-sec cgp-not\">Not in the group</span>");
            foreach (CommsPersonDto person in others)
            {
                builder.OpenElement(429, "div");
                builder.AddAttribute(430, "class", "cgp-mr");
                builder.OpenElement(431, "span");
                builder.AddAttribute(432, "class", "cgp-mw");
                builder.OpenElement(433, "span");
                builder.AddAttribute(434, "class", "cgp-m-n");
                builder.AddAttribute(435, "data-t", "out");
                builder.AddContent(436, person.Name);
                builder.CloseElement();
                builder.AddMarkupContent(437, "\r\n                                    ");
                builder.OpenElement(438, "span");
                builder.AddAttribute(439, "class", "cgp-m-s");
                builder.AddContent(440, CommsGroupEngine.Sub(person));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(441, "\r\n                                ");
                builder.OpenElement(442, "button");
                builder.AddAttribute(443, "type", "button");
                builder.AddAttribute(444, "class", "cml-btn");
                builder.AddAttribute(445, "data-s", "sm");
                builder.AddAttribute(446, "data-t", "accent");
                // AddPerson either puts the person back or adds them by hand, depending on whether
                // the rules already find them.
                builder.AddAttribute(447, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddPerson(person)));
                builder.AddContent(448, "Add");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Both registrations use ??=, so a repeated initialisation does not register a second time.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The freshness source calls back into RefreshForPillAsync and is told Loaded after each
        // successful read.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // The tracker callback names the group only while Dirty is true and returns null
        // otherwise; the name is the trimmed name, or "New group" when blank.
        _tracked ??= Editors.Track(
            () => Dirty ? EditorRegistry.Name("Group", Draft.Name.Trim() is { Length: > 0 } name ? name : "New group") : null,
            Lifetime?.Closed ?? default);
        // The first load runs after registration, so its Loaded call reaches the freshness source.
        await LoadAsync();
    }

    /// <summary>
    /// Runs when parameters change. A request arriving mid-load is left for LoadAsync, which checks
    /// the serial itself when the read completes.
    /// </summary>
    protected override void OnParametersSet()
    {
        // At most once per request from the caller: the serial changes when it asks again.
        if (OpenRequest is { } request && request.Serial != _appliedOpen && !_loading)
        {
            _appliedOpen = request.Serial;
            // An unknown group id is ignored, but the serial is still marked as used. A request
            // with no id opens a new group only when no groups exist at all.
            if (request.GroupId is int id && _saved.ContainsKey(id)) Pick(id);
            else if (request.GroupId is null && _saved.Count == 0) NewGroup();
        }
    }

    /// <summary>
    /// Releases both registrations; each may be null if initialisation never reached it.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    // The pill brings this screen's own reading back, rather than restarting the whole window around
    // it. What somebody was in the middle of writing stays.
    private async Task RefreshForPillAsync()
    {
        // Reloads people and groups; ReadGroupsAsync keeps the draft when the selected group still
        // exists.
        await LoadAsync();
        // The call comes through the freshness tracker rather than a component event, so a render
        // is requested explicitly on the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Clearing the failure first lets Try again show the loading state in place of the old
        // error.
        _failure = null;
        _loading = true;
        try
        {
            // Nothing here depends on the other, so the people and the groups are read alongside
            // each other.
            Task<List<CommsPersonDto>> people = Api.ListCommsPeopleAsync();
            // Both calls are started before either is awaited, so the two requests overlap.
            Task<List<CommsGroupDto>> groups = Api.ListCommsGroupsAsync();
            _people = await people;
            // The people are assigned before the groups are read, so selection and counts use the
            // fresh list.
            await ReadGroupsAsync(await groups);
            // After a load, a pending request opens its group if that group exists; the serial is
            // marked as used either way.
            if (OpenRequest is { } open && open.Serial != _appliedOpen)
            {
                _appliedOpen = open.Serial;
                if (open.GroupId is int id && _saved.ContainsKey(id)) Pick(id);
            }
            // Loaded is signalled only on success; a failure leaves the source as it was.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _loading = false; }
    }

    /// <summary>
    /// Builds the drafts and fixes the selection. It has no awaits of its own, so it completes
    /// synchronously.
    /// </summary>
    private Task ReadGroupsAsync(List<CommsGroupDto> groups)
    {
        _groups = groups;
        // ToDictionary throws on a repeated id; the caller's catch turns that into a load failure
        // or a problem.
        _saved = groups.ToDictionary(g => g.Id, CommsGroupDraft.From);
        // A new group keeps its place. Otherwise a selection that is missing or no longer saved
        // moves to the first group in section order, which is yours first and alphabetical, and
        // its stale draft is dropped.
        if (!_new && (_currentId is not int id || !_saved.ContainsKey(id)))
        {
            _currentId = Sections.SelectMany(section => section.Drafts).FirstOrDefault()?.Id;
            _draft = null;
            // With no groups at all, the pane falls into new-group mode. _draft is null here, so
            // Draft builds one on the next render.
            if (_currentId is null) _new = true;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Selecting a group discards any unsaved edits to the previous one without asking.
    /// </summary>
    private void Pick(int id)
    {
        _new = false;
        _currentId = id;
        Reset();
    }

    private void NewGroup()
    {
        _new = true;
        _currentId = null;
        // Reset clears _draft, so the new draft must be made after it, not before.
        Reset();
        _draft = CommsGroupDraft.New(Viewer.Name);
        // A new group opens with the rule fields already listed, since it starts with no rules.
        _addOpen = true;
    }

    /// <summary>
    /// Clears the draft and all transient UI state; it leaves _new and _currentId alone, so callers
    /// set the selection themselves.
    /// </summary>
    private void Reset()
    {
        _draft = null;
        _pick = null;
        _pickQuery = "";
        _addOpen = false;
        _query = "";
        _confirmDelete = false;
        _problem = null;
    }

    // A group shared with this account is read-only here, so changing it never creates a draft.
    private void Edit(Action<CommsGroupDraft> change)
    {
        // Checked against the current draft, so a shared group never gets a draft and never turns
        // dirty.
        if (!Draft.IsMine) return;
        // The first change clones the saved draft, so the saved one stays intact as the baseline
        // for Dirty. For a new group, _draft is already set and no clone is made.
        _draft ??= Draft.Clone();
        change(_draft);
        _problem = null;
        // Any change cancels a pending delete confirmation and clears the last problem.
        _confirmDelete = false;
    }

    private void Discard()
    {
        // Discarding a new group falls back to the first saved group; if there is none, a fresh
        // new group is started in its place.
        if (_new)
        {
            _new = false;
            _currentId = Sections.SelectMany(section => section.Drafts).FirstOrDefault()?.Id;
            if (_currentId is null) { NewGroup(); return; }
        }
        // For a saved group, dropping the draft is enough: Draft then falls back to the saved one.
        Reset();
    }

    private void ToggleAdd()
    {
        _addOpen = !_addOpen;
        _pick = null;
    }

    private void AddRule(CommsGroupField field)
    {
        // New rules start with no values and the "is" operator. For a group the viewer does not
        // own, Edit refuses the change.
        Edit(d => d.Rules.Add(new CommsGroupRuleDto { Field = field.Key, Op = "is" }));
        _addOpen = false;
        // The picker opens on the rule just added, at the last index; for example, with two rules
        // the new one is index 2. Range rules have no picker.
        _pick = field.IsRange ? null : Draft.Rules.Count - 1;
        _pickQuery = "";
    }

    private void RemoveRule(int index)
    {
        Edit(d => d.Rules.RemoveAt(index));
        // Removal shifts later indexes, so any open picker is closed rather than left pointing at
        // a different rule.
        _pick = null;
    }

    private void OpenPick(int index)
    {
        _pick = index;
        _pickQuery = "";
        // Opening a picker closes the field list, so only one chooser is open at a time.
        _addOpen = false;
    }

    private void ClosePick() => _pick = null;

    private void OnPickKey(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") ClosePick();
    }

    private void Toggle(int index, string value) => Edit(d =>
    {
        List<string> values = d.Rules[index].Values;
        // Remove returns false when the value is absent, which triggers the add; so clicking
        // "Parent" twice adds it and then removes it.
        if (!values.Remove(value)) values.Add(value);
    });

    /// <summary>
    /// Parses as an invariant integer and allows a sign and surrounding spaces. For example "42"
    /// gives 42, "200" gives 150, "-3" gives 0, and "" or "4.5" give null, which leaves that end of
    /// the range open.
    /// </summary>
    private static int? Age(object raw) =>
        int.TryParse(raw?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int years)
            ? Math.Clamp(years, 0, 150) : null;

    private void Out(CommsGroupMember member) => Edit(d =>
    {
        (int type, int id) who = CommsGroupEngine.Who(member.Person);
        // The person is removed from the added list when they were added by hand, or put on the
        // left-out list when the rules found them.
        if (member.ByHand) d.Added.Remove(who);
        else d.LeftOut.Add(who);
    });

    private void AddPerson(CommsPersonDto person) => Edit(d =>
    {
        (int type, int id) who = CommsGroupEngine.Who(person);
        // Clearing the left-out entry first means a person the rules match simply comes back.
        d.LeftOut.Remove(who);
        // Only worth keeping if the rules would not already find them.
        if (CommsGroupEngine.Members(d, _people).All(m =>
            {
                (int type, int id) found = CommsGroupEngine.Who(m.Person);
                // The person is added by hand only if no current member has the same type and id,
                // so a person the rules find never gets a redundant added entry.
                return found.type != who.type || found.id != who.id;
            }))
            d.Added.Add(who);
    });

    // The people left out by hand, by name.
    private List<CommsPersonDto> LeftOutPeople(CommsGroupDraft draft) => draft.LeftOut.Count == 0
        ? []
        : _people.Where(p => draft.LeftOut.Contains(CommsGroupEngine.Who(p))).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>
    /// An empty query matches everyone; otherwise the name or the sub line must contain it,
    /// ignoring case under the current culture.
    /// </summary>
    private static bool Matches(CommsPersonDto person, string query) =>
        query.Length == 0
        || person.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)
        || CommsGroupEngine.Sub(person).Contains(query, StringComparison.CurrentCultureIgnoreCase);

    private async Task SaveAsync()
    {
        // Ignores repeat clicks while a write is running.
        if (_busy) return;
        CommsGroupDraft draft = Draft;
        // The local checks run before any call, and a problem stops the save with nothing sent.
        if (CommsGroupEngine.SaveProblem(draft, _groups) is { } blocked) { _problem = blocked; return; }

        await WriteAsync(async () =>
        {
            // The draft was captured before the await, so a later change of selection does not
            // alter what is written. Changes are sent as the difference between Saved and the
            // draft.
            CommsWriteResultDto result = draft.IsNew
                ? await Api.CreateCommsGroupAsync(CommsGroupEngine.Create(draft, _people))
                : await Api.ChangeCommsGroupAsync(draft.Id!.Value, CommsGroupEngine.Change(Saved, draft, _people));
            if (result.Problem is { } message) return message;
            _new = false;
            // The create result's id selects the new group; a change that returns no id keeps the
            // draft's own id.
            _currentId = result.Id ?? draft.Id;
            return null;
        });
    }

    // A copy of somebody else's group that belongs to the person looking at it, under a name not
    // already taken.
    private async Task CopyAsync()
    {
        // The copy is built from the group on screen, with the viewer as its owner.
        CommsGroupDraft copy = CommsGroupEngine.Copy(Draft, Viewer.Name, _people);
        string stem = copy.Name;
        int copies = 2;
        // Tries "(2)" up to "(49)" after the original name, stopping as soon as NameProblem
        // reports none. For example, "Parents" becomes "Parents (2)". After 49 the last name is
        // sent anyway, and the server's answer decides.
        while (CommsGroupRules.NameProblem(copy.Name, _groups) is not null && copies < 50)
            copy.Name = $"{stem} ({copies++})";

        await WriteAsync(async () =>
        {
            CommsWriteResultDto result = await Api.CreateCommsGroupAsync(CommsGroupEngine.Create(copy, _people));
            if (result.Problem is { } message) return message;
            _new = false;
            // The new copy becomes the selected group once the list is read again.
            _currentId = result.Id;
            return null;
        });
    }

    private async Task DeleteAsync()
    {
        // Only a saved group can be deleted; a new group has no id, so nothing is sent.
        if (Saved?.Id is not int id) return;
        await WriteAsync(async () =>
        {
            CommsWriteResultDto result = await Api.DeleteCommsGroupAsync(id);
            if (result.Problem is { } message) return message;
            // With the selection cleared, ReadGroupsAsync moves to the first remaining group, or
            // to a new one when none is left.
            _currentId = null;
            return null;
        });
    }

    /// <summary>
    /// Hands the saved id to the mail merge; with no saved group it does nothing.
    /// </summary>
    private Task UseAsync() => Saved?.Id is int id ? OnUse.InvokeAsync(id) : Task.CompletedTask;

    private async Task WriteAsync(Func<Task<string>> write)
    {
        _busy = true;
        _problem = null;
        try
        {
            // A returned problem is shown and stops here; the draft and the UI state stay as they
            // were, so the user can retry.
            if (await write() is { } problem) { _problem = problem; return; }
            // The selection the write settled on is read before Reset and the re-read.
            int? keep = _currentId;
            Reset();
            // Only the groups are read again; the people list is left as it was.
            List<CommsGroupDto> groups = await Api.ListCommsGroupsAsync();
            await ReadGroupsAsync(groups);
            // The kept selection is restored only if that id still exists after the read.
            if (keep is int id && _saved.ContainsKey(id)) _currentId = id;
            // Raised only after a successful write and re-read, so listeners see the new list.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
