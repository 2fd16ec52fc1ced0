/*
 * Renders a fund card. It always shows a head, then a notice with the revealed reference and an
 * alert with the last problem when they exist. Below those it shows either a loading state or one
 * tile for each entry from ResidentialCentreRules.FundTiles. The head's buttons come from
 * RenderActions, which runs again on every render, so their labels and disabled state follow
 * _reference and _busy. RevealAsync either fetches the reference or clears it. After a successful
 * fetch it tells the parent through OnRevealed and starts HideLaterAsync. That timer shares the
 * _hide token source with Dispose and with the Hide click, so any of the three can stop it.
 */
using Raldalio.Client;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The house fund card: the fund's figures as tiles and the actions open to someone who may decide.
///
/// <para>
/// The bank reference is never in the hydrated DTO. It is fetched from the server on request,
/// which records the reveal in the house history, and it is hidden again after a minute.
/// </para>
/// </summary>
public class HouseFundCard : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The house whose fund this is.</summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;

    /// <summary>The hydrated fund; <c>null</c> while it loads.</summary>
    [Parameter] public HouseFundDto? Fund { get; set; }

    /// <summary>Asks the parent screen to open a flow — <c>"fund.in"</c> or <c>"fund.setup"</c>.</summary>
    [Parameter] public EventCallback<string> OnFlow { get; set; }

    /// <summary>Fires after a reveal lands.</summary>
    [Parameter] public EventCallback OnRevealed { get; set; }

    /// <summary>
    /// The reference currently on screen. Non-null means it is shown, and it turns the reveal
    /// button's label into "Hide".
    /// </summary>
    private string? _reference;
    /// <summary>
    /// Message for the error alert. It is cleared at the start of every reveal or hide click.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True only while the reveal request is pending. It disables the reveal button so a second
    /// request cannot start meanwhile.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Cancels the pending one-minute hide. It is replaced on each reveal.
    /// </summary>
    private CancellationTokenSource? _hide;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rs-card rs-fundcard");

        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "House fund");
        // While Fund is still null, the hint falls back to the fund name carried on the house
        // itself.
        builder.AddComponentParameter(4, "Hint", Fund?.Name ?? House.Fund.Name);
        builder.AddComponentParameter(5, "Class", "rs-fundcard-h");
        // RenderActions uses sequence numbers 7 to 22, and this method resumes at 23 after the
        // head.
        builder.AddAttribute(6, "Actions", (RenderFragment)RenderActions);
        builder.CloseComponent();

        // The notice appears only between a successful reveal and the next hide, whether that hide
        // comes from the click or the timer.
        if (_reference is { } reference)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "rs-hold");
            builder.AddAttribute(25, "data-tone", "info");
            builder.AddAttribute(26, "role", "status");
            builder.AddContent(27, "Bank reference ");
            builder.OpenElement(28, "b");
            builder.AddAttribute(29, "class", "rs-mono");
            builder.AddContent(30, reference);
            builder.CloseElement();
            builder.AddContent(31, ". The reveal is in the house history.");
            builder.CloseElement();
        }

        if (_problem is { } problem)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "rs-hold");
            builder.AddAttribute(34, "data-tone", "error");
            builder.AddAttribute(35, "role", "alert");
            builder.AddContent(36, problem);
            builder.CloseElement();
        }

        if (Fund is null)
        {
            builder.OpenComponent<DsStateLoading>(37);
            builder.AddComponentParameter(38, "Label", "Loading the fund");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "rs-tiles");
            // Each tile renders its label, a whitespace text node, then the value and an optional
            // sub-line that both carry the tile's tone.
            foreach (var tile in ResidentialCentreRules.FundTiles(Fund))
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "rs-tile");

                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "rs-k");
                builder.AddContent(45, tile.Label);
                builder.CloseElement();

                builder.AddMarkupContent(46, "\n");

                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "rs-tv");
                builder.AddAttribute(49, "data-tone", tile.Tone);
                builder.AddContent(50, tile.Value);
                builder.CloseElement();

                // An empty Sub leaves out the third span entirely rather than rendering an empty
                // one.
                if (tile.Sub.Length > 0)
                {
                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "rs-k");
                    builder.AddAttribute(53, "data-tone", tile.Tone);
                    builder.AddContent(54, tile.Sub);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>The card head's links: only someone who may decide on the fund sees them.</summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        var fund = Fund;
        // The head gets no buttons at all while the fund loads or when the viewer cannot decide.
        if (fund is null || !fund.CanDecide)
        {
            return;
        }

        // A single button both reveals and hides, and it is shown only when the fund has a
        // reference to fetch.
        if (fund.HasBankReference)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "rs-link");
            builder.AddAttribute(10, "disabled", _busy);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RevealAsync));
            builder.AddContent(12, _reference is null ? "Reveal bank reference" : "Hide");
            builder.CloseElement();
        }

        // Money in needs a fund that exists and is switched on. The set-up link below is always
        // offered to someone who can decide.
        if (fund.Exists && fund.On)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "rs-link");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFlow.InvokeAsync("fund.in")));
            builder.AddMarkupContent(17, "Money in or adjustment ›");
            builder.CloseElement();
        }

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "rs-link");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFlow.InvokeAsync("fund.setup")));
        builder.AddMarkupContent(22, "Fund set-up ›");
        builder.CloseElement();
    }

    /// <summary>
    /// Cancelling makes HideLaterAsync return early, so it never clears state or re-renders after
    /// disposal.
    /// </summary>
    public void Dispose() => _hide?.Cancel();

    private async Task RevealAsync()
    {
        _problem = null;
        // A click while the reference is shown acts as Hide: it cancels the timer, clears the
        // reference and makes no API call.
        if (_reference is not null)
        {
            _hide?.Cancel();
            _reference = null;
            return;
        }

        _busy = true;
        try
        {
            var revealed = await Api.RevealHouseFundReferenceAsync(House.Id);
            // A null response and a null Reference are both treated as nothing to show.
            _reference = revealed?.Reference;
            if (_reference is null)
            {
                _problem = "There is no bank reference to show.";
                return;
            }

            // HideLaterAsync is deliberately not awaited. That lets the click finish and render
            // the reference at once while the minute runs on.
            await OnRevealed.InvokeAsync();
            _ = HideLaterAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>Shown briefly, then hidden again after a minute.</summary>
    private async Task HideLaterAsync()
    {
        // Cancels any earlier timer first, so only the newest reveal's timer can clear the
        // reference.
        _hide?.Cancel();
        _hide = new CancellationTokenSource();
        // If Hide or Dispose cancels the timer, the method returns without touching _reference.
        try { await Task.Delay(TimeSpan.FromMinutes(1), _hide.Token); }
        catch (TaskCanceledException) { return; }

        _reference = null;
        // Runs after the delay, outside any event handler, so the re-render goes through the
        // component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }
}
