/*
 * Lets a designer pick one new section to insert into an agreement template. It draws over a scrim
 * and hands the pick to the parent as an add-section request. The kind comes either from the Kind
 * parameter or from a first screen of insertable kinds. A clause pick loads the active clause
 * library once, with a short excerpt of each clause's wording, and filters it live from the search
 * box. A plan-section pick offers a fixed, grouped list of section types. A heading pick inserts
 * at once without showing a list. The picker never closes itself: closing and picking both go back
 * through the parent's callbacks.
 */
using System.Text.Json;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// The picker a designer reaches for from inside a template.
/// </summary>
/// <remarks>
/// <para>
/// It is overlaid, not routed to: it draws over a scrim and closes through the parent when the
/// scrim or the close button is clicked.
/// </para>
/// <para>
/// Two kinds read and write different things. A clause is a reference: fixed prose held once in
/// the library and pointed at. A plan section is a snapshot, pulled from the client's plan when
/// the agreement is generated and then frozen.
/// </para>
/// </remarks>
public class AgreementInsertPicker : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>Where to place the section; null appends it after the last one.</summary>
    [Parameter] public int? BeforeSectionId { get; set; }
    /// <summary>
    /// The kind this picker commits to, when one page opens it rather than letting you choose.
    /// </summary>
    /// <remarks>
    /// Omitted, the picker offers the insertable kinds first and the designer decides. Supplied,
    /// it opens straight on that kind and the first screen is left out.
    /// </remarks>
    [Parameter] public SaSectionKind? Kind { get; set; }
    /// <summary>
    /// Raised by the scrim and the close button; the parent must take the picker away, because
    /// nothing here hides it.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised with a request that carries either ClauseId or SectionType, never both, plus the
    /// BeforeSectionId that was passed in.
    /// </summary>
    [Parameter] public EventCallback<SaAddSectionRequest> OnPick { get; set; }

    /// <summary>Clauses already pointed at by this version, dimmed rather than hidden so the designer sees the library is whole.</summary>
    [Parameter] public HashSet<int> Held { get; set; } = new();

    /// <summary>
    /// Bound to the search box on every keystroke, so each letter re-renders and recomputes
    /// Matching.
    /// </summary>
    private string _search = string.Empty;
    private List<SaClauseListDto> _clauses = new();
    /// <summary>
    /// Excerpts by clause id. A clause whose fetch failed holds an empty string, so it is neither
    /// fetched again nor shown.
    /// </summary>
    private readonly Dictionary<int, string> _prose = new();
    /// <summary>
    /// The kind chosen on the first screen, or copied from Kind; Chosen reads Kind first, so a
    /// supplied Kind wins over this.
    /// </summary>
    private SaSectionKind? _kind;
    private bool _loading;
    private string? _failure;

    private SaSectionKind? Chosen => Kind ?? _kind;
    private bool IsClause => Chosen == SaSectionKind.SectionClause;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed to their place in the source so the renderer can match
        // elements between renders. Inside loops the same numbers repeat on each pass.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sa-picker-scrim");
        // The scrim is a sibling drawn before the dialog, so a click inside the dialog does not
        // land on it.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sa-picker");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-label", "Insert a section");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sa-picker-head");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "sa-picker-titles");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "sa-picker-title");
        builder.AddContent(13, IsClause ? "Insert a clause" : "Insert a plan section");
        builder.CloseElement();
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "sa-k");
        builder.AddContent(16, IsClause
            ? "Fixed prose, held once in the library and pointed at. Editing it later changes every template holding it."
            : "Content pulled out of the client's plan when the agreement is generated, then frozen.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "sa-picker-close");
        builder.AddAttribute(20, "title", "Close");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(22, "✕");
        builder.CloseElement();
        builder.CloseElement();

        // With no kind yet, only the kind buttons show; no search box or list is drawn.
        if (Chosen is null)
        {
            RenderKinds(builder);
        }
        else
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sa-picker-search");
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "class", "sa-fld");
            builder.AddAttribute(27, "placeholder", IsClause ? "Search the library — name, category or wording" : "Search the plan sections");
            builder.AddAttribute(28, "value", BindConverter.FormatValue(_search));
            builder.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
            // Marks value as updated by the oninput binder, so a re-render does not overwrite what
            // the designer is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "sa-picker-body");
            // Only a clause load sets _loading or _failure, which is why these messages speak of
            // the clause library.
            if (_loading)
            {
                builder.OpenComponent<DsStateLoading>(32);
                builder.AddComponentParameter(33, "Label", "Loading the clause library");
                builder.CloseComponent();
            }
            else if (_failure is { } failure)
            {
                builder.OpenComponent<DsStateInlineError>(34);
                builder.AddComponentParameter(35, "Title", "The clause library did not load");
                builder.AddComponentParameter(36, "Message", failure);
                builder.CloseComponent();
            }
            else if (IsClause)
            {
                RenderClauses(builder);
            }
            else
            {
                RenderPlanSections(builder);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderKinds(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "sa-picker-kinds");
        foreach (var (kind, label, note) in TemplateRules.InsertableKinds)
        {
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "sa-picker-kind");
            builder.AddAttribute(105, "title", note);
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(kind)));
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "sa-picker-kind-label");
            builder.AddContent(109, label);
            builder.CloseElement();
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "sa-k");
            builder.AddContent(112, note);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderClauses(RenderTreeBuilder builder)
    {
        // An empty list has two causes: a search that matched nothing, or a library with no active
        // clause at all.
        if (Matching.Count == 0)
        {
            builder.OpenElement(200, "p");
            builder.AddAttribute(201, "class", "sa-empty");
            builder.AddContent(202, _search.Length > 0
                ? "No clause in the library matches that."
                : "The library has no active clause to insert. Writing one is the Clause library tab's own act.");
            builder.CloseElement();
            return;
        }

        // Groups keep the order in which their first clause appears in the list from the API.
        foreach (var group in Matching.GroupBy(c => c.Category))
        {
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "sa-group");
            builder.AddContent(205, group.Key);
            builder.AddContent(206, " ");
            builder.OpenElement(207, "span");
            builder.AddAttribute(208, "class", "sa-k");
            builder.AddContent(209, group.Count());
            builder.CloseElement();
            builder.CloseElement();

            foreach (var clause in group)
            {
                // Held clauses are only marked through data-held and a different title; their
                // button still raises PickClause.
                var held = Held.Contains(clause.Id);
                builder.OpenElement(210, "button");
                builder.AddAttribute(211, "type", "button");
                builder.AddAttribute(212, "class", "sa-pick");
                builder.AddAttribute(213, "data-held", held ? "1" : "0");
                builder.AddAttribute(214, "title", held ? "This template already holds this clause" : "Insert " + clause.Name);
                builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickClause(clause.Id)));
                builder.OpenElement(216, "span");
                builder.AddAttribute(217, "class", "sa-pick-head");
                builder.OpenElement(218, "span");
                builder.AddAttribute(219, "class", "sa-pick-name");
                builder.AddContent(220, clause.Name);
                builder.CloseElement();
                if (held)
                {
                    builder.OpenElement(221, "span");
                    builder.AddAttribute(222, "class", "sa-pick-held");
                    builder.AddContent(223, "already in this template");
                    builder.CloseElement();
                }
                builder.OpenElement(224, "span");
                builder.AddAttribute(225, "class", "sa-k sa-pick-sub");
                builder.AddContent(226, clause.Subtitle);
                builder.CloseElement();
                builder.CloseElement();
                // A clause that has no excerpt yet, or whose fetch failed, shows only its name and
                // subtitle.
                if (_prose.TryGetValue(clause.Id, out var prose) && !string.IsNullOrEmpty(prose))
                {
                    builder.OpenElement(227, "span");
                    builder.AddAttribute(228, "class", "sa-pick-prose");
                    builder.AddContent(229, prose);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
    }

    private void RenderPlanSections(RenderTreeBuilder builder)
    {
        // Plan sections need no load, so this list draws at once from the fixed PlanKinds table.
        foreach (var group in PlanKinds)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "sa-group");
            builder.AddContent(302, group.Key);
            builder.CloseElement();

            foreach (var type in group)
            {
                builder.OpenElement(303, "button");
                builder.AddAttribute(304, "type", "button");
                builder.AddAttribute(305, "class", "sa-pick");
                builder.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPlan(type)));
                builder.OpenElement(307, "span");
                builder.AddAttribute(308, "class", "sa-pick-head");
                builder.OpenElement(309, "span");
                builder.AddAttribute(310, "class", "sa-pick-name");
                builder.AddContent(311, TemplateRules.PlanSectionLabel(type));
                builder.CloseElement();
                builder.OpenElement(312, "span");
                builder.AddAttribute(313, "class", "sa-k sa-pick-sub");
                builder.AddContent(314, TemplateRules.SnapshotNote(type));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// Takes Kind only while no kind is set, so a kind chosen on the first screen is not reset by
    /// later parameter updates.
    /// </summary>
    protected override void OnParametersSet() => _kind ??= Kind;

    /// <summary>
    /// Runs each time the parent sets parameters. The load guard in LoadIfClauseAsync keeps repeat
    /// calls from fetching the library again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A heading has nothing to pick from, so choosing it inserts one at once.
        if (Chosen == SaSectionKind.PartHeader) await PickPlan(SaSectionType.PartHeader);
        else await LoadIfClauseAsync();
    }

    private async Task ChooseAsync(SaSectionKind kind)
    {
        // The kind is set before loading so that IsClause, and with it the guard and the render,
        // see the new choice.
        _kind = kind;
        if (kind == SaSectionKind.PartHeader) await PickPlan(SaSectionType.PartHeader);
        else await LoadIfClauseAsync();
    }

    private async Task LoadIfClauseAsync()
    {
        // Skips the fetch when the kind is not a clause, the library is already held, or a load is
        // running. A library that came back empty is fetched again on the next call.
        if (!IsClause || _clauses.Count > 0 || _loading) return;
        await LoadClausesAsync();
    }

    private async Task LoadClausesAsync()
    {
        // The loading flag is raised and drawn before the first await, so the loading state shows
        // while the calls run.
        _loading = true;
        _failure = null;
        StateHasChanged();
        try
        {
            // Abandoned clauses are dropped here, so the list, the search and the empty message
            // all count only active clauses.
            _clauses = (await Api.GetAgreementClausesAsync()).Where(c => !c.IsAbandoned).ToList();
            // Enough of the wording to judge a clause by, fetched ahead of the search box so that it
            // is already there when the first letter goes in.
            foreach (var c in _clauses) await LoadProseAsync(c.Id);
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally
        {
            // Runs on success and on failure alike, so the loading state always clears and the
            // result or the error is drawn.
            _loading = false;
            StateHasChanged();
        }
    }

    private async Task LoadProseAsync(int clauseId)
    {
        if (_prose.ContainsKey(clauseId)) return;
        try
        {
            // Any failure here is caught for this clause alone and stored as an empty excerpt, so
            // one bad clause does not fail the whole library.
            var clause = await Api.GetAgreementClauseAsync(clauseId);
            var text = Raldalio.Core.Clauses.ClauseRules.StripHtml(clause?.Display);
            // Excerpts are capped at 220 characters. A 300-character text keeps its first 220,
            // loses trailing spaces and gains "…"; a 150-character text is kept whole.
            _prose[clauseId] = text.Length > 220 ? text[..220].TrimEnd() + "…" : text;
        }
        catch { _prose[clauseId] = string.Empty; }
    }

    /// <summary>
    /// Matches name, category and wording, since nobody remembers which of the three the clause is under.
    /// </summary>
    private List<SaClauseListDto> Matching
    {
        get
        {
            // An empty search returns the held list itself, not a copy.
            if (_search.Length == 0) return _clauses;
            // Only leading and trailing spaces are trimmed. A search of spaces alone becomes an
            // empty needle, which every clause contains, so all clauses match.
            var needle = _search.Trim();
            return _clauses.Where(c =>
                    c.Name.Contains(needle, StringComparison.OrdinalIgnoreCase)
                    || c.Category.Contains(needle, StringComparison.OrdinalIgnoreCase)
                    || (_prose.TryGetValue(c.Id, out var p) && p.Contains(needle, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }

    /// <summary>
    /// A new array is built and grouped on each read. Groups come out in first-appearance order:
    /// Structure 3, Narrative 2, By life domain 7, Flat 7, Money 2, making 21 types in all.
    /// </summary>
    private static IEnumerable<IGrouping<string, SaSectionType>> PlanKinds => new[]
    {
        ("Structure", SaSectionType.GoalPortion),
        ("Structure", SaSectionType.SimpleGoals),
        ("Structure", SaSectionType.SubGoals),
        ("Narrative", SaSectionType.UserFields),
        ("Narrative", SaSectionType.FullNarrative),
        ("By life domain", SaSectionType.DomainGroupedPortions),
        ("By life domain", SaSectionType.DomainGroupedGoals),
        ("By life domain", SaSectionType.DomainGroupedSubGoals),
        ("By life domain", SaSectionType.DomainAreaOfNeed),
        ("By life domain", SaSectionType.DomainAppointments),
        ("By life domain", SaSectionType.DomainCareProviders),
        ("By life domain", SaSectionType.DomainTechniques),
        ("Flat, across every domain", SaSectionType.SingleStepGoals),
        ("Flat, across every domain", SaSectionType.AllSubGoals),
        ("Flat, across every domain", SaSectionType.AllTechniques),
        ("Flat, across every domain", SaSectionType.TechniqueSummary),
        ("Flat, across every domain", SaSectionType.AllNotesMostRecent),
        ("Flat, across every domain", SaSectionType.AllNotesChronological),
        ("Flat, across every domain", SaSectionType.AllDocuments),
        ("Money", SaSectionType.PersonalBudget),
        ("Money", SaSectionType.BillingRate),
    }.GroupBy(x => x.Item1, x => x.Item2);

    /// <summary>
    /// Inserting a clause sends only its id; the clause's wording stays in the library and is
    /// pointed at.
    /// </summary>
    private Task PickClause(int clauseId) => OnPick.InvokeAsync(new SaAddSectionRequest
    {
        BeforeSectionId = BeforeSectionId,
        ClauseId = clauseId,
    });

    /// <summary>
    /// The section type travels as its integer value, not as its name.
    /// </summary>
    private Task PickPlan(SaSectionType type) => OnPick.InvokeAsync(new SaAddSectionRequest
    {
        BeforeSectionId = BeforeSectionId,
        SectionType = (int)type,
    });

    private Task Close() => OnClose.InvokeAsync();
}
