/*
 * Whenever the trimmed name and email pair changes, this asks the server for payroll forms already
 * sent under that name or email. It shows an offer for the first one that has not been turned
 * down. OnParametersSetAsync fills _pending, and BuildRenderTree reads it, rendering nothing while
 * it is null. Accepting runs UseAsync, which fetches the sent values, maps them into a
 * PayrollFormPdf and hands it out through OnUse. Accepting and declining both record the
 * invitation in _dismissed, and the buttons are disabled through _busy while values are being
 * read.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.People;

/// <summary>The offer shown when someone's name or email matches a payroll form that has
/// already been sent. Asking first is the whole point: some people share a name, so the
/// offer can be turned down as "not the same person".</summary>
public class PayrollFormOffer : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter] public string Name { get; set; } = "";
    [Parameter] public string Email { get; set; } = "";

    /// <summary>Hands the caller a form already filled in from the values that were sent,
    /// and the invitation it came from.</summary>
    [Parameter] public EventCallback<(PayrollFormPdf Form, int InvitationId)> OnUse { get; set; }

    /// <summary>
    /// Invitation ids that were declined or used, kept for the component's lifetime, so a repeat
    /// lookup returning the same forms offers the next match instead.
    /// </summary>
    private readonly HashSet<int> _dismissed = new();
    private PendingPayrollFormDto? _pending;
    /// <summary>
    /// Starts empty so the first parameter set always asks: even blank parameters give the key "|",
    /// which differs from "".
    /// </summary>
    private string _asked = "";
    private string? _failure;
    private bool _busy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The local copy pins the click handler below to the invitation that was actually
        // rendered, even if _pending changes before the click.
        var pending = _pending;
        if (pending is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "apd-offer");
        builder.AddAttribute(2, "role", "status");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "apd-offer-t");
        builder.AddContent(5, pending.Name);
        builder.AddContent(6, " sent a payroll form");
        builder.AddContent(7, pending.SubmittedAt is DateTime submitted ? " on " + NzStamp.ToStamp(submitted, "d MMM") : "");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "apd-offer-s");
        builder.AddContent(11, pending.Why);
        builder.AddContent(12, " Start from it and what they sent is filled in for you.");
        builder.CloseElement();

        // Set only by a failed UseAsync and cleared when the next attempt starts.
        var failure = _failure;
        if (failure is not null)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "apd-offer-s");
            builder.AddAttribute(15, "role", "alert");
            builder.AddContent(16, failure);
            builder.CloseElement();
        }

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "apd-offer-a");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "dsave");
        builder.AddAttribute(22, "disabled", _busy);
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
        builder.AddContent(24, _busy ? "Reading…" : "Use their form");
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n            ");

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "dcancel");
        builder.AddAttribute(29, "disabled", _busy);
        // Declining records the id and clears _pending; the callback is bound to this component,
        // so it re-renders afterwards and the offer disappears.
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _dismissed.Add(pending.InvitationId);
            _pending = null;
        }));
        builder.AddContent(31, "Not the same person");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Recording the pair it last asked with stops later parameter sets asking the server
        // a second time for a request it has already answered.
        var ask = Name.Trim() + "|" + Email.Trim();
        // Because both values are trimmed here, changes that only add or remove surrounding spaces
        // don't trigger a new lookup.
        if (ask == _asked) return;
        // This is set before the await, so a parameter set arriving mid-request with the same pair
        // is skipped rather than asking twice.
        _asked = ask;

        try
        {
            var found = await Api.FindPendingPayrollFormsAsync(Name, Email);
            // This is null when nothing matched or every match was already dismissed, which hides
            // the offer.
            _pending = found.FirstOrDefault(f => !_dismissed.Contains(f.InvitationId));
        }
        catch (Exception)
        {
            // A failed lookup goes quiet rather than showing an error.
            _pending = null;
        }
    }

    private async Task UseAsync()
    {
        var pending = _pending;
        if (pending is null) return;

        // Blazor renders at the first await of an event handler, so both buttons show disabled and
        // the first reads "Reading…" while the values load.
        _busy = true;
        _failure = null;
        try
        {
            var values = await Api.GetPayrollFormValuesAsync(pending.InvitationId);

            // This splits at the first space into at most two parts: "Mary Jane Smith" gives
            // "Mary" and "Jane Smith". A single word leaves LastName null, and a null name leaves
            // both null.
            var parts = (values.NextOfKinName ?? "").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);

            // Residency "Other visa" is renamed "Other"; every other value is copied unchanged.
            var form = new PayrollFormPdf
            {
                IsPayrollForm = true,
                FirstName = values.FirstName,
                LastName = values.LastName,
                PreferredName = values.PreferredName,
                DateOfBirth = values.DateOfBirth,
                StreetAddress = values.Address,
                Email = values.Email,
                Mobile = values.Mobile,
                ResidencyStatus = values.Residency == "Other visa" ? "Other" : values.Residency,
                Languages = values.Languages,
                Ethnicity = values.Ethnicity,
                IrdNumber = values.IrdNumber,
                TaxCode = values.TaxCode,
                AccountNumber = values.AccountNumber,
                NextOfKin = new PayrollNextOfKin
                {
                    FirstName = parts.ElementAtOrDefault(0),
                    LastName = parts.ElementAtOrDefault(1),
                    Phone = values.NextOfKinPhone,
                },
            };

            // The offer is removed before the caller receives the form, so the same invitation
            // won't be offered again in this component.
            _dismissed.Add(pending.InvitationId);
            _pending = null;
            await OnUse.InvokeAsync((form, pending.InvitationId));
        }
        catch (Exception ex)
        {
            // API errors show their own message; any other exception gets the generic text.
            _failure = ex is ApiException a ? a.Message : "Their form could not be read. Fill in the details by hand.";
        }
        finally
        {
            // This runs on success and failure alike, so the buttons are always re-enabled.
            _busy = false;
        }
    }
}
