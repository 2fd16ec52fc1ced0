/*
 * Shows the client's not-to-be-sent rules in one card: a head with a count of current rules, an
 * Add button when the profile context keeps this list, and then an error with a retry, a loading
 * line, an empty note or one row per rule. The list is fetched through a KeptLoad keyed on the
 * client id. A fetch runs once for each distinct ClientId and Revision pair, and again whenever
 * the cascaded FreshnessTracker calls back. Each result KeptLoad delivers is stored, marks the
 * freshness source loaded and is handed to the context's NotToBeSentLoaded callback.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The "Not to be sent" card on a client record: the carers this person must never be rostered to,
/// with the reason each is there.
/// </summary>
public class ProfileNotToBeSentCard : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter] public string PersonFirst { get; set; } = string.Empty;
    /// <summary>
    /// Changing Revision while ClientId stays the same forces a refetch, because
    /// OnParametersSetAsync compares the pair and not the id alone.
    /// </summary>
    [Parameter] public int Revision { get; set; }
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// Created from the injected provider on first use and kept in _kept, declared further down,
    /// for the rest of the component's life.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Drops the freshness registration, which holds a delegate bound to this card; when no tracker
    /// was cascaded, there is nothing to release.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private FreshnessSource? _freshnessSource;
    private NotToBeSentListDto? _list;
    private string? _failure;
    /// <summary>
    /// The (ClientId, Revision) pair the last load was started for; it is null until the first
    /// parameter pass.
    /// </summary>
    private (int Id, int Rev)? _loadedFor;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "pcard");

        __builder.OpenComponent<DsCardHead>(2);
        __builder.AddComponentParameter(3, "Title", "Not to be sent");
        // Only current rules are counted. The count is left off before the list loads and when no
        // rule is current: a null or zero count becomes null, since null > 0 is false.
        int? current = _list is null ? null : NotToBeSentRules.Current(_list.Rules);
        __builder.AddComponentParameter(4, "Count", current > 0 ? current : null);
        __builder.AddComponentParameter(5, "Hint", NotToBeSentRules.Hint(PersonFirst));
        __builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            // The Add button needs a loaded list, so it is hidden while loading and after a
            // failure, which clears _list.
            if (Ctx.KeepsNotToBeSent && _list is not null)
            {
                actions.OpenElement(7, "button");
                actions.AddAttribute(8, "class", "padd");
                actions.AddAttribute(9, "type", "button");
                actions.AddAttribute(10, "aria-label", "Add a staff member who must not be sent to " + PersonFirst);
                actions.AddAttribute<MouseEventArgs>(11, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addnottobesent")));
                actions.OpenComponent<DsStrokeIcon>(12);
                actions.AddComponentParameter(13, "Kind", "plus");
                actions.AddComponentParameter(14, "Size", "14px");
                actions.CloseComponent();
                actions.AddMarkupContent(15, "<span>Add</span>");
                actions.CloseElement();
            }
        }));
        __builder.CloseComponent();

        // The failure branch is checked first, so an error replaces the list instead of appearing
        // beside it.
        if (_failure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(16);
            __builder.AddComponentParameter(17, "Title", "The list did not load");
            __builder.AddComponentParameter(18, "Message", failure);
            __builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(20, "button");
                content.AddAttribute(21, "class", "pctl");
                content.AddAttribute(22, "type", "button");
                content.AddAttribute<MouseEventArgs>(23, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(24, "Try again");
                content.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_list is null)
        {
            __builder.AddMarkupContent(25, "<span class=\"pempty pempty-c\">Loading the list…</span>");
        }
        else if (_list.Rules.Count == 0)
        {
            __builder.AddMarkupContent(26, "<span class=\"pempty\">None recorded</span>");
        }
        else
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "stack");
            // Rows follow the order NotToBeSentRules.Ordered gives, not the order the API returned
            // them in.
            foreach (var rule in NotToBeSentRules.Ordered(_list.Rules))
            {
                __builder.AddContent(29, Row(rule));
            }
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registers at most once; if no tracker is cascaded, the field stays null and a later pass
        // tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // The pair is stored before the load runs, so a failed load is not retried by a later pass
        // with the same pair; only Try again or a freshness refresh runs it again.
        if (_loadedFor is { } were && _loadedFor == (ClientId, Revision)) return;
        _loadedFor = (ClientId, Revision);

        await LoadAsync();
    }

    /// <summary>
    /// The refetch that advances this card's stamp.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // The tracker calls this outside Blazor's lifecycle, so the repaint goes through
        // InvokeAsync to run on the renderer's dispatcher.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private KeptLoad? _kept;

    private async Task LoadAsync()
    {
        // Clearing the old message first lets a retry that succeeds fall through to the list
        // branch.
        _failure = null;
        try
        {
            // The key is the client's person key plus this card's suffix, and StateHasChanged is
            // passed to KeptLoad as its repaint callback.
            await Kept.RunAsync(
                KeptKeys.Person(ClientId) + "not-to-be-sent",
                () => Api.GetNotToBeSentAsync(ClientId),
                list =>
                {
                    _list = list;
                    _freshnessSource?.Loaded();
                    Ctx.NotToBeSentLoaded?.Invoke(_list);
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // Clearing the list also removes the count and the Add button until a later load
            // succeeds.
            _list = null;
            _failure = ex.ToUserMessage();
        }
    }

    private RenderFragment Row(NotToBeSentRuleDto row) => __builder =>
    {
        __builder.OpenElement(30, "div");
        __builder.AddAttribute(31, "class", "prow prow-top");
        // Only current rules get the error edge; for the others the null value leaves the
        // attribute off.
        __builder.AddAttribute(32, "data-edge", row.IsCurrent ? "error" : null);

        __builder.OpenElement(33, "span");
        __builder.AddAttribute(34, "class", "prow-glyph");
        __builder.OpenComponent<DsStrokeIcon>(35);
        __builder.AddComponentParameter(36, "Kind", "person");
        __builder.AddComponentParameter(37, "Size", "14px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\r\n            ");

        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "prow-text");
        __builder.OpenElement(41, "span");
        __builder.AddAttribute(42, "class", "prow-meta");
        __builder.OpenElement(43, "span");
        __builder.AddContent(44, NotToBeSentRules.Meta(row));
        __builder.CloseElement();
        // The badge span is written only when EndedBadge returns text for the row.
        if (NotToBeSentRules.EndedBadge(row) is { } badge)
        {
            __builder.OpenElement(45, "span");
            __builder.AddAttribute(46, "class", "pbadge");
            __builder.AddContent(47, badge);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(48, "\r\n                ");
        __builder.OpenElement(49, "span");
        __builder.AddAttribute(50, "class", "prow-val");
        __builder.AddContent(51, row.WorkerName);
        __builder.CloseElement();
        __builder.AddMarkupContent(52, "\r\n                ");
        __builder.OpenElement(53, "span");
        __builder.AddAttribute(54, "class", "prow-gloss");
        __builder.AddContent(55, NotToBeSentRules.Reason(row));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(56, "\r\n            ");

        __builder.OpenElement(57, "span");
        __builder.AddAttribute(58, "class", "prow-acts");
        __builder.OpenComponent<ProfilePencil>(59);
        // The scope carries the rule id, so each row's pencil opens that row's own rule.
        __builder.AddComponentParameter(60, "Scope", $"view:nottobesent:{row.Id}");
        __builder.AddComponentParameter(61, "Title", $"Open the rule for {row.WorkerName}");
        __builder.AddComponentParameter(62, "Square", true);
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.CloseElement();
    };
}
