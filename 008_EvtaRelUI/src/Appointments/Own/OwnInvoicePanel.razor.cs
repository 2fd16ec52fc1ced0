using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Appointments.Own;

public partial class OwnInvoicePanel : ComponentBase, IDisposable
{
    /// <summary>Whether it is shown to the client, who approves it or sends it back, rather than to the contractor who sent it.</summary>
    [Parameter] public bool AsClient { get; set; } = true;
    /// <summary>Whether the page lets this person add a claim.</summary>
    [Parameter] public bool MayAddClaim { get; set; } = true;
    /// <summary>The invoice to show; null while closed.</summary>
    [Parameter] public OwnInvoiceSlide? Request { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>Tells the page behind that the invoice was approved or sent back.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    ///     Opens the editor for a claim on an approved invoice, given the invoice and its PDF.
    /// </summary>
    [Parameter] public EventCallback<OwnInvoiceClaim> OnAddClaim { get; set; }

    /// <summary>Set when the account has been read and found unable to add claims.</summary>
    private bool _noClaims;

    /// <summary>May the claim actually be offered - the person may make one, and the page may open the editor.</summary>
    private bool MayClaim => MayAddClaim && !_noClaims;
    /// <summary>The request last seen, so a new one is read only once.</summary>
    private OwnInvoiceSlide? _for;
    /// <summary>The open panel, where the focus goes when it opens.</summary>
    private ElementReference _panel;
    /// <summary>Whether it is open, for the focus.</summary>
    private bool _wasOpen;
    /// <summary>Whether something is being sent to the server, so more cannot go out on top of it.</summary>
    private bool _busy;
    /// <summary>Whether the person is saying what is wrong rather than approving.</summary>
    private bool _returning;
    /// <summary>The invoice as the server gave it back, which is both what is read and what is saved.</summary>
    private OwnInvoiceDto? _invoice;
    /// <summary>What went wrong, in the words the status bar would show.</summary>
    private string? _failure;
    /// <summary>What is wrong, as this person wrote it.</summary>
    private string? _reason;
    /// <summary>The registration, kept for the closing.</summary>
    private IDisposable? _tracked;

    /// <summary>
    /// Reports unsaved work only while a non-blank send-back reason is typed in an open panel.
    /// Approving leaves nothing to lose.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(() => IsOpen && _returning && !string.IsNullOrWhiteSpace(_reason) ? "Send back an invoice" : null,
        Lifetime?.Closed ?? default);
    public void Dispose()
    {
        _tracked?.Dispose();
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// A per-instance prefix so the aria-labelledby ids stay unique when more than one panel is on
    /// the page.
    /// </summary>
    private readonly string _id = "oip" + Guid.NewGuid().ToString("N")[..6];
    /// <summary>Moved on whenever a read under way is to be thrown out.</summary>
    private int _seq;

    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // The request is compared by reference, so re-renders that pass the same object do not
        // read again; only a new request object resets the panel.
        if (Request == _for)
        {
            return;
        }
        _for = Request;
        // Moving the sequence on makes any read still under way for the previous request drop its
        // result when it returns.
        _seq++;
        if (Request is null)
        {
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            return;
        }
        // Everything shown for the previous invoice is cleared first, so no earlier reason,
        // failure or busy state carries over to this one.
        _invoice = null;
        _failure = null;
        _busy = false;
        _returning = false;
        _reason = null;
        // Registered only once and kept across requests; it is let go only when the panel closes
        // (Request is null).
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await ReadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await ReadAsync();
    }

    /// <summary>Reads the one open, and only if it is still the one open by then.</summary>
    private async Task ReadAsync()
    {
        if (Request is not { } request) return;
        var seq = _seq;
        // Asked only for a client when the page gave no claim editor. If the question fails,
        // _noClaims keeps its earlier value.
        if (AsClient && !OnAddClaim.HasDelegate)
        {
            await ReadMayClaimAsync();
        }
        try
        {
            var invoice = await Api.GetOwnInvoiceAsync(request.InvoiceId);
            // A newer request, approval or send-back has moved the sequence on, so this answer is
            // stale and must not replace what is shown.
            if (seq != _seq) return;
            _invoice = invoice;
            _failure = invoice is null ? "That invoice is not one you can see." : null;
            // Only a successful read counts as loaded. A failed one leaves the previous loaded
            // state as it was.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (seq == _seq) _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    ///     Asks whether the account may add claims, since the page has not said. If the answer cannot
    ///     be had, what was known before stays.
    /// </summary>
    private async Task ReadMayClaimAsync()
    {
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            _noClaims = !permissions.IsAdministrator
                && !permissions.HasPermission("SERVICE_CLAIMS_MANAGE")
                && !permissions.HasPermission("SERVICE_CLAIMS_ADD");
        }
        catch (Exception)
        {
            // Not known; what was known stays.
        }
    }

    /// <summary>Says the hours are right, which locks the shifts on it in the same operation.</summary>
    private async Task ApproveAsync() => await ActAsync(() => Api.ApproveOwnInvoiceAsync(_invoice!.Id));

    /// <summary>Says what is wrong, which puts the shifts on it back for changing and tells the contractor.</summary>
    private async Task ReturnAsync() => await ActAsync(() => Api.ReturnOwnInvoiceAsync(_invoice!.Id, _reason!.Trim()));

    /// <summary>Sends the change and keeps what comes back, or says what went wrong.</summary>
    private async Task ActAsync(Func<Task<OwnInvoiceDto>> act)
    {
        if (_invoice is null || _busy) return;
        _busy = true;
        _failure = null;
        // Moves the sequence on so that a refresh read already under way cannot overwrite the
        // invoice this change returns.
        _seq++;
        try
        {
            _invoice = await act();
            _returning = false;
            // The page is told only after the server accepted the change. On failure nothing is
            // reported beyond _failure.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Cleared in finally so a failed send does not leave the panel locked and unclosable.
            _busy = false;
        }
    }

    /// <summary>Opens the invoice as it was sent, as a PDF.</summary>
    private async Task PdfAsync()
    {
        if (_invoice is null || _busy)
        {
            return;
        }
        try
        {
            // A null PDF opens nothing and shows no message. This differs from AddClaimAsync,
            // which reports it.
            if (await Api.GetOwnInvoicePdfAsync(_invoice.Id) is { } pdf)
            {
                await Files.OpenAsync(pdf.FileName, "application/pdf", pdf.Bytes);
            }
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    ///     Fetches the invoice's PDF and hands it with the invoice to the page, which opens the claim
    ///     editor. The panel itself stays open.
    /// </summary>
    private async Task AddClaimAsync()
    {
        if (_invoice is null || _busy)
        {
            return;
        }
        _busy = true;
        _failure = null;
        try
        {
            (byte[] content, string fileName) pdf;
            if (await Api.GetOwnInvoicePdfAsync(_invoice.Id) is { } made)
            {
                pdf = made;
            }
            else
            {
                // Returning inside try still runs finally, so _busy is cleared.
                _failure = "The invoice's PDF could not be made, so the claim was not opened.";
                return;
            }
            // The invoice and PDF are handed over together, so the editor gets the same invoice
            // the PDF was made from.
            await OnAddClaim.InvokeAsync(new OwnInvoiceClaim(_invoice, pdf.fileName, pdf.content));
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Shuts it, unless something is being sent, which the close will not take mid-way.</summary>
    private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>
    /// Escape goes through CloseAsync, so it is ignored while something is being sent, just like
    /// the close button.
    /// </summary>
    private Task KeydownAsync(KeyboardEventArgs e) => e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

    private bool IsOpen => Request is not null;

    /// <summary>The dialog's name, for screen readers.</summary>
    private string Title => "Invoice" + (_invoice is { } s ? " " + s.Number : "");

    /// <summary>
    ///     Ends the tracking of unsaved work when the window closes.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [Inject] private IFileOpener Files { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var open = IsOpen;
        // Focus moves only on the change from closed to open, not on every render. Errors are
        // ignored, since the element may not be focusable yet.
        if (open && !_wasOpen)
        {
            try
            {
                await _panel.FocusAsync(preventScroll: true);
            }
            catch
            {
            }
        }
        _wasOpen = open;
    }
}
