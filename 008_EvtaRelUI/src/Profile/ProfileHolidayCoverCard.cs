using System.Threading.Tasks;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The per-person flag that says whether this person's whole day must be covered on public
/// holidays, with a button to change it for those allowed to. Shows nothing when the flag could
/// not be read.
/// </summary>
public class ProfileHolidayCoverCard : ComponentBase, IDisposable
{
    private Raldalio.Application.DTOs.AppointmentCentre.ApptMustCoverDto _cover;
    private KeptLoad _kept;
    private FreshnessSource _freshnessSource;
    private string _failure;
    private bool _busy;
    private int _read;

    [Parameter] public int ClientId { get; set; }
    /// <summary>
    /// Read-freshness: the card registers once, and a refresh reloads the flag and re-renders.
    /// </summary>
    [CascadingParameter] public FreshnessTracker Freshness { get; set; }
    /// <summary>
    /// The person's first name, for the line of prose that states the consequence.
    /// </summary>
    [Parameter] public string PersonFirst { get; set; } = "";

    [Inject] private IRaldalioApiClient Api { get; set; }
    [Inject] private IServiceProvider Provider { get; set; }
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    protected override async Task OnParametersSetAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Re-read for a new person on this route rather than carrying the last one's flag.
        if (ClientId == 0 || ClientId == _read) return;
        _read = ClientId;
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        try
        {
            await Kept.RunAsync(KeptKeys.Person(ClientId) + "must-cover", () => Api.GetMustCoverAsync(ClientId),
                cover => { _cover = cover; _freshnessSource?.Loaded(); }, StateHasChanged);
        }
        // A lookup failure shows nothing rather than an error on a screen that is otherwise working.
        catch (Exception) { _cover = null; }
    }

    /// <summary>
    /// One sentence on what the flag means and, when known, who set it and when.
    /// </summary>
    private string Lede(Raldalio.Application.DTOs.AppointmentCentre.ApptMustCoverDto c) => c.MustCover
        ? "Must cover: " + PersonFirst + "'s whole day is covered on every public holiday, with as few staff as possible on time and a half." + (c.SetByName is { } by && c.SetAt is { } at ? $" Set by {by} on {at:d MMM yyyy}." : "")
        : "Not must cover: " + PersonFirst + "'s shifts on a public holiday are not planned on Roster › Public holidays.";

    private async Task ToggleAsync()
    {
        // Nothing happens without a flag already read or while a change is still in flight, so
        // double clicks send a single request.
        if (_cover is not { } c || _busy) return;
        _busy = true; _failure = null;
        try
        {
            // The request sends the opposite of the value shown, so it relies on that value being
            // current.
            var res = await Api.SetMustCoverAsync(new ApptMustCoverRequest { ClientId = ClientId, MustCover = !c.MustCover });
            // A problem the server reports is shown in the card, and the flag is left as it was,
            // with no reload.
            if (res.Problem is { } problem) { _failure = problem; return; }
            // After a successful change the flag is read again rather than flipped locally, so the
            // shown setter and time come from the server.
            await LoadAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // No flag means nothing is rendered, so a failed read hides the whole card.
        if (_cover is not { } c) return;
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "pcard");
        __builder.OpenComponent<DsCardHead>(2);
        __builder.AddComponentParameter(3, "Title", "Public holidays");
        __builder.AddAttribute(4, "Actions", (Microsoft.AspNetCore.Components.RenderFragment)(b =>
        {
            // The button is offered only when the server says this user may change the flag; the
            // text is shown to everyone.
            if (c.CanChange)
            {
                b.OpenComponent<DsButtonControl>(5);
                b.AddComponentParameter(6, "Label", c.MustCover ? "Not must cover" : "Must cover");
                // The button is also disabled while a kept load is updating, so a toggle never
                // acts on a value being replaced.
                b.AddComponentParameter(7, "Disabled", _busy || Kept.Updating);
                b.AddComponentParameter(8, "Title", c.MustCover
                    ? $"Stop treating {PersonFirst}'s day as one that must be covered on public holidays"
                    : $"Cover {PersonFirst}'s whole day on every public holiday");
                b.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, ToggleAsync));
                b.CloseComponent();
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\r\n        ");
        __builder.OpenElement(11, "p");
        __builder.AddAttribute(12, "class", "pcard-lede");
        __builder.AddContent(13, Lede(c));
        __builder.CloseElement();
        if (_failure is { } f)
        {
            __builder.OpenComponent<DsStateInlineError>(14);
            __builder.AddComponentParameter(15, "Message", f);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
