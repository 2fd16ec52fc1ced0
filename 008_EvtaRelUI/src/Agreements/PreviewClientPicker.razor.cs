/*
 * A Blazor component that draws a modal picker: a backdrop, a header with a close button, a search
 * box, a fixed sample-person choice and a list of clients fetched from the API. Each keystroke in
 * the search box stores the text and calls LoadAsync again. A call counter makes only the newest
 * answer land in the list or the error state. Choosing an entry raises OnPick with that client's
 * id, or null for the sample person. The backdrop and the close button raise OnClose.
 */
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// The search list behind the template preview's person chooser.
///
/// A template holds no person, so the preview opens on a person picked here: the made-up sample person,
/// or one of the clients on that template's service type. The list is searched on the server by the name
/// the member types.
/// </summary>
public class PreviewClientPicker : ComponentBase
{
    /// <summary>
    /// The same text serves as both the input's accessible label and its placeholder.
    /// </summary>
    private const string SearchHint = "Search the clients on this service type by name";

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Sent with the search text on every load, but only initialization and the search box trigger
    /// a load, so a later change to this value does not refetch by itself.
    /// </summary>
    [Parameter, EditorRequired] public int TemplateId { get; set; }

    /// <summary>The client the preview is showing just now, if it shows one; the flag goes to that client.</summary>
    [Parameter] public int? Current { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Receives null when the sample person is chosen and the client's id otherwise; the picker
    /// does not close itself after a pick.
    /// </summary>
    [Parameter] public EventCallback<int?> OnPick { get; set; }

    /// <summary>
    /// Stays null until the first answer arrives, and while null the list area shows the loading
    /// state.
    /// </summary>
    private List<SaPreviewChoiceDto>? _choices;
    /// <summary>
    /// Once set it is drawn in place of the list, and it stays set until a later, newer load
    /// succeeds.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Numbers each load: typing "a" then "ab" gives calls 1 and 2, and if call 1 returns after
    /// call 2 began, 1 != 2 so its answer is dropped.
    /// </summary>
    private int _asked;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        var mine = ++_asked;
        try
        {
            // A stale answer loses to a newer one, so typing a second letter cannot land the result of the first.
            var found = await Api.GetAgreementPreviewChoicesAsync(TemplateId, _search);
            if (mine != _asked) return;
            _choices = found;
            _failure = null;
        }
        catch (Exception ex)
        {
            // Stale failures are dropped too, so an old error cannot cover newer results.
            if (mine != _asked) return;
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Starts empty, so the first load asks for the unfiltered list and an empty result gets the
    /// "no client you can open" wording.
    /// </summary>
    private string _search = "";

    private Task Pick(int? clientId) => OnPick.InvokeAsync(clientId);

    private Task Close() => OnClose.InvokeAsync();

    /// <summary>
    /// Each helper uses its own fixed range of sequence numbers, so the renderer's diff matches the
    /// same elements from one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The backdrop is a closed sibling of the dialog rather than its parent, so only clicks
        // outside the dialog reach its close handler.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sa-picker-scrim");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sa-picker");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-label", "Preview for");

        BuildHead(builder);
        BuildSearch(builder);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "sa-picker-body");
        BuildSampleChoice(builder);
        builder.AddMarkupContent(50, "<div class=\"sa-group\">Clients on this service type</div>");
        BuildClientChoices(builder);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sa-picker-head");
        builder.AddMarkupContent(12,
            "<span class=\"sa-picker-titles\"><span class=\"sa-picker-title\">Preview for</span>\r\n            " +
            "<span class=\"sa-k\">The plan sections show what would print for this person if an agreement were generated today. Nothing is stored.</span></span>\r\n        ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "sa-picker-close");
        builder.AddAttribute(16, "title", "Close");
        builder.AddAttribute(17, "aria-label", "Close");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddMarkupContent(19, "✕");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "sa-picker-search");
        builder.OpenElement(22, "input");
        builder.AddAttribute(23, "class", "sa-fld");
        builder.AddAttribute(24, "aria-label", SearchHint);
        builder.AddAttribute(25, "placeholder", SearchHint);
        builder.AddAttribute(26, "value", BindConverter.FormatValue(_search));
        // Runs on every input event, not on change, so each keystroke updates the search text and
        // starts a new server search.
        builder.AddAttribute(27, "oninput", EventCallback.Factory.CreateBinder(this, async (string value) =>
        {
            _search = value;
            await LoadAsync();
        }, _search));
        // Tells the renderer that this event updates the value attribute, so the text being typed
        // is not reset from a stale render.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSampleChoice(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "class", "sa-pick");
        // Null is how the parent learns the sample person was chosen.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(null)));
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "sa-pick-head");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "sa-pick-name");
        builder.AddContent(48, "Alex Sample");
        builder.CloseElement();
        // The sample person is flagged exactly when no client id is current.
        if (Current is null)
            builder.AddMarkupContent(49, "<span class=\"sa-pick-held\">showing now</span>");
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "sa-k sa-pick-sub");
        builder.AddMarkupContent(53, "A made-up person · ");
        builder.AddContent(54, "a made-up plan with every plan section filled");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildClientChoices(RenderTreeBuilder builder)
    {
        // The checks run in order: error first, then loading, then empty, then the list.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(60);
            builder.AddComponentParameter(61, "Title", "The clients did not load");
            builder.AddComponentParameter(62, "Message", failure);
            builder.CloseComponent();
            return;
        }

        if (_choices is null)
        {
            builder.OpenComponent<DsStateLoading>(63);
            builder.AddComponentParameter(64, "Label", "Loading the clients");
            builder.CloseComponent();
            return;
        }

        if (_choices.Count == 0)
        {
            builder.OpenElement(65, "p");
            builder.AddAttribute(66, "class", "sa-empty");
            // Trimming means a search of only spaces counts as no search, so "  " gets the second
            // message.
            builder.AddContent(67, _search.Trim().Length > 0
                ? "No client on this service type matches that name."
                : "No client you can open is on a live line of this service type.");
            builder.CloseElement();
            return;
        }

        foreach (var client in _choices)
        {
            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "sa-pick");
            // Each loop pass has its own client variable, so every button passes its own client's
            // id.
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(client.ClientId)));
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "sa-pick-head");
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "sa-pick-name");
            builder.AddContent(78, client.Name);
            builder.CloseElement();
            // Comparing the nullable id to a plain id is false when Current is null, so no client
            // is flagged while the sample person is shown.
            if (Current == client.ClientId)
                builder.AddMarkupContent(79, "<span class=\"sa-pick-held\">showing now</span>");
            builder.OpenElement(80, "span");
            builder.AddAttribute(81, "class", "sa-k sa-pick-sub");
            builder.AddContent(82, client.Meta);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
