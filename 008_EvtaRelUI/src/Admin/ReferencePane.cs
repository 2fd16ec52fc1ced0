/*
 * Renders the reference-list admin pane as a split view: a filtered, grouped list of lists on one
 * side and the chosen list's values, notes and rules on the other. OnParametersSetAsync and
 * LoadAsync fetch every list and BuildGroups turns them into rows. PickAsync and LoadDetailAsync
 * then fetch one list, plus its service-type assessment data and NASC funders, before Apply
 * derives _values, _notes and _rules in that order. Value edits are not made here: each action
 * builds a workflow and hands it to the parent through OnFlow. Service-type choices are saved
 * directly through Api and replace the cached _assessment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Roster;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>Reference lists: the lookup values the rest of the application reads.</summary>
public class ReferencePane : ComponentBase, IDisposable
{
    /// <summary>
    /// Used for every read and every direct save in the pane, and handed to each workflow passed
    /// out through OnFlow.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Optional cascading tracker. When present, the pane registers with it once and signals it
    /// after each successful load of all lists.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Asked with a key string before each gated row, button or permission flag is shown, e.g.
    /// REFERENCE_FUNDING_CHANGE for the limits row. The default answers false to every key, so an
    /// unset parameter hides all gated actions.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    /// <summary>
    /// Refresh callback given to the freshness tracker. It reloads everything, then asks for a
    /// render through InvokeAsync because the call does not come from one of this component's own
    /// event handlers, so no render would follow it automatically.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // Runs the same path as the first load and the retry button, so the selected list is
        // reopened afterwards.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Bumped by the parent to ask for a reload. It is compared with _loadedVersion in
    /// OnParametersSetAsync and also forwarded to the appointment types panel.
    /// </summary>
    [Parameter] public int Version { get; set; }
    /// <summary>
    /// Receives the number of all lists after each successful load, or null when the load fails.
    /// </summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    /// <summary>
    /// Receives each workflow the pane builds. The pane never runs add, rename, retire, successor,
    /// setting or assessment workflows itself.
    /// </summary>
    [Parameter] public EventCallback<AdminWorkflow> OnFlow { get; set; }

    /// <summary>
    /// The service type, work kind and NASC keys name real lists with extra behaviour. The
    /// built-in, training and rate-limit keys below name panels that LoadDetailAsync never fetches
    /// as lists.
    /// </summary>
    private const string ServiceTypeKey = "servicetype";
    private const string WorkKindKey = "workkind";
    private const string BuiltInKey = "built-in-values";
    private const string TrainingKey = "training-courses";
    private const string RateLimitsKey = "rate-limits";
    private const string NascKey = "nasc";

    /// <summary>
    /// Caption on the Funder row of an open service type. The Funder note in BuildNotes says the
    /// same at greater length.
    /// </summary>
    private const string FunderCaption =
        "Not set on the service type. Each client's service line names the NASC that funds it,"
        + " and every NASC belongs to one funder (see NASCs). To claim from a different funder,"
        + " open the client, Services tab, Edit line, and pick a NASC of that funder.";

    /// <summary>
    /// Every list from the last successful load, unfiltered. BuildGroups derives the visible rows
    /// from it, and the header chip counts it.
    /// </summary>
    private List<ReferenceListDto> _all = [];
    /// <summary>
    /// Visible groups in Tenant, Code, Standard order, keyed by their caption rather than the
    /// source name; a group with no rows is left out.
    /// </summary>
    private List<KeyValuePair<string, List<ReferenceRow>>> _groups = [];
    /// <summary>
    /// These three are derived from the open list by Apply and are all cleared together when the
    /// detail call returns null.
    /// </summary>
    private List<ReferenceNote> _notes = [];
    private List<ReferenceValue> _values = [];
    private List<string> _rules = [];
    private string _search = string.Empty;
    /// <summary>
    /// Starts true so the first render shows the loading block before the first fetch completes.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Version last loaded. Starting at -1 makes the first parameter pass load for any Version
    /// other than -1.
    /// </summary>
    private int _loadedVersion = -1;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// NASC id to funder name, filled only while the nasc list is open and cleared on every detail
    /// load.
    /// </summary>
    private Dictionary<int, string> _nascFunders = [];

    /// <summary>
    /// Null while nothing is open, after a failed fetch, and while a training, limits or built-in
    /// panel is shown.
    /// </summary>
    private ReferenceListDetailDto? _detail;
    /// <summary>
    /// Key of the selected row. It is kept across reloads so LoadAsync reopens the same list
    /// instead of the first row.
    /// </summary>
    private string? _selectedKey;
    private bool _detailLoading;
    /// <summary>
    /// Drives data-view on the split container: it becomes true after a pick and false after any
    /// back button.
    /// </summary>
    private bool _showDetail;
    /// <summary>
    /// Failure of the whole load; when set, the error block with its retry button replaces the
    /// split view.
    /// </summary>
    private string? _failure;
    private string? _detailFailure;
    /// <summary>
    /// Assessment settings for every service type. They are fetched only when the open list is the
    /// readable service type list, and stay null otherwise or after a failed read.
    /// </summary>
    private ServiceTypeAssessmentsDto? _assessment;
    /// <summary>
    /// Message from the last failed assessment read or save. It reaches the screen through the
    /// Assessments note that BuildNotes writes.
    /// </summary>
    private string? _assessmentFailure;
    /// <summary>
    /// Counts reported back by the training and limits panels, used only for those rows' text; each
    /// stays null until its panel reports.
    /// </summary>
    private int? _trainingCount;
    private int? _rateLimitCount;
    /// <summary>
    /// Id of the service type whose record view is open. OpenValue resolves it against _values.
    /// </summary>
    private int? _openType;

    /// <summary>
    /// Body for the About part of the Values card, one paragraph per rule. RenderList passes it
    /// only when there is at least one rule.
    /// </summary>
    private RenderFragment RulesAbout => builder =>
    {
        foreach (var line in _rules)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, line);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Either the failure block or the split view is rendered, never both. The retry button calls
    /// LoadAsync directly, and its event callback renders again when the load completes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-admin");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The reference lists did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(6, "button");
                retry.AddAttribute(7, "class", "pctl");
                retry.AddAttribute(8, "type", "button");
                // LoadAsync clears _failure first, so a successful retry brings the split view
                // back.
                retry.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(10, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "adm-split");
            builder.AddAttribute(13, "data-pane", "reference");
            // The split container exposes which side is active through data-view. Picks and back
            // buttons switch it without touching the loaded data.
            builder.AddAttribute(14, "data-view", _showDetail ? "detail" : "list");
            RenderLists(builder);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "adm-detail");
            RenderDetail(builder);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderLists(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "adm-list");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "adm-list-h adm-rf-listh");
        builder.OpenElement(104, "span");
        builder.AddAttribute(105, "class", "adm-rf-lt");
        builder.AddMarkupContent(106, "<span class=\"tm-v\">Reference lists</span>");
        builder.OpenComponent<DsChip>(107);
        // Counts every loaded list, not only the rows that pass the filter.
        builder.AddComponentParameter(108, "Label", _all.Count.ToString("N0"));
        builder.AddComponentParameter(109, "Kind", "count");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(110, "label");
        builder.AddAttribute(111, "class", "tm-fil");
        builder.OpenElement(112, "span");
        builder.OpenComponent<DsStrokeIcon>(113);
        builder.AddComponentParameter(114, "Kind", "search");
        builder.AddComponentParameter(115, "Size", "13px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(116, "input");
        builder.AddAttribute(117, "type", "search");
        builder.AddAttribute(118, "placeholder", "Filter lists");
        builder.AddAttribute(119, "aria-label", "Filter reference lists by name");
        builder.AddAttribute(120, "value", _search);
        // Each keystroke goes through SetSearch, which rebuilds the rows from _all without a
        // fetch. A null event value counts as an empty filter.
        builder.AddAttribute(121, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetSearch(e.Value?.ToString() ?? string.Empty)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "adm-list-b");
        // The loop over _groups below runs in every branch, so during a reload the previous rows
        // stay drawn under the loading block. On the first load _groups is still empty.
        if (_loading)
        {
            builder.OpenComponent<DsStateLoading>(124);
            builder.AddComponentParameter(125, "Lines", 6);
            builder.AddComponentParameter(126, "Label", "Loading the reference lists");
            builder.CloseComponent();
        }
        else if (_groups.Count == 0)
        {
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "tm-empty");
            // The message depends on whether any list loaded at all. The pseudo rows can keep a
            // group non-empty even when _all is empty.
            builder.AddContent(129, _all.Count == 0
                ? "Your organisation has no reference lists."
                : "No list matches. Clear the filter.");
            builder.CloseElement();
        }

        // Each group draws its caption and row count, then one button per row.
        foreach (var group in _groups)
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "adm-grp");
            builder.OpenElement(132, "span");
            builder.AddAttribute(133, "class", "adm-grp-t");
            builder.AddContent(134, group.Key);
            builder.CloseElement();
            builder.OpenComponent<DsChip>(135);
            builder.AddComponentParameter(136, "Label", group.Value.Count.ToString("N0"));
            builder.AddComponentParameter(137, "Kind", "count");
            builder.CloseComponent();
            builder.CloseElement();

            foreach (var row in group.Value)
            {
                // Selection is matched by key, so a row stays marked after a reload or a filter
                // change while it is still visible.
                var selected = _selectedKey == row.Key;
                builder.OpenElement(138, "button");
                builder.AddAttribute(139, "type", "button");
                builder.AddAttribute(140, "class", "adm-lrow");
                builder.AddAttribute(141, "data-sel", selected ? "1" : "0");
                // A null value leaves aria-current off unselected rows entirely.
                builder.AddAttribute(142, "aria-current", selected ? "true" : null);
                // Each button captures its own row key and goes through PickAsync, which refetches
                // even when the same row is clicked again.
                builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(row.Key)));
                builder.OpenElement(144, "span");
                builder.AddAttribute(145, "class", "tm-stack");
                builder.OpenElement(146, "span");
                builder.AddAttribute(147, "class", "tm-v");
                builder.AddContent(148, row.Name);
                builder.CloseElement();
                builder.OpenElement(149, "span");
                builder.AddAttribute(150, "class", "tm-k");
                builder.AddContent(151, row.CountText);
                builder.CloseElement();
                builder.CloseElement();
                // Rows built from lists the server could not read carry this chip; BuildGroups
                // gives them the count text unavailable.
                if (row.Unavailable)
                {
                    builder.OpenComponent<DsChip>(152);
                    builder.AddComponentParameter(153, "Label", "Missing");
                    builder.AddComponentParameter(154, "Tone", "warn");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The branch order matters. The three panel keys are tested first because LoadDetailAsync
    /// leaves _detail null for them. A detail error comes before the loading state. The work kind
    /// list gets its own panel only when readable. An open service type with assessment data gets
    /// its record view, and any other detail gets the generic list.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder builder)
    {
        // Shared back callback for the panels. It only flips the view to the list side and keeps
        // the selection and detail.
        var back = EventCallback.Factory.Create(this, () => _showDetail = false);

        if (_selectedKey == TrainingKey)
        {
            builder.OpenComponent<TrainingCoursesPanel>(200);
            builder.AddComponentParameter(201, "Holds", Holds);
            builder.AddComponentParameter(202, "OnBack", back);
            // The panel's reported count goes to OnTrainingCount, which rebuilds the groups so the
            // row text shows it.
            builder.AddComponentParameter(203, "CountChanged", EventCallback.Factory.Create<int>(this, OnTrainingCount));
            builder.CloseComponent();
        }
        else if (_selectedKey == RateLimitsKey)
        {
            builder.OpenComponent<RateLimitsPanel>(204);
            builder.AddComponentParameter(205, "Holds", Holds);
            builder.AddComponentParameter(206, "OnBack", back);
            builder.AddComponentParameter(207, "CountChanged", EventCallback.Factory.Create<int>(this, OnRateLimitCount));
            builder.CloseComponent();
        }
        else if (_selectedKey == BuiltInKey)
        {
            builder.OpenComponent<BuiltInValuesPanel>(208);
            builder.AddComponentParameter(209, "OnBack", back);
            // The built-in panel links to the work kind list by picking its key, and the
            // appointment types panel links back the same way through OnGuide.
            builder.AddComponentParameter(210, "OnTypes", EventCallback.Factory.Create(this, () => PickAsync(WorkKindKey)));
            // The pane's filter text is passed on, so the panel sees the same search that let its
            // row through BuildGroups.
            builder.AddComponentParameter(211, "Needle", _search);
            builder.CloseComponent();
        }
        else if (_detailFailure is { } failure)
        {
            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "tm-fail");
            builder.OpenElement(214, "span");
            builder.AddAttribute(215, "class", "dbad");
            builder.AddContent(216, failure);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_detailLoading)
        {
            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "adm-sec");
            builder.OpenComponent<DsStateLoading>(219);
            builder.AddComponentParameter(220, "Lines", 6);
            builder.AddComponentParameter(221, "Label", "Loading the list");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_detail is { List: { Key: WorkKindKey, Unavailable: null } } kinds)
        {
            builder.OpenComponent<AppointmentTypesPanel>(222);
            builder.AddComponentParameter(223, "Holds", Holds);
            builder.AddComponentParameter(224, "Detail", kinds);
            // Passed as the read-only interface type so the panel receives the values already
            // built for this detail.
            builder.AddComponentParameter(225, "Values", (IReadOnlyList<ReferenceValue>)_values);
            builder.AddComponentParameter(226, "Version", Version);
            // Wraps the parent's callback, so workflows raised inside the panel reach the parent
            // as if the pane raised them.
            builder.AddComponentParameter(227, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, OnFlow));
            builder.AddComponentParameter(228, "OnBack", back);
            builder.AddComponentParameter(229, "OnGuide", EventCallback.Factory.Create(this, () => PickAsync(BuiltInKey)));
            builder.CloseComponent();
        }
        else if (_detail is { } open && OpenValue is { } value && AssessmentOf(value) is { } type)
        {
            RenderServiceType(builder, open.List, value, type);
        }
        else if (_detail is { } shown)
        {
            RenderList(builder, shown.List);
        }
        else
        {
            builder.AddMarkupContent(230, "<div class=\"tm-empty\">Pick a list to read its values.</div>");
        }
    }

    /// <summary>
    /// Shared by the record view and the list rows. The Pair fixed chip appears only on lists that
    /// allow successors, with the lock's reason as its hover title.
    /// </summary>
    private void RenderTags(RenderTreeBuilder builder, ReferenceListDto list, ReferenceValue value)
    {
        if (value.HasTag)
        {
            builder.OpenComponent<DsChip>(250);
            builder.AddComponentParameter(251, "Label", value.Tag);
            // TagWarns picks the warning tone; otherwise the tag is neutral.
            builder.AddComponentParameter(252, "Tone", value.TagWarns ? "warn" : "neutral");
            builder.CloseComponent();
        }
        if (list.CanSetSuccessor && value.PairLocked)
        {
            builder.OpenComponent<DsChip>(253);
            builder.AddComponentParameter(254, "Label", "Pair fixed");
            builder.AddComponentParameter(255, "Title", value.PairLockedWhy);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Record view of one service type. Rate, clients and funder are read-only rows. The transfer,
    /// assessment, re-issue, document-end, hours and hazard rows each appear only when the matching
    /// Can check or type flag allows them.
    /// </summary>
    private void RenderServiceType(
        RenderTreeBuilder builder, ReferenceListDto list, ReferenceValue value, ServiceTypeAssessmentDto type)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "adm-rec-head");
        builder.OpenElement(302, "button");
        builder.AddAttribute(303, "type", "button");
        builder.AddAttribute(304, "class", "tm-sq");
        builder.AddAttribute(305, "title", "Back to the service types");
        builder.AddAttribute(306, "aria-label", "Back to the service types");
        // Clearing _openType sends RenderDetail back to the generic list of the same detail
        // without a new fetch.
        builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _openType = null));
        builder.AddMarkupContent(308, "‹");
        builder.CloseElement();
        builder.OpenElement(309, "span");
        builder.AddAttribute(310, "class", "tm-v");
        builder.AddContent(311, value.Name);
        builder.CloseElement();
        RenderTags(builder, list, value);
        builder.OpenComponent<DsRecordId>(312);
        builder.AddComponentParameter(313, "Kind", "Service type");
        // Boxed to object for the component's Id parameter.
        builder.AddComponentParameter(314, "Id", (object)value.Id);
        builder.CloseComponent();
        builder.AddMarkupContent(315, "<span class=\"tm-gap\"></span>");
        builder.CloseElement();

        builder.OpenElement(316, "div");
        builder.AddAttribute(317, "class", "adm-rec-body");
        builder.OpenElement(318, "div");
        builder.AddAttribute(319, "class", "stg-body");
        builder.AddMarkupContent(320, "<div class=\"stg-g\">The type</div>");

        builder.OpenElement(321, "div");
        builder.AddAttribute(322, "class", "stg-row");
        builder.AddAttribute(323, "data-fixed", "1");
        builder.OpenElement(324, "span");
        builder.AddAttribute(325, "class", "stg-nmw");
        builder.AddMarkupContent(326, "<span class=\"stg-nm\">Rate</span>");
        builder.OpenElement(327, "span");
        builder.AddAttribute(328, "class", "stg-cap");
        // RateContract chooses the caption, while RateWord separately drives the shown value and
        // the data-none flag below.
        builder.AddContent(329, type.RateContract is { } contract
            ? "Set by the funder contract " + contract + ". Changed in Governance › Contracts."
            : "No funder contract covers " + value.Name + ", so it has no rate. Add one in Governance › Contracts.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(330, "span");
        builder.AddAttribute(331, "class", "adm-rf-rate-v");
        // data-none is set only when there is no rate word, matching the No contract text.
        builder.AddAttribute(332, "data-none", type.RateWord is null ? "1" : null);
        builder.AddContent(333, type.RateWord ?? "No contract");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(334, "div");
        builder.AddAttribute(335, "class", "stg-row");
        builder.AddAttribute(336, "data-fixed", "1");
        builder.OpenElement(337, "span");
        builder.AddAttribute(338, "class", "stg-nmw");
        builder.AddMarkupContent(339, "<span class=\"stg-nm\">Clients</span>");
        builder.OpenElement(340, "span");
        builder.AddAttribute(341, "class", "stg-cap");
        builder.AddContent(342, "On a line of " + value.Name + " that has not exited: the people these settings apply to.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(343, "span");
        builder.AddAttribute(344, "class", "tm-k");
        // Same clients wording as the list row, e.g. 1 client or 24 clients.
        builder.AddContent(345, ClientsWord(type));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(346, "div");
        builder.AddAttribute(347, "class", "stg-row");
        builder.AddAttribute(348, "data-fixed", "1");
        builder.OpenElement(349, "span");
        builder.AddAttribute(350, "class", "stg-nmw");
        builder.AddMarkupContent(351, "<span class=\"stg-nm\">Funder</span>");
        builder.OpenElement(352, "span");
        builder.AddAttribute(353, "class", "stg-cap");
        builder.AddContent(354, FunderCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The note row appears only when the value carries a note.
        if (value.HasNote)
        {
            builder.OpenElement(355, "div");
            builder.AddAttribute(356, "class", "stg-row");
            builder.AddAttribute(357, "data-fixed", "1");
            builder.OpenElement(358, "span");
            builder.AddAttribute(359, "class", "stg-fixed");
            builder.AddContent(360, value.Note);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The transfer row is shown on any list that allows successors, but it can only be changed
        // when canPair holds.
        if (list.CanSetSuccessor)
        {
            // Setting the pair needs the successor write check and an unlocked pair. Otherwise the
            // row is marked fixed and only its caption shows.
            var canPair = CanSetSuccessor(list) && !value.PairLocked;
            builder.OpenElement(361, "div");
            builder.AddAttribute(362, "class", "stg-row");
            builder.AddAttribute(363, "data-fixed", canPair ? null : "1");
            builder.OpenElement(364, "span");
            builder.AddAttribute(365, "class", "stg-nmw");
            builder.AddMarkupContent(366, "<span class=\"stg-nm\">Transfers into</span>");
            builder.OpenElement(367, "span");
            builder.AddAttribute(368, "class", "stg-cap");
            // PairLine wins when set; otherwise the caption says the type transfers into no other
            // type.
            builder.AddContent(369, value.PairLine ?? value.Name + " does not transfer into another type.");
            builder.CloseElement();
            builder.CloseElement();
            if (canPair)
            {
                builder.OpenElement(370, "button");
                builder.AddAttribute(371, "type", "button");
                builder.AddAttribute(372, "class", "tm-btn");
                builder.AddAttribute(373, "title", "Set what " + value.Name + " transfers into");
                builder.AddAttribute(374, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuccessorAsync(value)));
                builder.AddContent(375, "Set the transfer");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // This one check gates both the assessment settings button and the whole hazard section
        // further down.
        var coverage = CanSetCoverage(list);
        builder.AddMarkupContent(376, "<div class=\"stg-g\">Assessment</div>");
        builder.OpenElement(377, "div");
        builder.AddAttribute(378, "class", "stg-row");
        builder.AddAttribute(379, "data-fixed", coverage ? null : "1");
        builder.OpenElement(380, "span");
        builder.AddAttribute(381, "class", "stg-nmw");
        builder.AddMarkupContent(382, "<span class=\"stg-nm\">What an assessment covers</span>");
        builder.OpenElement(383, "span");
        builder.AddAttribute(384, "class", "stg-cap");
        // The assessment caption is the type's Note from the assessment data, not the value's own
        // note.
        builder.AddContent(385, type.Note);
        builder.CloseElement();
        builder.CloseElement();
        if (coverage)
        {
            builder.OpenElement(386, "button");
            builder.AddAttribute(387, "type", "button");
            builder.AddAttribute(388, "class", "tm-btn");
            builder.AddAttribute(389, "title", "Set which support types and domains an assessment covers for a client on "
                + value.Name + ", and which ratings need an objective");
            // Hands the type to AssessmentAsync, which starts the workflow only when assessment
            // data is loaded.
            builder.AddAttribute(390, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssessmentAsync(type)));
            builder.AddContent(391, "Assessment settings");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The re-issue, document-end and hours choices share one gate: the list's write key plus
        // loaded assessment data.
        if (CanSetReissue(list))
        {
            builder.AddMarkupContent(392, "<div class=\"stg-g\">Service authorisations</div>");
            // The current saved flag becomes the select's value, e.g. SupersedeOnReissue true
            // selects sup. Only the select of the type being saved is disabled while the save
            // runs.
            RenderChoice(builder, "On re-issue", ReissueCaption(type.SupersedeOnReissue),
                _reissueSaving == type.ServiceTypeId,
                "What a re-issued service authorisation for a client on " + value.Name + " does to the one in force",
                "On re-issue, " + value.Name,
                type.SupersedeOnReissue ? "sup" : "ref",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetReissueAsync(type, e)),
                ("sup", "Supersedes"), ("ref", "Refused as overlap"));
            // The roster and claims selects share _documentEndSaving, so while either saves, both
            // are disabled for that type. The trailing bool tells SetDocumentEndAsync which of the
            // two flags to send.
            RenderChoice(builder, "Roster after it ends", RosterEndCaption(type.HoursStopAtDocumentEnd),
                _documentEndSaving == type.ServiceTypeId,
                "Whether a line of " + value.Name + " takes rostered shifts after its service authorisation ends",
                "Roster after the service authorisation ends, " + value.Name,
                type.HoursStopAtDocumentEnd ? "stop" : "on",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDocumentEndAsync(type, e, true)),
                ("on", "Carries on"), ("stop", "Stops"));
            RenderChoice(builder, "Claims after it ends", ClaimsEndCaption(type.ClaimsStopAtDocumentEnd),
                _documentEndSaving == type.ServiceTypeId,
                "Whether a service authorisation of " + value.Name + " takes new claims after it ends",
                "Claims after the service authorisation ends, " + value.Name,
                type.ClaimsStopAtDocumentEnd ? "stop" : "on",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDocumentEndAsync(type, e, false)),
                ("on", "Carry on"), ("stop", "Stop"));
            // Residential types get no Counts on Hours choice.
            if (!type.IsResidential)
            {
                RenderChoice(builder, "Counts on Hours", CountsOnHoursCaption(type.CountsOnHours),
                    _countsOnHoursSaving == type.ServiceTypeId,
                    "Whether lines of " + value.Name + " count on People, Hours and the dashboard's client hours cards",
                    "Counts on Hours, " + value.Name,
                    type.CountsOnHours ? "yes" : "no",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetCountsOnHoursAsync(type, e)),
                    ("yes", "Counted"), ("no", "Not counted"));
            }
        }

        // With no support type flags set, the whole hazard section is skipped. Otherwise one
        // select is drawn for each purchase in ServicePurchaseRules.All that the type's flags
        // include, each reading its own bit of HazardOptional.
        if (coverage && type.SupportTypes != default)
        {
            builder.AddMarkupContent(393, "<div class=\"stg-g\">Hazard assessment before a service agreement is published</div>");
            foreach (var purchase in ServicePurchaseRules.All.Where(x => type.SupportTypes.HasFlag(x)))
            {
                var optional = type.HazardOptional.HasFlag(purchase);
                var label = ServicePurchaseRules.LabelOne(purchase);
                // The label from ServicePurchaseRules names the row and is lower-cased inside the
                // hover title.
                RenderChoice(builder, label, HazardCaption(optional),
                    _hazardSaving == type.ServiceTypeId,
                    "Whether a service agreement for a client on " + value.Name + " who buys "
                        + label.ToLowerInvariant() + " waits for their hazard assessment before it is published",
                    "Hazard assessment before publishing, " + label + ", " + value.Name,
                    optional ? "opt" : "req",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetHazardAsync(type, purchase, e)),
                    ("req", "Required"), ("opt", "Optional"));
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one labelled select row. The option values are the strings the Set handlers compare
    /// against, so an option value changed here must change in its handler too.
    /// </summary>
    private static void RenderChoice(
        RenderTreeBuilder builder, string name, string caption, bool saving, string title, string label,
        string value, EventCallback<ChangeEventArgs> onChange, params (string Value, string Text)[] options)
    {
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class", "stg-row");
        builder.OpenElement(402, "span");
        builder.AddAttribute(403, "class", "stg-nmw");
        builder.OpenElement(404, "span");
        builder.AddAttribute(405, "class", "stg-nm");
        builder.AddContent(406, name);
        builder.CloseElement();
        builder.OpenElement(407, "span");
        builder.AddAttribute(408, "class", "stg-cap");
        builder.AddContent(409, caption);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(410, "select");
        builder.AddAttribute(411, "class", "stg-sel adm-rf-reissue");
        // Disabled follows the saving flag passed in, so the select cannot change again until the
        // save's finally block clears it.
        builder.AddAttribute(412, "disabled", saving);
        builder.AddAttribute(413, "title", title);
        builder.AddAttribute(414, "aria-label", label);
        builder.AddAttribute(415, "value", value);
        // The change callback receives the chosen option value as a string in
        // ChangeEventArgs.Value.
        builder.AddAttribute(416, "onchange", onChange);
        foreach (var option in options)
        {
            builder.OpenElement(417, "option");
            builder.AddAttribute(418, "value", option.Value);
            builder.AddContent(419, option.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Generic view of any list. The header holds source and count chips and an optional Add
    /// button. Below come the notes from BuildNotes, then the Values card with the rules from
    /// BuildRules and one row per value.
    /// </summary>
    private void RenderList(RenderTreeBuilder builder, ReferenceListDto list)
    {
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "adm-rec-head");
        builder.OpenElement(502, "button");
        builder.AddAttribute(503, "type", "button");
        builder.AddAttribute(504, "class", "adm-back-sq");
        builder.AddAttribute(505, "title", "Back to the list of reference lists (Alt+←)");
        builder.AddAttribute(506, "aria-label", "Back to the list of reference lists");
        // Only switches the split view to the list side. The selection and detail stay loaded.
        builder.AddAttribute(507, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDetail = false));
        builder.AddMarkupContent(508, "‹");
        builder.CloseElement();
        builder.OpenElement(509, "span");
        builder.AddAttribute(510, "class", "tm-v");
        builder.AddContent(511, list.Name);
        builder.CloseElement();
        builder.OpenComponent<DsChip>(512);
        builder.AddComponentParameter(513, "Label", SourceChip(list.Source));
        // Only Tenant lists get the info tone; Code and Standard lists share the neutral one.
        builder.AddComponentParameter(514, "Tone", list.Source == "Tenant" ? "info" : "neutral");
        builder.CloseComponent();
        builder.OpenComponent<DsChip>(515);
        builder.AddComponentParameter(516, "Label", ValueCountText(list));
        builder.CloseComponent();
        builder.AddMarkupContent(517, "<span class=\"tm-gap\"></span>");
        // Add needs the full write check plus no AddRefused reason.
        if (CanAdd(list))
        {
            builder.OpenElement(518, "button");
            builder.AddAttribute(519, "type", "button");
            builder.AddAttribute(520, "class", "tm-btn");
            builder.AddAttribute(521, "data-t", "accent");
            builder.AddAttribute(522, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
            builder.AddContent(523, "+ Add value");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(524, "div");
        builder.AddAttribute(525, "class", "adm-rec-body");
        builder.OpenElement(526, "div");
        builder.AddAttribute(527, "class", "adm-sec");
        // Warning notes draw a plain tag span and the other notes a chip; data-plain records which
        // kind was drawn.
        foreach (var note in _notes)
        {
            builder.OpenElement(528, "div");
            builder.AddAttribute(529, "class", "wf-warn");
            builder.AddAttribute(530, "data-plain", note.Warns ? "0" : "1");
            if (note.Warns)
            {
                builder.OpenElement(531, "span");
                builder.AddAttribute(532, "class", "wf-tag");
                builder.AddContent(533, note.Tag);
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<DsChip>(534);
                builder.AddComponentParameter(535, "Label", note.Tag);
                builder.CloseComponent();
            }
            builder.OpenElement(536, "span");
            builder.AddContent(537, note.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(538, "div");
        builder.AddAttribute(539, "class", "adm-sec");
        builder.OpenComponent<DsCardHead>(540);
        builder.AddComponentParameter(541, "Title", "Values");
        builder.AddComponentParameter(542, "Level", 3);
        builder.AddComponentParameter(543, "Size", "body");
        // Cast to a nullable int to match the card's Count parameter.
        builder.AddComponentParameter(544, "Count", (int?)_values.Count);
        // The About popover is left out when BuildRules produced no rules.
        builder.AddComponentParameter(545, "About", _rules.Count > 0 ? RulesAbout : null);
        builder.AddComponentParameter(546, "AboutTitle", "How this list behaves");
        builder.AddComponentParameter(547, "AboutKicker", "Admin");
        builder.CloseComponent();
        // An unreadable list shows an explanation instead of an empty state, pointing at the
        // Missing note drawn above.
        if (list.Unavailable is not null)
        {
            builder.AddMarkupContent(548, "<div class=\"tm-empty\">This list could not be read for your organisation,"
                + " so there is nothing to show. The line above says why.</div>");
        }
        else if (_values.Count == 0)
        {
            builder.OpenElement(549, "div");
            builder.AddAttribute(550, "class", "tm-empty");
            // The empty text depends on whether this pane can add to the list.
            builder.AddContent(551, CanAdd(list)
                ? "This list is empty. Add value puts the first one in."
                : "This list is empty. Values are added where the list is configured, not from here.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(552, "div");
            builder.AddAttribute(553, "class", "adm-rf-vals");
            foreach (var value in _values)
                RenderValue(builder, list, value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A row takes one of two forms. When AssessmentOf finds settings, i.e. an unretired service
    /// type with assessment data loaded, the row opens the record view and returns early, so no
    /// setting, rename or retire buttons are drawn for it. Every other value gets the full row
    /// below.
    /// </summary>
    private void RenderValue(RenderTreeBuilder builder, ReferenceListDto list, ReferenceValue value)
    {
        var canWrite = CanWrite(list);
        if (AssessmentOf(value) is { } type)
        {
            builder.OpenElement(600, "div");
            builder.AddAttribute(601, "class", "adm-rf-vrow");
            builder.OpenElement(602, "button");
            builder.AddAttribute(603, "type", "button");
            builder.AddAttribute(604, "class", "aty-open");
            builder.AddAttribute(605, "aria-label", "Open " + value.Name);
            // Both this button and the pencil only set _openType; the record view then renders
            // from data already loaded.
            builder.AddAttribute(606, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenType(value)));
            builder.OpenElement(607, "span");
            builder.AddAttribute(608, "class", "adm-rf-vstack");
            builder.OpenElement(609, "span");
            builder.AddAttribute(610, "class", "adm-rf-vline");
            builder.OpenElement(611, "span");
            builder.AddAttribute(612, "class", "adm-rf-vn");
            builder.AddContent(613, value.Name);
            builder.CloseElement();
            RenderTags(builder, list, value);
            builder.CloseElement();
            builder.OpenElement(614, "span");
            builder.AddAttribute(615, "class", "tm-k");
            // Rate and assessment summary, e.g. No contract · Assessment: Full.
            builder.AddContent(616, TypeLine(type));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(617, "span");
            builder.AddAttribute(618, "class", "tm-k adm-rf-use");
            builder.AddContent(619, ClientsWord(type));
            builder.CloseElement();
            builder.OpenElement(620, "span");
            builder.AddAttribute(621, "class", "adm-rf-acts");
            builder.OpenElement(622, "button");
            builder.AddAttribute(623, "type", "button");
            builder.AddAttribute(624, "class", "tm-sq");
            builder.AddAttribute(625, "title", "Open " + value.Name + ": its assessment, re-issue and hazard settings");
            builder.AddAttribute(626, "aria-label", "Change " + value.Name);
            builder.AddAttribute(627, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenType(value)));
            builder.OpenComponent<DsStrokeIcon>(628);
            builder.AddComponentParameter(629, "Kind", "pencil");
            builder.AddComponentParameter(630, "Size", "13px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(640, "div");
        builder.AddAttribute(641, "class", "adm-rf-vrow");
        // Retired rows are flagged through data-retired, while their buttons change below.
        builder.AddAttribute(642, "data-retired", value.IsRetired ? "1" : "0");
        builder.OpenElement(643, "span");
        builder.AddAttribute(644, "class", "adm-rf-vstack");
        builder.OpenElement(645, "span");
        builder.AddAttribute(646, "class", "adm-rf-vline");
        // One swatch per Colour setting, each holding the value's setting for that column in
        // data-kc.
        foreach (var colour in list.Settings.Where(s => s.Kind == "Colour"))
        {
            builder.OpenElement(647, "span");
            builder.AddAttribute(648, "class", "adm-rf-sw");
            builder.AddAttribute(649, "data-kc", value.SettingOf(colour.Column));
            builder.AddAttribute(650, "aria-hidden", "true");
            builder.CloseElement();
        }
        builder.OpenElement(651, "span");
        builder.AddAttribute(652, "class", "adm-rf-vn");
        builder.AddContent(653, value.Name);
        builder.CloseElement();
        // Code settings show as chips whose label is the value's code and whose title is the
        // setting's label.
        foreach (var code in list.Settings.Where(s => s.Kind == "Code"))
        {
            builder.OpenComponent<DsChip>(654);
            builder.AddComponentParameter(655, "Label", value.SettingOf(code.Column));
            builder.AddComponentParameter(656, "Title", code.Label);
            builder.CloseComponent();
        }
        // Only in-use values get the Built in chip, with the pinned reason as its hover text; a
        // retired pinned value shows none.
        if (value.Pinned is { } pinned && !value.IsRetired)
        {
            builder.OpenComponent<DsChip>(657);
            builder.AddComponentParameter(658, "Label", "Built in");
            builder.AddComponentParameter(659, "Title", pinned);
            builder.CloseComponent();
        }
        RenderTags(builder, list, value);
        builder.CloseElement();
        if (value.HasNote)
        {
            builder.OpenElement(660, "span");
            builder.AddAttribute(661, "class", "tm-k");
            builder.AddContent(662, value.Note);
            builder.CloseElement();
        }
        // Funder text appears only on the nasc list, and only for ids that LoadNascFundersAsync
        // filled.
        if (list.Key == NascKey && _nascFunders.TryGetValue(value.Id, out var funder))
        {
            builder.OpenElement(663, "span");
            builder.AddAttribute(664, "class", "tm-k");
            builder.AddContent(665, "Funder: " + funder);
            builder.CloseElement();
        }
        // Fact and pair lines come straight from the value and show whenever present.
        if (value.FactLine is { } fact)
        {
            builder.OpenElement(666, "span");
            builder.AddAttribute(667, "class", "tm-k");
            builder.AddContent(668, fact);
            builder.CloseElement();
        }
        if (value.PairLine is { } pair)
        {
            builder.OpenElement(669, "span");
            builder.AddAttribute(670, "class", "tm-k");
            builder.AddContent(671, pair);
            builder.CloseElement();
        }
        builder.CloseElement();

        // ShowUsage is decided in BuildValues, so usage appears only for unretired values with a
        // known count on editable lists.
        if (value.ShowUsage)
        {
            builder.OpenElement(672, "span");
            builder.AddAttribute(673, "class", "tm-k adm-rf-use");
            builder.AddContent(674, value.Usage);
            builder.CloseElement();
        }

        // The arrow depends on CanSetSuccessor rather than canWrite, so a read-only product-form
        // list can still offer it.
        if (CanSetSuccessor(list) && !value.PairLocked)
        {
            builder.OpenElement(675, "span");
            builder.AddAttribute(676, "class", "adm-rf-acts");
            builder.OpenElement(677, "button");
            builder.AddAttribute(678, "type", "button");
            builder.AddAttribute(679, "class", "tm-sq");
            builder.AddAttribute(680, "title", "Set what " + value.Name + " transfers into");
            builder.AddAttribute(681, "aria-label", "Set what " + value.Name + " transfers into");
            builder.AddAttribute(682, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuccessorAsync(value)));
            builder.AddMarkupContent(683, "→");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Write actions: one button per setting, then rename, then either retire or restore.
        if (canWrite)
        {
            builder.OpenElement(684, "span");
            builder.AddAttribute(685, "class", "adm-rf-acts");
            foreach (var setting in list.Settings)
            {
                var current = value.SettingOf(setting.Column);
                // Colour settings are worded through KindPalette.Word; other kinds show the raw
                // setting. A null setting leaves the text after now empty.
                var shown = setting.Kind == "Colour" && current is not null ? KindPalette.Word(current) : current;
                var what = "Change the " + setting.Label.ToLowerInvariant() + " of " + value.Name + ", now " + shown;
                builder.OpenElement(686, "button");
                builder.AddAttribute(687, "type", "button");
                builder.AddAttribute(688, "class", "tm-btn");
                builder.AddAttribute(689, "title", what);
                builder.AddAttribute(690, "aria-label", what);
                // Each setting button captures its own setting and value for the workflow.
                builder.AddAttribute(691, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SettingAsync(value, setting)));
                builder.AddContent(692, setting.Label);
                builder.CloseElement();
            }
            // Rename is offered on every value when the list refuses no renames, and otherwise
            // only on values whose CanRename is set.
            if (list.RenameRefused is null || value.CanRename)
            {
                builder.OpenElement(693, "button");
                builder.AddAttribute(694, "type", "button");
                builder.AddAttribute(695, "class", "tm-sq");
                builder.AddAttribute(696, "title", "Rename " + value.Name);
                builder.AddAttribute(697, "aria-label", "Rename " + value.Name);
                builder.AddAttribute(698, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RenameAsync(value)));
                builder.OpenComponent<DsStrokeIcon>(699);
                builder.AddComponentParameter(700, "Kind", "pencil");
                builder.AddComponentParameter(701, "Size", "13px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            // Retire needs an unretired value, a list that allows retiring, and no Built in pin.
            if (!value.IsRetired && list.CanRetire && value.Pinned is null)
            {
                builder.OpenElement(702, "button");
                builder.AddAttribute(703, "type", "button");
                builder.AddAttribute(704, "class", "tm-sq");
                builder.AddAttribute(705, "title", "Retire " + value.Name);
                builder.AddAttribute(706, "aria-label", "Retire " + value.Name);
                builder.AddAttribute(707, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetireAsync(value, RetireMode.Retire)));
                builder.AddMarkupContent(708, "⊘");
                builder.CloseElement();
            }
            // Restore is offered for any retired value on a writable list, without checking
            // CanRetire.
            if (value.IsRetired)
            {
                builder.OpenElement(709, "button");
                builder.AddAttribute(710, "type", "button");
                builder.AddAttribute(711, "class", "tm-sq");
                builder.AddAttribute(712, "title", "Bring " + value.Name + " back into the pickers");
                builder.AddAttribute(713, "aria-label", "Bring " + value.Name + " back into the pickers");
                builder.AddAttribute(714, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetireAsync(value, RetireMode.Restore)));
                builder.AddMarkupContent(715, "↺");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Panel counts feed the row text, so the groups are rebuilt: 1 gives 1 course and 12 gives 12
    /// courses.
    /// </summary>
    private void OnTrainingCount(int n) { _trainingCount = n; BuildGroups(); }

    private void OnRateLimitCount(int n) { _rateLimitCount = n; BuildGroups(); }

    /// <summary>
    /// Null when no type is open, or when the open id is no longer among the values after a reload.
    /// </summary>
    private ReferenceValue? OpenValue =>
        _openType is { } id ? _values.FirstOrDefault(x => x.Id == id) : null;

    private void OpenType(ReferenceValue value) => _openType = value.Id;

    private static string TypeLine(ServiceTypeAssessmentDto type)
        => (type.RateWord ?? "No contract") + " · Assessment: " + type.Note;

    /// <summary>
    /// Only exactly 1 takes the singular. 0 and every other count use the plural with N0 grouping,
    /// e.g. 0 clients.
    /// </summary>
    private static string ClientsWord(ServiceTypeAssessmentDto type)
        => type.ClientCount == 1 ? "1 client" : $"{type.ClientCount:N0} clients";

    // A service type is the one reference list an administrator can assess from: what
    // an assessment covers for a client on it lives on the row.
    private static bool HasAssessment(ReferenceListDto list)
        => list.Key == ServiceTypeKey && list.Unavailable is null;

    /// <summary>
    /// Both checks need the open list to be the readable service type list and assessment data
    /// loaded. They differ only in the key asked of Holds.
    /// </summary>
    private bool CanSetReissue(ReferenceListDto list)
        => HasAssessment(list) && _assessment is not null
            && Holds(ReferenceListKeys.For(list.Key));

    private bool CanSetCoverage(ReferenceListDto list)
        => HasAssessment(list) && _assessment is not null
            && Holds("REFERENCE_ASSESSMENT_CHANGE");

    /// <summary>
    /// Looked up by matching ServiceTypeId to the value's Id. Retired values, and every list other
    /// than a readable service type list, get null.
    /// </summary>
    private ServiceTypeAssessmentDto? AssessmentOf(ReferenceValue value)
        => _detail is { } d && HasAssessment(d.List) && !value.IsRetired
           && _assessment?.Types.FirstOrDefault(t => t.ServiceTypeId == value.Id) is { } a ? a : null;

    /// <summary>
    /// Successor writes ask the same key as ordinary writes but skip the editable and product-form
    /// checks.
    /// </summary>
    private bool CanSetSuccessor(ReferenceListDto list)
        => list.CanSetSuccessor && list.Unavailable is null
           && Holds(ReferenceListKeys.For(list.Key));

    /// <summary>
    /// Full write check behind the setting, rename, retire and restore buttons, and, through
    /// CanAdd, behind Add.
    /// </summary>
    private bool CanWrite(ReferenceListDto list)
        => list.IsEditable && !list.IsProductForm && list.Unavailable is null
           && Holds(ReferenceListKeys.For(list.Key));

    private bool CanAdd(ReferenceListDto list) => CanWrite(list) && list.AddRefused is null;

    /// <summary>
    /// Registers with the tracker only once, since ??= keeps the first registration across
    /// parameter passes. It reloads only when Version differs from the last loaded one, so other
    /// parameter changes do not refetch.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (_loadedVersion == Version) return;
        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>
    /// Fetches all lists, rebuilds the groups, reports the count, and reopens the selected list or
    /// else the first visible row. A failed fetch becomes the pane failure with a null count.
    /// Detail errors are caught inside LoadDetailAsync, so they never fail the pane.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _failure = null;
        try
        {
            _all = await Api.GetReferenceListsAsync();
            // Loaded is signalled only after the fetch succeeds, before the groups are rebuilt.
            _freshnessSource?.Loaded();
            BuildGroups();
            // Reports the count of all lists, regardless of the filter.
            await CountChanged.InvokeAsync(_all.Count);
            // Groups come in Tenant, Code, Standard order. With nothing selected, the first row of
            // the first non-empty group opens, and it may be a pseudo row such as Training
            // courses, which fetches no detail.
            var first = _selectedKey ?? _groups.SelectMany(g => g.Value).FirstOrDefault()?.Key;
            if (first is not null) await LoadDetailAsync(first);
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Filtering only rebuilds rows from _all. Nothing is refetched, and the open detail stays as
    /// it is.
    /// </summary>
    private void SetSearch(string value) { _search = value; BuildGroups(); }

    /// <summary>
    /// For each source in a fixed order, the real lists whose name contains the trimmed needle,
    /// ignoring case, become rows. Up to three pseudo rows are appended: Training courses and
    /// Service type limits in the Tenant group when Holds allows them, and Built-in values in the
    /// Code group. The pseudo rows obey the same filter, and empty groups are then dropped.
    /// </summary>
    private void BuildGroups()
    {
        var needle = _search.Trim();
        // Count text: an unreadable list reads unavailable; otherwise 1 gives 1 value and 1200
        // gives 1,200 values under an English culture. A needle of ' limits ' trims to limits and
        // matches the limits row only when REFERENCE_FUNDING_CHANGE is held.
        _groups = new[] { ("Tenant", "Editable by your organisation"), ("Code", "Fixed in code"), ("Standard", "Standard lists") }
            .Select(o => new KeyValuePair<string, List<ReferenceRow>>(o.Item2, _all
                .Where(l => l.Source == o.Item1)
                .Where(l => needle.Length == 0 || l.Name.Contains(needle, StringComparison.OrdinalIgnoreCase))
                .Select(l => new ReferenceRow(l.Key, l.Name,
                    l.Unavailable is not null ? "unavailable" : l.ValueCount == 1 ? "1 value" : $"{l.ValueCount:N0} values",
                    l.Unavailable is not null))
                .Concat(o.Item1 == "Tenant"
                        && Holds("TENANT_ADMIN_MANAGE_SYSTEM_CONFIG")
                        && (needle.Length == 0 || "Training courses".Contains(needle, StringComparison.OrdinalIgnoreCase))
                    ? new[] { new ReferenceRow(TrainingKey, "Training courses",
                        _trainingCount is { } n ? n == 1 ? "1 course" : $"{n:N0} courses" : "courses", false) }
                    : Array.Empty<ReferenceRow>())
                .Concat(o.Item1 == "Code" && (needle.Length == 0 || BuiltInValues.Matches(needle))
                    ? new[] { new ReferenceRow(BuiltInKey, "Built-in values", $"{BuiltInValues.Count:N0} values", false) }
                    : Array.Empty<ReferenceRow>())
                .Concat(o.Item1 == "Tenant"
                        && Holds("REFERENCE_FUNDING_CHANGE")
                        && (needle.Length == 0 || "Service type limits".Contains(needle, StringComparison.OrdinalIgnoreCase))
                    ? new[] { new ReferenceRow(RateLimitsKey, "Service type limits",
                        _rateLimitCount is { } c ? c == 1 ? "1 limit set" : $"{c:N0} limits set" : "limits by service type", false) }
                    : Array.Empty<ReferenceRow>())
                .ToList()))
            .Where(g => g.Value.Count > 0)
            .ToList();
    }

    /// <summary>
    /// A pick always clears the open service type and switches to the detail side before
    /// refetching, even for the key already selected.
    /// </summary>
    private async Task PickAsync(string key)
    {
        _selectedKey = key;
        _openType = null;
        _showDetail = true;
        await LoadDetailAsync(key);
    }

    /// <summary>
    /// Sets the selection, then either clears the detail for the three panel keys or fetches the
    /// list. A null detail clears the derived lists, and an exception clears the detail and keeps
    /// its message for RenderDetail.
    /// </summary>
    private async Task LoadDetailAsync(string key)
    {
        _selectedKey = key;
        // No reference-list endpoint reads Training or Limits; the values are not a list.
        if (key is TrainingKey or RateLimitsKey or BuiltInKey)
        {
            // All detail state is reset so RenderDetail reaches the panel branches; BuildExport
            // then returns null for these panels.
            _detail = null; _detailFailure = null; _detailLoading = false;
            return;
        }
        // Clearing the old failure lets the loading state show while the new list is fetched.
        _detailLoading = true;
        _detailFailure = null;
        try
        {
            _detail = await Api.GetReferenceListAsync(key);
            if (_detail is null)
            {
                _notes = [];
                _values = [];
                _rules = [];
                return;
            }
            // The assessment and NASC lookups must finish before Apply, because BuildNotes and
            // BuildRules read _assessment and _assessmentFailure and RenderValue reads the
            // funders.
            await LoadAssessmentAsync(_detail.List);
            await LoadNascFundersAsync(key);
            Apply(_detail);
        }
        catch (Exception ex)
        {
            _detail = null;
            _detailFailure = ex.ToUserMessage();
        }
        finally { _detailLoading = false; }
    }

    /// <summary>
    /// The previous assessment is always cleared first, so opening another list drops it. A failure
    /// is recorded rather than thrown, so the list still opens and the Assessments note explains
    /// the gap.
    /// </summary>
    private async Task LoadAssessmentAsync(ReferenceListDto list)
    {
        _assessment = null;
        _assessmentFailure = null;
        if (!HasAssessment(list)) return;
        try { _assessment = await Api.GetServiceTypeAssessmentsAsync(); }
        catch (Exception ex) { _assessmentFailure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// BuildValues must run first: BuildNotes checks _values for fact lines, and BuildRules checks
    /// them for pinned values.
    /// </summary>
    private void Apply(ReferenceListDetailDto detail)
    {
        _detail = detail;
        BuildValues(detail);
        BuildNotes(detail.List);
        BuildRules(detail.List);
    }

    /// <summary>
    /// Each action hands the parent a workflow built from the open list; with no detail open it
    /// does nothing.
    /// </summary>
    private Task AddAsync()
        => _detail is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceAddWorkflow(Api, _detail.List, _values));

    private Task RenameAsync(ReferenceValue value)
        => _detail is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceRenameWorkflow(Api, _detail.List, value));

    private Task SuccessorAsync(ReferenceValue value)
        => _detail is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceSuccessorWorkflow(Api, _detail.List, value, _values));

    private Task RetireAsync(ReferenceValue value, RetireMode mode)
        => _detail is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceRetireWorkflow(Api, _detail.List, value, mode));

    private Task SettingAsync(ReferenceValue value, ReferenceSettingDto setting)
        => _detail is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceSettingWorkflow(Api, _detail.List, setting, value, _values));

    /// <summary>
    /// Each holds the id of the service type whose save of that kind is running, or null. A
    /// non-null value blocks further saves of that kind.
    /// </summary>
    private int? _reissueSaving;
    private int? _documentEndSaving;
    private int? _countsOnHoursSaving;

    /// <summary>
    /// Ignores a choice equal to the saved flag, or one made while another re-issue save runs, then
    /// saves.
    /// </summary>
    private async Task SetReissueAsync(ServiceTypeAssessmentDto type, ChangeEventArgs e)
    {
        var supersedes = e.Value as string == "sup";
        // The in-flight check also drops repeated change events raised during the save.
        if (supersedes == type.SupersedeOnReissue || _reissueSaving is not null) return;

        _reissueSaving = type.ServiceTypeId;
        _assessmentFailure = null;
        try
        {
            // A non-null response replaces the assessment data for every type; a null one keeps
            // the old data.
            _assessment = await Api.SetServiceTypeReissueAsync(type.ServiceTypeId, supersedes)
                          ?? _assessment;
        }
        catch (Exception ex)
        {
            _assessmentFailure = "On re-issue for " + type.Name + " was not saved. " + ex.ToUserMessage();
        }
        finally
        {
            _reissueSaving = null;
            // The notes are rebuilt so a failure message set above reaches the Assessments note.
            if (_detail is not null) BuildNotes(_detail.List);
        }
    }

    /// <summary>
    /// The hours flag decides which nullable argument carries the new value and which stays null.
    /// For example, hours true with stop sends (id, true, null), and hours false with on sends (id,
    /// null, false). The guard compares with the matching saved flag.
    /// </summary>
    private async Task SetDocumentEndAsync(ServiceTypeAssessmentDto type, ChangeEventArgs e, bool hours)
    {
        var stop = e.Value as string == "stop";
        if (stop == (hours ? type.HoursStopAtDocumentEnd : type.ClaimsStopAtDocumentEnd)
            || _documentEndSaving is not null) return;

        _documentEndSaving = type.ServiceTypeId;
        _assessmentFailure = null;
        try
        {
            _assessment = await Api.SetServiceTypeDocumentEndAsync(
                              type.ServiceTypeId,
                              hours ? stop : null,
                              hours ? null : stop)
                          ?? _assessment;
        }
        catch (Exception ex)
        {
            _assessmentFailure = "What happens after the service authorisation ends for " + type.Name
                + " was not saved. " + ex.ToUserMessage();
        }
        finally
        {
            _documentEndSaving = null;
            if (_detail is not null) BuildNotes(_detail.List);
        }
    }

    /// <summary>
    /// Same guard, save and rebuild steps as the re-issue handler, with yes meaning the lines are
    /// counted.
    /// </summary>
    private async Task SetCountsOnHoursAsync(
        ServiceTypeAssessmentDto type, ChangeEventArgs e)
    {
        var counts = e.Value as string == "yes";
        if (counts == type.CountsOnHours || _countsOnHoursSaving is not null) return;

        _countsOnHoursSaving = type.ServiceTypeId;
        _assessmentFailure = null;
        try
        {
            _assessment = await Api.SetServiceTypeCountsOnHoursAsync(type.ServiceTypeId, counts)
                          ?? _assessment;
        }
        catch (Exception ex)
        {
            _assessmentFailure = "Counts on Hours for " + type.Name + " was not saved. "
                                 + ex.ToUserMessage();
        }
        finally
        {
            _countsOnHoursSaving = null;
            if (_detail is not null) BuildNotes(_detail.List);
        }
    }

    private int? _hazardSaving;

    /// <summary>
    /// Computes the whole new HazardOptional set and sends it at once. Choosing Optional ORs the
    /// purchase bit in, and Required clears it with AND-NOT. Example: if the set holds purchases A
    /// and B and B is set to Required, only A is sent.
    /// </summary>
    private async Task SetHazardAsync(
        ServiceTypeAssessmentDto type, ServicePurchase purchase, ChangeEventArgs e)
    {
        var optional = e.Value as string == "opt";
        if (optional == type.HazardOptional.HasFlag(purchase) || _hazardSaving is not null)
            return;

        _hazardSaving = type.ServiceTypeId;
        _assessmentFailure = null;
        try
        {
            var optionalNow = optional
                ? type.HazardOptional | purchase
                : type.HazardOptional & ~purchase;
            _assessment = await Api.SetServiceTypeHazardAsync(type.ServiceTypeId, optionalNow)
                          ?? _assessment;
        }
        catch (Exception ex)
        {
            _assessmentFailure = "Hazard assessment for " + type.Name + " was not saved. "
                                 + ex.ToUserMessage();
        }
        finally
        {
            _hazardSaving = null;
            if (_detail is not null) BuildNotes(_detail.List);
        }
    }

    /// <summary>
    /// The caption helpers describe the saved state. They change only after _assessment is replaced
    /// by a successful save.
    /// </summary>
    private static string ReissueCaption(bool supersedes) => supersedes
        ? "A re-issued service authorisation takes over from its own start, and the one in force is shortened,"
          + " with what it was kept on its notes."
        : "A re-issued service authorisation that overlaps the one in force is turned away, like any other overlap.";

    private static string RosterEndCaption(bool stops) => stops
        ? "A shift after the service authorisation ends is refused until the new one is added."
          + " An administrator can book it with a reason."
        : "The line takes shifts after its service authorisation ends, counting the last one's hours, unless it is on hold.";

    private static string CountsOnHoursCaption(bool counts) => counts
        ? "Its lines are on People, Hours and the dashboard's client hours cards."
        : "Its lines are left off People, Hours and the dashboard's client hours cards."
          + " The client's own Hours panel still shows them.";

    private static string ClaimsEndCaption(bool stops) => stops
        ? "No new claim goes into a service authorisation once its end date has passed."
        : "New claims still go into a service authorisation whose end date has passed.";

    private static string HazardCaption(bool optional) => optional
        ? "The service agreement is published without a hazard assessment. One can still be done."
        : "The service agreement waits for a hazard assessment done or confirmed in the last 30 days."
          + " A line that buys more than one support type waits if any of them is Required.";

    /// <summary>The funder beside each NASC.</summary>
    private async Task LoadNascFundersAsync(string key)
    {
        // Cleared first, so a list other than nasc never shows funders left from before.
        _nascFunders = [];
        if (key != NascKey) return;
        try
        {
            var nascs = await Api.GetServiceLineNascsAsync();
            // Blank funder names are skipped, and a repeated id keeps its first funder, so
            // ToDictionary sees each key once. A null response gives an empty map.
            _nascFunders = (nascs ?? [])
                .Where(n => !string.IsNullOrWhiteSpace(n.FunderName))
                .GroupBy(n => n.Id)
                .ToDictionary(g => g.Key, g => g.First().FunderName!);
        }
        catch
        {
            // Any failure leaves the map empty. The list still renders, just without funder lines.
            _nascFunders = [];
        }
    }

    /// <summary>
    /// The workflow receives all assessment data, the chosen type, and whether funding changes are
    /// held. Nothing starts when assessment data is not loaded.
    /// </summary>
    private Task AssessmentAsync(ServiceTypeAssessmentDto type)
        => _assessment is null
            ? Task.CompletedTask
            : OnFlow.InvokeAsync(new ReferenceAssessmentWorkflow(
                Api, _assessment, type, Holds("REFERENCE_FUNDING_CHANGE")));

    /// <summary>
    /// Any source other than Tenant or Code reads as a standard list.
    /// </summary>
    private static string SourceChip(string source) => source switch
    {
        "Tenant" => "Your list",
        "Code" => "Fixed in code",
        _ => "Standard list"
    };

    private static string ValueCountText(ReferenceListDto l)
        => l.ValueCount == 1 ? "1 value" : $"{l.ValueCount:N0} values";

    /// <summary>
    /// Joins the allowed actions into one sentence. Example: add allowed, renames refused but
    /// RenamesAdded set, one Colour setting, and retiring allowed give 'Add to it, rename a value
    /// added here, change a value's colour, or retire one'. Two parts join with or, and no parts
    /// give the fixed sentence.
    /// </summary>
    private static string WhatChanges(ReferenceListDto list)
    {
        var parts = new List<string>();
        if (list.AddRefused is null) parts.Add("add to it");
        if (list.RenameRefused is null) parts.Add("rename a value");
        else if (list.RenamesAdded) parts.Add("rename a value added here");
        parts.AddRange(list.Settings
            .Select(s => "change a value's " + s.Label.ToLowerInvariant()));
        if (list.CanRetire) parts.Add("retire one");

        var text = parts.Count switch
        {
            0 => "Nothing on it is changed from this pane",
            1 => parts[0],
            2 => parts[0] + " or " + parts[1],
            _ => string.Join(", ", parts.Take(parts.Count - 1)) + ", or " + parts[^1],
        };
        // Only the first letter is capitalised. Every part string is non-empty, so text[0] exists.
        return char.ToUpperInvariant(text[0]) + text[1..];
    }

    /// <summary>
    /// Rebuilds the notes in a fixed order: ownership by source, then refusals, fact lines, parent
    /// list, product form, assessments, funder, transfers, and last Missing for an unreadable list.
    /// Notes built with true are warnings and render with a tag instead of a chip.
    /// </summary>
    private void BuildNotes(ReferenceListDto list)
    {
        var writable = list.IsEditable && !list.IsProductForm;
        var hasAssessment = HasAssessment(list);
        var notes = new List<ReferenceNote>();
        // Tenant wording has three cases: writable, not writable without assessments, and not
        // writable with them.
        notes.Add(list.Source == "Tenant"
            ? new ReferenceNote("Yours",
                writable
                    ? "Your organisation owns the list. " + WhatChanges(list) +
                      " — every change is written to the access log against your name."
                    : !hasAssessment
                        ? "Your organisation owns the list, but not from this pane — see below. Changes made where it is configured are written to the access log the same way."
                        : "Your organisation owns the list, but adding, renaming and retiring are not done from this pane — see below."
                          + " What an assessment covers for a client on a type is set here, on the row, and every change to it"
                          + " is written to the access log against your name.", false)
            : list.Source == "Code"
                ? new ReferenceNote("Fixed", "Set by Raldalio. The values cannot be changed from here.")
                : new ReferenceNote("Standard",
                    "A standard list maintained outside your organisation. Editing it here" +
                    " would make your organisation's records incomparable with every other" +
                    " provider's."));
        // A writable list that cannot retire gets the Blocked warning.
        var blocked = writable && !list.CanRetire;
        if (blocked)
            notes.Add(new ReferenceNote("Blocked", list.Name + " values can be renamed but not retired yet.", true));
        if (writable)
        {
            var addReason = list.AddRefused;
            if (addReason is not null)
                notes.Add(new ReferenceNote("Not added here", addReason, true));
        }

        // AddNote is shown only when adding is allowed, so it never sits beside a Not added here
        // warning.
        if (writable && list.AddRefused is null && list.AddNote is { } addNote)
            notes.Add(new ReferenceNote("Added here", addNote));

        if (writable)
        {
            if (list.RenameRefused is { } renameReason)
                notes.Add(new ReferenceNote("Names kept", renameReason, true));
        }

        // Relies on _values already being built for this detail.
        if (_values.Any(v => v.FactLine is not null))
            notes.Add(new ReferenceNote("What it does",
                "The line under each value says what it does. It is shown here and not" +
                " changed here: it decides how the roster, the pay run and claims treat" +
                " every record that holds the value, past ones included."));

        if (list.ParentList is not null)
        {
            // TrimEnd('s') turns the plural parent name into the singular used in the sentence,
            // e.g. Regions gives Region.
            var parent = list.ParentList.TrimEnd('s');
            notes.Add(new ReferenceNote("Child list", "Every value belongs to one " + parent + "."));
        }

        if (list.IsProductForm)
        {
            notes.Add(new ReferenceNote("Not a list",
                "Twenty-seven columns of billing behaviour sit behind each of these — rates,"
                + " claim rules, pay codes, invoicing. This is product configuration wearing a"
                + " reference list's name, so it is read-only here: adding one from a name alone"
                + " would create a service with every billing field unset."
                + " Service types are configured in Settings, where the whole form lives."
                + (list.CanSetSuccessor
                    ? " One column is the exception, and it is below." : string.Empty)
                + (hasAssessment
                    ? " What an assessment covers, what a re-issue does, and when an"
                      + " agreement waits for the hazard assessment, are not billing, and"
                      + " are set here." : string.Empty), true));
        }

        if (hasAssessment)
        {
            // The failure variant appends the stored message and is a warning.
            notes.Add(_assessmentFailure is null
                ? new ReferenceNote("Assessments",
                    "Which support types an assessment can be started on, which life domains"
                    + " it covers, and which ratings cannot be left without an objective, are"
                    + " each service type's — set on the row. A client on two service types is"
                    + " offered the support types of both and assessed on both sets of domains"
                    + " together. How deep each domain goes — full, or overview only — is the"
                    + " support type's, chosen when the assessment is started.")
                : new ReferenceNote("Assessments",
                    "What an assessment covers for a client on each type could not be read, so"
                    + " the rows do not say it and cannot set it. " + _assessmentFailure, true));
        }

        // Only one funder note is added: the service type version, else the NASC version, else the
        // funder list's.
        if (hasAssessment)
        {
            notes.Add(new ReferenceNote("Funder",
                "A service type does not choose its funder. The funder a shift shows, in the"
                + " roster and in Variance review, is the funder of the NASC on the client's"
                + " service line, and every NASC belongs to one funder. To claim from a"
                + " different funder for a client, open the client, Services tab, Edit line,"
                + " and pick a NASC of that funder. The rate on each type comes from its"
                + " funder contract in Governance › Contracts."));
        }
        else if (list.Key == NascKey)
        {
            notes.Add(new ReferenceNote("Funder",
                "Each NASC belongs to one funder, shown under its name, and a client's"
                + " service line is funded by the funder of the NASC it names. A NASC"
                + " cannot be moved to another funder once it is added: add a NASC under"
                + " the right funder and pick it on the client's service line instead."));
        }
        else if (list.Key == "funder")
        {
            notes.Add(new ReferenceNote("Funder",
                "A funder is reached through its NASCs: a client's service line names"
                + " the NASC that funds it, and that NASC's funder is the one it is"
                + " claimed from. Which NASC belongs to which funder is shown on"
                + " NASCs."));
        }

        if (list.CanSetSuccessor)
        {
            notes.Add(new ReferenceNote("Transfers",
                "A service line is transferred by ending it and naming the line the support"
                + " moves to — and that is offered only where this list says the two types"
                + " are a pair. " + list.SuccessorLabel + " is the one column of this form the"
                + " pane writes, because until it did, a pair could only be declared by a deploy"
                + " script and a tenant could not transfer at all."));
        }

        // An unreadable list states why as a warning, last in the notes.
        if (list.Unavailable is { } why)
            notes.Add(new ReferenceNote("Missing",
                why + " Stated rather than shown as an empty list, which would read as nothing"
                + " configured yet.", true));
        _notes = notes;
    }

    /// <summary>
    /// Maps each detail value to a display value.
    /// </summary>
    private void BuildValues(ReferenceListDetailDto detail)
    {
        var editable    = detail.List.IsEditable && !detail.List.IsProductForm;
        _values         = detail.Values.Select(value =>
            {
                // Usage shows only on editable, non-product-form lists, for unretired values whose
                // count is known.
                var showUsage   = editable && !value.IsRetired && value.UsageCount.HasValue;
                var neverUsed   = showUsage && value.UsageCount == 0;
                // Retired values are marked Retired, and in-use values with usage shown and a
                // count of zero are marked Never used; all others get an empty string.
                var unusedNote  = value.IsRetired ? "Retired" : neverUsed ? "Never used" : string.Empty;
                // The usage text follows the count: 1 gives 1 record and 3 gives 3 records. It is
                // empty whenever usage is not shown.
                return new ReferenceValue(
                    value.Id,
                    value.Name,
                    value.IsRetired,
                    unusedNote,
                    value.IsRetired,
                    !showUsage ? string.Empty : value.UsageCount == 1 ? "1 record" : $"{value.UsageCount:N0} records",
                    value.Note,
                    value.UsageCount,
                    value.SuccessorId,
                    value.SuccessorName,
                    value.SuccessorUses,
                    value.Settings,
                    value.Facts,
                    value.Pinned,
                    value.CanRename);
            })
            .ToList();
    }

    /// <summary>
    /// Tenant rules depend on writability, assessments, successors, retiring, renaming and
    /// settings. Code and Standard lists get fixed pairs of rules.
    /// </summary>
    private void BuildRules(ReferenceListDto list)
    {
        var rules  = new List<string>();
        var writable = list.IsEditable && !list.IsProductForm;

        if (list.Source == "Tenant")
        {
            // The plain read-only rule applies only when nothing at all is writable from this
            // pane.
            if (!writable && !list.CanSetSuccessor && !HasAssessment(list))
                rules.Add("Read-only here. Everything below is what the list holds, not what you may change from this screen.");

            // The wording lists four changeable things when successors are allowed, and three
            // otherwise.
            if (HasAssessment(list) && !writable)
                rules.Add(list.CanSetSuccessor
                    ? "The list itself is read-only here — a type is added, renamed and retired where"
                      + " its billing fields are. Four things about a type are set from this pane: what"
                      + " it transfers into, what an assessment covers for a client on it, what a"
                      + " re-issue does to the service authorisation in force, and when an agreement"
                      + " waits for the hazard assessment."
                    : "The list itself is read-only here — a type is added, renamed and retired where"
                      + " its billing fields are. What an assessment covers for a client on it, what"
                      + " a re-issue does to the service authorisation in force, and when an"
                      + " agreement waits for the hazard assessment, are set from this pane.");

            // Each of these four rules needs loaded assessment data, so all four are left out
            // after a failed assessment read.
            if (HasAssessment(list) && _assessment is not null)
                rules.Add("Changing On re-issue applies to the next re-issue, never to service"
                          + " authorisations already superseded or refused. Bulk import never supersedes:"
                          + " a re-issue there is added from the client's profile. Every change is"
                          + " written to Admin → History.");

            if (HasAssessment(list) && _assessment is not null)
                rules.Add("Changing Hazard assessment applies to the next Publish. An agreement"
                          + " already published or signed is not touched. Every change is"
                          + " written to Admin → History.");

            if (HasAssessment(list) && _assessment is not null)
                rules.Add("A line on hold takes no shifts on its hold days, whatever Roster after"
                          + " it ends says. Direct fund holding is Optional for the hazard"
                          + " assessment until it is changed here.");

            if (HasAssessment(list) && _assessment is not null)
                rules.Add("The rate on each row is the funder contract's in force today, set in"
                          + " Governance › Contracts. A type no contract covers has no rate, so it"
                          + " is not invoiced.");

            // The successor rules are added whenever the list allows pairs, whether or not the
            // user can write them.
            if (list.CanSetSuccessor)
            {
                if (!writable && !HasAssessment(list))
                    rules.Add("Read-only here but for one column: " + list.SuccessorLabel + ". Everything"
                              + " else about a service type is changed where the rest of its form lives.");
                rules.Add("A type with no successor cannot be transferred out of at all — the exit form"
                          + " offers ending only, and that is absence rather than a picker with nothing"
                          + " in it.");
                rules.Add("Declare a pair freely; change it never. Every exit written against the pair"
                          + " reads back as “transferred to” the successor, so repointing it would"
                          + " rewrite records somebody else wrote. Retire the type and declare the"
                          + " pair on its replacement instead.");
                rules.Add("A retired type is not offered as a successor: no line could be created on"
                          + " it, so naming it would build an exit that transfers the support nowhere.");
            }


            // The retire rules apply only to writable lists that allow retiring. The Built in rule
            // is added only if some value is pinned.
            if (writable && list.CanRetire)
            {
                rules.Add("Retire, never delete. A value that records already hold cannot be"
                          + " removed — those records would go blank, and nobody could tell"
                          + " a cleared field from a deleted option.");
                rules.Add("A retired value disappears from every picker and stays on the"
                          + " records that hold it. Bring it back and it returns to the"
                          + " pickers unchanged.");
                if (_values.Any(v => v.Pinned is not null))
                    rules.Add("A value marked Built in cannot be retired: part of the app finds it by what it is"
                              + " rather than by a pick. Hover the mark to see which part.");
            }
            else if (writable)
            {
                rules.Add("Values on this list can be renamed but not retired yet.");
            }

            // NamedInHistory chooses which rename sentence appears.
            if (writable && list.RenameRefused is null)
                rules.Add(list.NamedInHistory
                    ? "Renaming changes the label in every picker, card and export. History"
                      + " entries already written keep the name they were written with, because"
                      + " they record what was done at the time."
                    : "Renaming rewrites the label everywhere it appears, including in history."
                      + " The records themselves do not change — the same people hold the same"
                      + " thing under a new name.");
            else if (writable && list.RenamesAdded)
                rules.Add("A value added here can be renamed, and the new label shows in every"
                          + " picker. The built-in values keep their names.");

            // One rule per setting, worded by whether the setting is a Colour or another kind.
            if (writable)
                foreach (var setting in list.Settings)
                    rules.Add(setting.Kind == "Colour"
                        ? "A new colour shows on every card that holds the value the next time the roster is read, past days included. Nothing else about it changes."
                        : "A new " + setting.Label.ToLowerInvariant() + " shows wherever the code is drawn, for every record that holds the value, past ones included. Nothing else about it changes.");
        }
        else if (list.Source == "Code")
        {
            rules.Add("Raldalio changes these values in an update.");
            rules.Add("If a value is wrong for your organisation, ask Raldalio support rather than"
                      + " adding a similar value to a list of your own.");
        }
        else
        {
            rules.Add("Values arrive with the standard and leave with it. A value retired upstream"
                      + " stays readable on records that hold it.");
            rules.Add("Usage is not counted here: nothing you can do on this screen depends on it.");
        }

        // Replaces the rules wholesale, so nothing from a previously open list carries over.
        _rules = rules;
    }

    /// <summary>Builds CSV content for the currently selected list. Null when nothing is open.</summary>
    public CsvExport? BuildExport()
    {
        // The training, limits and built-in panels leave _detail null, so they export nothing.
        if (_detail is null) return null;
        var list = _detail.List;
        // The optional successor and fact columns and the setting columns are decided once. Each
        // row is then built in the same order, so its cells line up with the headers.
        var pairs = list.CanSetSuccessor;
        var settings = list.Settings;
        var facts = _values.Any(v => v.FactLine is not null);
        var headers = new List<string> { "Value", "State", "Records holding it" };
        // Example: a list with successors, one Colour setting and no fact lines has headers Value,
        // State, Records holding it, its successor label, the colour label, and Note.
        if (pairs) headers.Add(list.SuccessorLabel ?? "Transfers into");
        headers.AddRange(settings.Select(s => s.Label));
        if (facts) headers.Add("What it does");
        headers.Add("Note");
        // Usage is exported only where it is shown. Colours become words through KindPalette.Word,
        // and missing cells become empty strings.
        return new CsvExport(list.Name,
            $"{_values.Count:N0} values in {list.Name} · {SourceChip(list.Source)}",
            headers.ToArray(),
            _values.Select(v => new[]
            {
                v.Name,
                v.IsRetired ? "Retired" : "In use",
                v.ShowUsage ? v.Usage : string.Empty,
            }
                .Concat(pairs ? [v.SuccessorName ?? string.Empty] : [])
                .Concat(settings.Select(s => s.Kind == "Colour" && v.SettingOf(s.Column) is { } colour
                    ? KindPalette.Word(colour)
                    : v.SettingOf(s.Column) ?? string.Empty))
                .Concat(facts ? [v.FactLine ?? string.Empty] : [])
                .Concat([v.Note ?? string.Empty])
                .ToArray())
            .ToList<IReadOnlyList<string>>());
    }

    /// <summary>
    /// Unregisters from the freshness tracker if registration happened.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
