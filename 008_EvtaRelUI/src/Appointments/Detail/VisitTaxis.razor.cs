/*
 * Renders a visit's taxi bookings when Detail.Taxis holds at least one. Each taxi gets a block of
 * label and value rows, an optional note, and a Call button when it has a company phone. TaxiRules
 * formats the time, return leg, account label and return booking number. CallAsync uses an
 * optional IContactLauncher to dial. If nothing dials the number, it stores a message in _note,
 * which the next render shows once below all the taxis.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Profile;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The visit's taxis: pick-up time and whose it is, from, to, the return
/// leg, the company and the booking numbers, the company's phone and the
/// booking's note. Rendered only when the visit has at least one taxi.
/// "Call" opens the number in the device's calling app; when none opens
/// it, the number is shown instead.
/// </summary>
public partial class VisitTaxis : ComponentBase
{
    /// <summary>The visit or group.</summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    /// <summary>
    /// Result of the last call attempt: null after a successful call, or text giving the number
    /// after a failed one. Only CallAsync sets it, and it is shared by every taxi in the section.
    /// </summary>
    private string? _note;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Both the Taxis object and its inner list must be non-null, and the list must be
        // non-empty. Otherwise nothing renders, not even the heading or the footer text.
        if (Detail.Taxis is { } taxis and { Taxis: not null and { Count: > 0 } })
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            // The heading is singular for exactly one taxi and plural for two or more.
            __builder.AddContent(4, taxis.Taxis.Count == 1 ? "Taxi" : "Taxis");
            __builder.CloseElement();

            foreach (var fixture in taxis.Taxis)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "avd-rows");
                __builder.OpenElement(7, "span");
                __builder.AddContent(8, "Pick-up");
                __builder.OpenElement(9, "b");
                // An owner is appended only when Whose has at least one character. Null and empty
                // both show only the time, but whitespace still counts as an owner.
                __builder.AddContent(10,
                    fixture.Whose is { Length: > 0 } whose
                        ? TaxiRules.Time(fixture.PickupAt) + " · " + whose
                        : TaxiRules.Time(fixture.PickupAt));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n                ");
                __builder.OpenElement(12, "span");
                __builder.AddContent(13, "From");
                __builder.OpenElement(14, "b");
                __builder.AddContent(15, fixture.PickupFrom);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\r\n                ");
                __builder.OpenElement(17, "span");
                __builder.AddContent(18, "To");
                __builder.OpenElement(19, "b");
                __builder.AddContent(20, fixture.GoingTo);
                __builder.CloseElement();
                __builder.CloseElement();

                // The return row appears only for return bookings. TaxiRules.ReturnLine still gets
                // IsReturn, which is always true here, along with the return pick-up and the
                // cancelled part.
                if (fixture.IsReturn)
                {
                    __builder.OpenElement(21, "span");
                    __builder.AddContent(22, "Return");
                    __builder.OpenElement(23, "b");
                    __builder.AddContent(24,
                        TaxiRules.ReturnLine(fixture.IsReturn,
                            fixture.ReturnPickup, fixture.CancelledPart));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.OpenElement(25, "span");
                __builder.AddContent(26, "Company");
                __builder.OpenElement(27, "b");
                // Company name and account reference are combined by TaxiRules.AccountLabel, and
                // this row is always shown.
                __builder.AddContent(28, TaxiRules.AccountLabel(fixture.CompanyName, fixture.AccountReference));
                __builder.CloseElement();
                __builder.CloseElement();

                // Null, empty or whitespace booking numbers leave out the whole row, label
                // included.
                if (!string.IsNullOrWhiteSpace(fixture.BookingNumber))
                {
                    __builder.OpenElement(29, "span");
                    __builder.AddContent(30, "Booking number");
                    __builder.OpenElement(31, "b");
                    __builder.AddContent(32, fixture.BookingNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // The return booking row depends on TaxiRules.ReturnNumber returning non-null for
                // this IsReturn and number, not on the raw field.
                if (TaxiRules.ReturnNumber(fixture.IsReturn,
                        fixture.ReturnBookingNumber) is { } returnNumber)
                {
                    __builder.OpenElement(33, "span");
                    __builder.AddContent(34, "Return booking number");
                    __builder.OpenElement(35, "b");
                    __builder.AddContent(36, returnNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(fixture.CompanyPhone))
                {
                    __builder.OpenElement(37, "span");
                    __builder.AddContent(38, "Phone");
                    __builder.OpenElement(39, "b");
                    __builder.AddContent(40, fixture.CompanyPhone);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // This closes the rows block, so the note and the Call button sit below it,
                // outside the label and value grid.
                __builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(fixture.Note))
                {
                    __builder.OpenElement(41, "span");
                    __builder.AddAttribute(42, "class", "avd-k");
                    __builder.AddContent(43, fixture.Note);
                    __builder.CloseElement();
                }

                // The same whitespace test as the phone row, so a Call button appears exactly when
                // a phone number is shown.
                if (!string.IsNullOrWhiteSpace(fixture.CompanyPhone))
                {
                    __builder.OpenElement(44, "div");
                    __builder.AddAttribute(45, "class", "avd-acts");
                    __builder.OpenElement(46, "button");
                    __builder.AddAttribute(47, "type", "button");
                    __builder.AddAttribute(48, "class", "dcancel");
                    __builder.AddAttribute(49, "title", "Call " + fixture.CompanyName + ", " + fixture.CompanyPhone);
                    // The lambda captures this fixture, so each button dials its own taxi's phone
                    // even though all of them share one _note.
                    __builder.AddAttribute(50, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => CallAsync(fixture.CompanyPhone)));
                    __builder.AddContent(51, "Call " + fixture.CompanyName);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }

            // A single status line for the whole section. A failed call on any taxi shows here,
            // after the last taxi, and role="status" lets assistive technology announce it.
            if (_note is { } note)
            {
                __builder.OpenElement(52, "span");
                __builder.AddAttribute(53, "class", "avd-k");
                __builder.AddAttribute(54, "role", "status");
                __builder.AddContent(55, note);
                __builder.CloseElement();
            }

            __builder.AddMarkupContent(56, "<span class=\"avd-k\">A taxi is booked, changed and cancelled on the client's Taxis tab.</span>");
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Opens the number in the device's phone app. When no app opened it,
    /// the number is shown instead, so it can still be dialled by hand.
    /// </summary>
    private async Task CallAsync(string number)
    {
        // GetService returns null when no IContactLauncher is registered, and that case is treated
        // as a failed call, not an error.
        var launcher = Services.GetService<IContactLauncher>();
        // The && short-circuits, so without a launcher nothing is awaited and called is false. A
        // launcher returning false also counts as a failed call.
        var called = launcher is not null && await launcher.CallAsync(number);
        // A successful call clears any earlier message. A failure replaces it with one that
        // includes the number so it can be dialled by hand.
        _note = called ? null : "No calling app on this computer. The number is " + number + ".";
    }

    /// <summary>
    /// The provider is injected instead of the launcher itself, so a missing registration does not
    /// make injection fail.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
}
