/*
 * Shows one person's agreement bar from the API's bar data, and turns its action into an
 * AgreementOpen for the parent. OnParametersSetAsync loads once per ClientId. When a
 * FreshnessTracker cascades in, it also registers a reload that the tracker can run later.
 * LoadAsync sends the fetch through KeptLoad under a per-person key and stores the result in _bar,
 * which BuildRenderTree reads. A failed load clears the bar so nothing renders, and Dispose drops
 * the tracker registration.
 */
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>
/// The agreement bar. Reads GetAgreementBarAsync and shows the bar's title, the
/// line's name and its state line, the hazard-assessment note when there is one,
/// and the action to open the line's agreement. Nothing renders when the bar is
/// not to be shown.
/// </summary>
public class AgreementBar : ComponentBase, IDisposable
{
    /// <summary>The person the bar is about.</summary>
    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>Asked to open a line's agreement.</summary>
    [Parameter] public EventCallback<AgreementOpen> OnOpen { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    private KeptLoad? _kept;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    /// <summary>
    /// Built on first use from the injected provider, so it is only made once injection has set
    /// Provider.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>The place's freshness set, for re-reading this bar when one of its facts moves; nothing is subscribed where the bar stands alone.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Made at most once per instance, told Loaded whenever KeptLoad hands over a bar, and disposed
    /// with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private AgreementBarDto? _bar;
    /// <summary>
    /// The ClientId last loaded, so a parameter pass for the same person does not fetch again.
    /// </summary>
    private int _loadedFor;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Taken into a local so the click handler opens the bar as it was rendered, even if a
        // reload later replaces _bar.
        var bar = _bar;
        if (bar is null || !bar.Show) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "agr-bar");
        builder.AddAttribute(2, "aria-label", "Service agreement");
        builder.AddAttribute(3, "data-tour", "agreement-bar");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "agr-bar-t");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "agr-bar-h");
        builder.OpenElement(8, "b");
        builder.AddContent(9, bar.Title);
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddContent(11, bar.LineName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n            ");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "agr-bar-l");
        builder.AddContent(15, bar.Line);
        builder.CloseElement();

        if (bar.HazardLine is { } hazard)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "agr-bar-hz");
            builder.AddMarkupContent(18, "<b>Hazard assessment</b>");
            builder.OpenElement(19, "span");
            builder.AddContent(20, hazard);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // An empty Act leaves the button out while the rest of the bar still shows.
        if (bar.Act.Length > 0)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "ds-btn-primary");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(bar)));
            builder.AddContent(25, bar.Act);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // The ??= keeps a single registration across parameter passes; the callback reloads, then
        // re-renders through InvokeAsync so StateHasChanged runs on the component's renderer
        // context.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        if (_loadedFor == ClientId) return;
        _loadedFor = ClientId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // The key joins the person's key with the bar's name; the third argument stores the
            // bar and signals the freshness source, the fourth re-renders.
            await Kept.RunAsync(
                KeptKeys.Person(ClientId) + "agreement-bar",
                () => Api.GetAgreementBarAsync(ClientId),
                bar => { _bar = bar; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch
        {
            // Any failure clears the bar, so the section disappears instead of keeping what an
            // earlier load showed.
            _bar = null;
        }
    }

    /// <summary>
    /// A null AgreementId asks the parent to Generate; any id asks it to open that Record.
    /// </summary>
    private Task OpenAsync(AgreementBarDto bar) => OnOpen.InvokeAsync(
        new AgreementOpen(bar.LineId, bar.AgreementId, bar.AgreementId is null ? AgreementOpenKind.Generate : AgreementOpenKind.Record));
}
