/*
 * Renders the billing card of a booking drawer. It shows a header summary and, when the booking
 * has more than one client, a control to choose between sharing the time and setting it by hand,
 * plus a time-split editor. Staff time, claimed and pay totals follow. Every figure is derived on
 * each render from Booking and the optional Check and Settings, and slices come from
 * DrawerSplit.Current. Each edit writes into Booking through DrawerSplit and then invokes
 * OnChanged so the parent can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Drawer;

public class BookBilling : ComponentBase
{
    /// <summary>
    /// The keys "share" and "each" must match the Value chosen in BuildRenderTree and the test in
    /// the ValueChanged handler.
    /// </summary>
    static readonly DsSegment.Option[] SplitOptions = new[]
    {
        new DsSegment.Option("share", "Share the time"), new DsSegment.Option("each", "Set each")
    };

    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = default!;
    [Parameter] public ApptBookCheckDto? Check { get; set; }
    [Parameter] public ApptSettingsDto? Settings { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public bool Billable { get; set; } = true;
    [Parameter] public bool Paid { get; set; } = true;

    /// <summary>
    /// Falls back to 15 minutes when Settings is null or its step is zero or negative.
    /// </summary>
    private int Step => Settings is { DurationStepMinutes: > 0 } s ? s.DurationStepMinutes : 15;
    /// <summary>
    /// Falls back to Step, so with no Settings the minimum per client is 15 minutes.
    /// </summary>
    private int Least => Settings is { GroupMinMinutesPerClient: > 0 } s ? s.GroupMinMinutesPerClient : Step;
    /// <summary>
    /// Clamps to 0 when End precedes Start, and truncates to whole minutes, so 90.5 minutes gives
    /// 90.
    /// </summary>
    private int Span => System.Math.Max(0, (int)(Booking.End - Booking.Start).TotalMinutes);
    /// <summary>
    /// A hand-written split with a single client counts as shared, so the "each" mode only exists
    /// for two or more clients.
    /// </summary>
    private bool ByHand => Booking.BillingSplit == ApptBillingSplit.HandWritten && Booking.Clients.Count > 1;
    /// <summary>
    /// Staff with the Buddy role are not counted as billed; Pay recounts the same way.
    /// </summary>
    private int Billed => Booking.Staff.Count(s => s.Role != Raldalio.Core.Roster.BookingRole.Buddy);

    /// <summary>
    /// Recomputed on every access, because the property has no cache.
    /// </summary>
    private IReadOnlyList<int> Slices => DrawerSplit.Current(Booking, Check, Span, Step, Least);

    /// <summary>
    /// For two slices of 30 and 60 minutes, the text reads "Time split " followed by Figure(0.5)
    /// and Figure(1) joined by " · " and then " h".
    /// </summary>
    private string Summary =>
        Booking.Clients.Count <= 1
            ? Billed + " staff claimed · " + Booking.Clients.Count + (Booking.Clients.Count == 1 ? " client" : " clients")
            : "Time split " + string.Join(" · ", Slices.Select(m => BookingRules.Figure(m / 60d))) + " h";

    private string Pay
    {
        get
        {
            if (!Paid) return "Not paid";
            var n = Booking.Staff.Count(s => s.Role != Raldalio.Core.Roster.BookingRole.Buddy);
            // Pay covers the whole Span per staff member, not per slice. With 2 non-buddy staff
            // and 60 minutes it reads "2 staff members paid Length(60) each".
            return n == 0 ? "–" : n + (n == 1 ? " staff member" : " staff members") + " paid " + BookingRules.Length(Span) + " each";
        }
    }

    /// <summary>
    /// Yields "A client" when Check is null or has no entry for this client.
    /// </summary>
    private string Name(int id) => Check?.Clients.FirstOrDefault(c => c.ClientId == id)?.Name ?? "A client";

    private string Line(ApptBookClientDto c)
    {
        // Returns null when the booking is not billable or Check has no entry for the client. The
        // booking's own ServiceLineId wins over the check's, and "Choose a line" appears when no
        // listed line matches.
        if (!Billable) return null;
        var option = Check?.Clients.FirstOrDefault(x => x.ClientId == c.ClientId);
        int? id = c.ServiceLineId ?? option?.ServiceLineId;
        return option?.Lines.FirstOrDefault(l => l.Id == id)?.Name ?? (option is null ? null : "Choose a line");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "abk-cd");
        builder.AddAttribute(2, "aria-labelledby", "abk-bill");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "abk-cdh");
        builder.AddMarkupContent(5, "<h3 class=\"abk-cdt\" id=\"abk-bill\">Billing</h3>");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "abk-cds");
        builder.AddContent(8, Summary);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "abk-cdb");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "abk-gf");

        if (Booking.Clients.Count > 1)
        {
            // Read once so the segment handler's mode and DsTimeSplit see a single computed list.
            var slices = Slices;

            builder.OpenComponent<DsSegment>(14);
            builder.AddComponentParameter(15, "Options", (IReadOnlyList<DsSegment.Option>)SplitOptions);
            builder.AddComponentParameter(16, "Value", ByHand ? "each" : "share");
            builder.AddComponentParameter(17, "ValueChanged",
                EventCallback.Factory.Create<string>(this, v => v == "each" ? SetEachAsync() : ShareAsync()));
            builder.AddComponentParameter(18, "Fill", true);
            builder.AddComponentParameter(19, "AriaLabel", "How the time is split");
            builder.CloseComponent();

            if (ByHand)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "abk-k");
                builder.AddContent(22, "Split of " + BookingRules.Length(Span) + " between " + Booking.Clients.Count + " clients · drag the handles, " + Step + " min steps");
                builder.CloseElement();
            }

            builder.OpenComponent<DsTimeSplit>(23);
            builder.AddComponentParameter(24, "Parts",
                (IReadOnlyList<DsTimeSplit.Part>)Booking.Clients.Select(c => new DsTimeSplit.Part(Name(c.ClientId), Line(c))).ToList());
            builder.AddComponentParameter(25, "Slices", slices);
            builder.AddComponentParameter(26, "SlicesChanged",
                EventCallback.Factory.Create<IReadOnlyList<int>>(this, SetSlicesAsync));
            // Handles can be dragged only in hand-written mode.
            builder.AddComponentParameter(27, "Dial", ByHand);
            builder.AddComponentParameter(28, "Step", Step);
            builder.AddComponentParameter(29, "Least", Least);
            builder.AddComponentParameter(30, "Label", "Split of the shift time");
            builder.AddComponentParameter(31, "Amount", new Func<int, string>(m =>
                BookingRules.Length(m) + (Billed > 1 && Billable ? " × " + Billed + " = " + BookingRules.Length(m * Billed) : "")));
            builder.CloseComponent();
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "abk-pc");
        builder.AddMarkupContent(34, "<span class=\"abk-k\">Staff time</span>");
        builder.OpenElement(35, "b");
        builder.AddContent(36, Billed + " × " + BookingRules.Length(Span) + " = " + BookingRules.Length(Span * Billed));
        builder.CloseElement();
        builder.AddMarkupContent(38, "<span class=\"abk-k\">Claimed</span>");
        builder.OpenElement(39, "b");
        builder.AddContent(40, Billable
            ? BookingRules.Length(Span * Billed) + " across " + Booking.Clients.Count + (Booking.Clients.Count == 1 ? " client" : " clients")
            : "Not claimed");
        builder.CloseElement();
        builder.AddMarkupContent(42, "<span class=\"abk-k\">Pay</span>");
        builder.OpenElement(43, "b");
        builder.AddContent(44, Pay);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task ShareAsync()
    {
        // Skipping when already shared avoids a needless OnChanged.
        if (!ByHand) return;
        DrawerSplit.Share(Booking);
        await OnChanged.InvokeAsync();
    }

    private async Task SetEachAsync()
    {
        if (ByHand) return;
        // Freezes the currently shown slices into Booking, so switching to "each" keeps the
        // visible split.
        DrawerSplit.Write(Booking, Slices);
        await OnChanged.InvokeAsync();
    }

    private async Task SetSlicesAsync(IReadOnlyList<int> next)
    {
        // Unlike the mode switches this has no guard; every change from DsTimeSplit is written and
        // reported.
        DrawerSplit.Write(Booking, next);
        await OnChanged.InvokeAsync();
    }
}
