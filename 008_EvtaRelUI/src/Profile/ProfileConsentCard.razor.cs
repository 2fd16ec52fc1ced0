/*
 * Shows a person's consents in a card, grouped by consent kind, and fetches them from the API when
 * the client id or revision changes or when the cascaded freshness tracker asks for a refresh.
 * OnParametersSetAsync and RefreshForPillAsync both go through LoadAsync. LoadAsync hands the
 * fetch to KeptLoad under a per-person key and leaves either the list in _consents or a message in
 * _failure. BuildRenderTree reads those two fields to pick an error state with a retry button, a
 * loading line or the grouped list, and Row renders each consent. A result or failure that arrives
 * after ClientId has changed is dropped.
 */
using Raldalio.Application.DTOs.Consents;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Core.Entities.Tenant.Consents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Client;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Patient Profile → Consent. Every consent the person has on file, under a heading for each kind, in
/// the order of <see cref="ConsentRules.Kinds"/>, each heading counting the consents that still stand.
///
/// Only <see cref="Ctx"/>.CanEdit shows the add button; each row opens its own consent.
/// </summary>
public class ProfileConsentCard : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter] public string PersonFirst { get; set; } = string.Empty;
    [Parameter] public int Revision { get; set; }
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Created on first use from the injected provider, then reused for the rest of this
    /// component's life.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    private KeptLoad? _kept;
    /// <summary>
    /// Handle from the cascaded tracker. It is created at most once and disposed in Dispose, and it
    /// stays null when no tracker is cascaded.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private ClientConsentsDto? _consents;
    private string? _failure;
    /// <summary>
    /// The client and revision of the last load started. For example, ClientId 7 with Revision 2
    /// again skips the fetch, while Revision 3 reloads.
    /// </summary>
    private (int Client, int Revision)? _loadedFor;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Counts across all kinds. It is 0 while loading and after a failure, because _consents is
        // then null.
        var standing = _consents is null ? 0 : ConsentRules.Standing(_consents.Consents);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard");

        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Consent");
        // A count of zero is passed as null rather than 0, and the same holds for each group head
        // below.
        builder.AddComponentParameter(4, "Count", standing > 0 ? standing : (int?)null);
        builder.AddComponentParameter(5, "Hint", "What " + PersonFirst + " has agreed to, and who must not be told");
        builder.AddComponentParameter(6, "Actions", (RenderFragment)(actions =>
        {
            // The add button waits for a successful load, so editors do not see it while loading
            // or in the error state.
            if (Ctx.CanEdit && _consents is not null)
            {
                actions.OpenElement(7, "button");
                actions.AddAttribute(8, "class", "padd");
                actions.AddAttribute(9, "type", "button");
                actions.AddAttribute(10, "aria-label", "Add a consent for " + PersonFirst);
                actions.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit.Invoke("addconsent")));
                actions.OpenComponent<DsStrokeIcon>(12);
                actions.AddComponentParameter(13, "Kind", "plus");
                actions.AddComponentParameter(14, "Size", "14px");
                actions.CloseComponent();
                actions.AddMarkupContent(15, "<span>Add</span>");
                actions.CloseElement();
            }
        }));
        builder.CloseComponent();

        // The error state is checked first, then loading, then the list. A failed load also clears
        // _consents, so an old list never shows beside an error.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(16);
            builder.AddComponentParameter(17, "Title", "The consents did not load");
            builder.AddComponentParameter(18, "Message", failure);
            builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(20, "button");
                content.AddAttribute(21, "class", "pctl");
                content.AddAttribute(22, "type", "button");
                // Retry calls LoadAsync directly, which clears _failure first. _loadedFor is
                // unchanged, so the same client and revision reload only through this button or a
                // freshness refresh.
                content.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(24, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_consents is null)
        {
            builder.AddMarkupContent(25, "<span class=\"pempty pempty-c\">Loading the consents…</span>");
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "ct3");
            // Every kind gets a group in the order of Kinds, even with no rows. The same sequence
            // numbers repeat on each pass, which Blazor allows inside a loop.
            foreach (var kind in ConsentRules.Kinds)
            {
                var rows = ConsentRules.Of(_consents.Consents, kind);
                var kindStanding = ConsentRules.Standing(rows);

                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "pgroup");
                builder.OpenComponent<DsCardHead>(30);
                builder.AddComponentParameter(31, "Title", ConsentRules.KindLabel(kind));
                builder.AddComponentParameter(32, "Size", "section");
                builder.AddComponentParameter(33, "Level", 3);
                builder.AddComponentParameter(34, "Count", kindStanding > 0 ? kindStanding : (int?)null);
                builder.CloseComponent();

                foreach (var row in rows)
                {
                    builder.AddContent(35, Row(row));
                }

                if (rows.Count == 0)
                {
                    builder.AddMarkupContent(36, "<span class=\"pempty\">None recorded</span>");
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registers with the first tracker seen. ??= stops later parameter sets from registering
        // again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        if (_loadedFor is { } done && done.Client == ClientId && done.Revision == Revision)
        {
            return;
        }

        // Recorded before the await, so a second parameter set with the same values during the
        // fetch returns early instead of starting another one.
        _loadedFor = (ClientId, Revision);
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker starts this outside Blazor's own event handling, so the re-render goes
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        // Captured so the callbacks can tell whether the component switched to another client
        // while the fetch was in flight.
        var clientId = ClientId;
        try
        {
            await Kept.RunAsync(KeptKeys.Person(ClientId) + "consents",
                                () => Api.GetClientConsentsAsync(ClientId),
                                cached =>
                                {
                                    // Drops a result for a client no longer shown. For example, a
                                    // load started for client 7 that finishes after ClientId
                                    // became 9 changes nothing.
                                    if (clientId != ClientId)
                                    {
                                        return;
                                    }
                                    _consents = cached;
                                    // Tells the tracker that data arrived and passes the list to
                                    // the profile context. ConsentsLoaded may be unset.
                                    _freshnessSource?.Loaded();
                                    Ctx.ConsentsLoaded?.Invoke(_consents);
                                },
                                StateHasChanged);
        }
        catch (Exception ex)
        {
            // The same guard for failures, so an error from a previous client does not replace the
            // current card.
            if (clientId != ClientId)
            {
                return;
            }
            // The stale reading goes too.
            _consents = null;
            // The exception is turned into text for DsStateInlineError, and the card keeps no
            // partial data.
            _failure = ex.ToUserMessage();
        }
    }

    private RenderFragment Row(ClientConsentDto row) => __builder2 =>
    {
        // Only a mandatory consent that is not accepted and not withdrawn carries the error edge;
        // every other row rests plain.
        __builder2.OpenElement(37, "div");
        __builder2.AddAttribute(38, "class", "prow prow-top");
        // Blazor leaves out an attribute whose value is null, so ordinary rows carry no data-edge
        // attribute at all.
        __builder2.AddAttribute(39, "data-edge", row.Kind == ConsentKind.MandatoryUnaccepted && !row.WithdrawnOn.HasValue ? "error" : null);

        __builder2.OpenElement(40, "span");
        __builder2.AddAttribute(41, "class", "prow-text");

        __builder2.OpenElement(42, "span");
        __builder2.AddAttribute(43, "class", "prow-meta");
        __builder2.OpenElement(44, "span");
        __builder2.AddContent(45, ConsentRules.Meta(row));
        __builder2.CloseElement();
        // The badge span is added only when WithdrawnBadge returns a value.
        if (ConsentRules.WithdrawnBadge(row) is { } withdrawnBadge)
        {
            __builder2.OpenElement(46, "span");
            __builder2.AddAttribute(47, "class", "pbadge");
            __builder2.AddContent(48, withdrawnBadge);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.AddMarkupContent(49, " ");

        __builder2.OpenElement(50, "span");
        __builder2.AddAttribute(51, "class", "prow-val");
        __builder2.AddContent(52, ConsentRules.Title(row));
        __builder2.CloseElement();
        // Notes that are null, empty or only whitespace are skipped. Other notes are shown
        // trimmed.
        if (!string.IsNullOrWhiteSpace(row.Note))
        {
            __builder2.OpenElement(53, "span");
            __builder2.AddAttribute(54, "class", "prow-gloss");
            __builder2.AddContent(55, row.Note.Trim());
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.AddMarkupContent(56, " ");

        __builder2.OpenElement(57, "span");
        __builder2.AddAttribute(58, "class", "prow-acts");
        __builder2.OpenComponent<ProfilePencil>(59);
        // The scope carries this row's id, for example "consent:42", so each pencil opens its own
        // consent.
        __builder2.AddComponentParameter(60, "Scope", $"consent:{row.Id}");
        __builder2.AddComponentParameter(61, "Title", "Open this consent");
        __builder2.AddComponentParameter(62, "Square", true);
        __builder2.CloseComponent();
        __builder2.CloseElement();

        __builder2.CloseElement();
    };
}
