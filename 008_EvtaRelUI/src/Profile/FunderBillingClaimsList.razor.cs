/*
 * Lists the invoiced claims behind one funder billing line. It fetches them from the API once per
 * line id and renders one of four views: a loading note, an error with a retry, an empty-line
 * note, or a four-column table with a total. OnParametersSetAsync decides when to fetch, and
 * LoadAsync resets state and then fills either _rows or _failure. BuildRenderTree chooses its view
 * from those two fields alone. Claim rows with a positive id link to that claim on the client's
 * Funding tab.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

public class FunderBillingClaimsList : ComponentBase
{
    /// <summary>
    /// The funding line whose claims are listed. The claims are the
    /// component's own read, fetched once per line.
    /// </summary>
    [Parameter, EditorRequired] public FunderBillingLineDto Line { get; set; } = default!;
    /// <summary>
    /// Used only to build the route of each claim's Open link.
    /// </summary>
    [Parameter] public int ClientId { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null while a read is pending; an empty list means the line has no claims to show.
    /// </summary>
    private IReadOnlyList<InvoiceLineClaimDto>? _rows;
    /// <summary>
    /// Holds the user message from a failed read; the error view appears only when it is non-empty.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Id of the line last loaded; it is null until the first parameter set, so that first set
    /// always triggers a read.
    /// </summary>
    private int? _loadedFor;

    protected override async Task OnParametersSetAsync()
    {
        // The same line re-renders this component many times; only a new line
        // triggers a new read.
        if (_loadedFor == Line.Id)
        {
            return;
        }
        // Recorded before the await, so a parameter set arriving during the read sees this id and
        // does not start a second read.
        _loadedFor = Line.Id;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing both fields returns the render to the loading view, which is also what a Try
        // again click shows while the new read runs.
        _rows = null;
        _failure = null;

        // If the line says it has no claims, no read is made.
        if (!FunderBillingRules.HasClaims(Line))
        {
            // An empty list rather than null, so rendering shows the NoClaims note instead of the
            // loading text.
            _rows = Array.Empty<InvoiceLineClaimDto>();
            return;
        }
        // Captures the id being fetched; if Line changes during the await, the result or error
        // belongs to an older line and is dropped.
        var forLine = Line.Id;
        try
        {
            var rows = await Api.GetInvoiceLineClaimsAsync(forLine);
            if (forLine == Line.Id)
            {
                _rows = rows;
            }
        }
        catch (Exception failure)
        {
            if (forLine == Line.Id)
            {
                _failure = failure.ToUserMessage();
            }
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Both fields are null only between the reset in LoadAsync and the read finishing.
        if (_rows is null && _failure is null)
        {
            __builder.AddMarkupContent(0, "<span class=\"dhint\" role=\"status\">Loading the claims behind this line…</span>");
            return;
        }
        if (_failure is { Length: > 0 })
        {
            __builder.OpenElement(1, "span");
            __builder.AddAttribute(2, "class", "dbad");
            __builder.AddContent(3, "The claims behind this line did not load. ");
            __builder.AddContent(4, _failure);
            __builder.AddContent(5, " ");
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", "ilink");
            // Created with this component as receiver, so Blazor re-renders after LoadAsync
            // completes; the retry reloads the current Line without changing _loadedFor.
            __builder.AddAttribute<MouseEventArgs>(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            __builder.AddContent(10, "Try again");
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }
        if (_rows is { Count: 0 })
        {
            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "class", "dnote");
            __builder.AddContent(13, FunderBillingRules.NoClaims(Line));
            __builder.CloseElement();
            return;
        }
        if (_rows is not null)
        {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "ovs");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "ovs-list");
            __builder.AddAttribute(18, "role", "table");
            // The table's accessible name joins the claims heading with the line's run reference.
            __builder.AddAttribute(19, "aria-label", FunderBillingRules.ClaimsHead(_rows) + " behind " + Line.RunReference);
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "ovs-head");
            __builder.AddAttribute(22, "role", "row");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "role", "columnheader");
            __builder.AddContent(25, FunderBillingRules.ClaimsHead(_rows));
            __builder.AddContent(26, ", as invoiced");
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                ");
            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "ovs-total");
            // The total is the sum of every row's Amount, formatted by Money like each row's own
            // amount.
            __builder.AddContent(30, FunderBillingRules.Money(_rows.Sum(r => r.Amount)));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n            ");
            // A visual column header hidden from assistive tech; its four spans match data-cols 4
            // on every row.
            __builder.AddMarkupContent(32, "<div class=\"ovs-row ovs-cols\" role=\"row\" data-cols=\"4\" aria-hidden=\"true\"><span>Claim</span><span>Paid to</span><span>Amount</span><span></span></div>");
            foreach (var row in _rows)
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "ovs-row");
                __builder.AddAttribute(35, "role", "row");
                __builder.AddAttribute(36, "data-cols", "4");
                __builder.OpenElement(37, "span");
                __builder.AddAttribute(38, "role", "cell");
                __builder.AddAttribute(39, "class", "ovs-lt");
                __builder.OpenElement(40, "b");
                // A blank purpose falls back to "Claim"; the reference is appended after " · "
                // only when present.
                __builder.AddContent(41, string.IsNullOrEmpty(row.Purpose) ? "Claim" : row.Purpose);
                __builder.CloseElement();
                __builder.AddMarkupContent(42, "\r\n                        ");
                __builder.OpenElement(43, "span");
                __builder.AddContent(44, FunderBillingRules.Period(row.ClaimStart, row.ClaimEnd));
                __builder.AddContent(45, string.IsNullOrEmpty(row.Reference) ? "" : " · " + row.Reference);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(46, "\r\n                    ");
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "role", "cell");
                __builder.AddAttribute(49, "class", "ovs-k");
                __builder.AddContent(50, string.IsNullOrEmpty(row.PayeeName) ? "Not named" : row.PayeeName);
                __builder.CloseElement();
                __builder.AddMarkupContent(51, "\r\n                    ");
                __builder.OpenElement(52, "span");
                __builder.AddAttribute(53, "role", "cell");
                __builder.AddAttribute(54, "class", "ovs-amt");
                __builder.AddContent(55, FunderBillingRules.Money(row.Amount));
                __builder.CloseElement();
                // Only a positive ClaimId gets a link, e.g. ClientId 12 with ClaimId 305 gives
                // /people/12?tab=funding&open=view:claim:305.
                if (row.ClaimId > 0)
                {
                    __builder.OpenElement(56, "a");
                    __builder.AddAttribute(57, "role", "cell");
                    __builder.AddAttribute(58, "class", "ovs-open");
                    __builder.AddAttribute(59, "href", (string?)$"/people/{ClientId}?tab=funding&open=view:claim:{row.ClaimId}");
                    __builder.AddAttribute(60, "title", "Open the claim on the Funding tab");
                    __builder.AddMarkupContent(61, "Open ›");
                    __builder.CloseElement();
                }
                else
                {
                    // An empty cell keeps the row at four cells when there is no link.
                    __builder.AddMarkupContent(62, "<span role=\"cell\"></span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The foot sits after the list but inside the ovs wrapper, and it is rendered only
            // when ClaimsFoot returns text.
            var foot = FunderBillingRules.ClaimsFoot(Line, _rows);
            if (foot is not null)
            {
                __builder.OpenElement(63, "span");
                __builder.AddAttribute(64, "class", "ovs-k");
                __builder.AddContent(65, foot);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
