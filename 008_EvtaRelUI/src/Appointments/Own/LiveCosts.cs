/*
 * Adapts roster pointers and card actions for a provider's own staff, and shows that staff's week
 * of work in money. OwnRosterAsks works without state: it redirects slides that point at the
 * member's own shifts and works out which edits a card allows. OwnCostView is a Blazor component
 * that reads one week (and, for an owner, this client's invoices) through the API client. It reads
 * again when the client, the anchor day or Version changes, and through a reload it registers with
 * a cascading freshness tracker. A sequence counter lets only the latest read update the view. It
 * renders the week if one is held, otherwise a failure note, otherwise a loading state.
 */
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// Booking or changing a shift of the member's own, for one client.
/// </summary>
public sealed record OwnBookSlide(int ClientId, int? ShiftId = null,
    DateTime? Start = null, DateTime? End = null) : RosterSlide;

/// <summary>
/// An own invoice, opened by its id.
/// </summary>
public sealed record OwnInvoiceSlide(int InvoiceId) : RosterSlide;

/// <summary>
/// One own invoice together with its PDF file.
/// </summary>
public sealed record OwnInvoiceClaim(OwnInvoiceDto Invoice,
    string FileName, byte[] Pdf);

/// <summary>
/// What a provider's own staff are permitted, in the terms of the
/// roster they are working on.
/// </summary>
public static class OwnRosterAsks
{
    /// <summary>
    /// Folds a pointer at the member's own shift into a slide they may
    /// open. A visit on their own shift opens that shift (only to cancel
    /// when it was opened to cancel). A change to their own shift, or a
    /// new booking when they may create one, opens their own booking.
    /// Anything else stays as it is.
    /// </summary>
    public static RosterSlide Slide(RosterSlide slide, ApptOwnRosterDto? own,
        bool ownCreates) => slide switch
    {
        VisitSlide visit when visit.OpenOn == VisitStart.Cancel
            && OwnRosterRules.OwnShiftId(visit.Key) is { } cancelled
            => new OwnShiftSlide(cancelled, AskCancel: true),
        VisitSlide visit when OwnRosterRules.OwnShiftId(visit.Key) is { } shift
            => new OwnShiftSlide(shift),
        BookSlide { Seed: { Key: { } changed, Copy: false } }
            when OwnRosterRules.OwnShiftId(changed) is { } billing && own != null
            => new OwnBookSlide(own.ClientId, ShiftId: billing),
        BookSlide { Seed: { } seed } when ownCreates && own != null && seed.Key == null
            && !seed.Supervision && seed.FromResidentKey == null
            => new OwnBookSlide(own.ClientId, Start: seed.Start, End: seed.End),
        _ => slide
    };

    /// <summary>
    /// What a card may be asked about as its own; null when the key is
    /// not one of the member's own. Held work is given as the reason.
    /// </summary>
    public static ApptActsDto? Acts(string? key, ApptShiftCardDto? card, bool books)
    {
        // A key that is not the member's own gets null, which is not the same as an empty set of
        // acts.
        if (!OwnRosterRules.IsOwnKey(key))
            return null;
        // When books is false, own is null, so an own key still gets acts, just empty ones with
        // neither Edit nor Cancel.
        var own = books ? card?.Own : null;
        // The empty result applies only when the shift can't be changed and nothing is held. A
        // held shift goes on even if CanChange is false, so its hold can be given as the reason.
        if (own is not { CanChange: true } && own?.Held is null)
            return new ApptActsDto();
        // own can't be null here, because the guard above only lets through a non-null own with
        // CanChange true or Held set. When nothing is held, why is null and Edit and Cancel carry
        // no reason.
        var why = own!.Held;
        return new ApptActsDto
        {
            Edit = new ApptActDto { Why = why },
            Cancel = new ApptActDto { Why = why }
        };
    }
}

/// <summary>
/// A week of the member's own staff's work in money: each contractor's
/// hours and cost, the funding lines, and, for the owner, the invoices
/// waiting.
/// </summary>
public class OwnCostView : ComponentBase, IDisposable
{
    /// <summary>
    /// Both reads go through this client, which is supplied by injection.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>The day the week is read from.</summary>
    [Parameter] public DateTime Anchor { get; set; }

    /// <summary>Whether the invoices waiting are read and shown too.</summary>
    [Parameter] public bool Owner { get; set; }

    /// <summary>Bumps when the week may have changed, so the read answers again.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>An invoice picked to read or correct (its id).</summary>
    [Parameter] public EventCallback<int> OnInvoice { get; set; }

    /// <summary>
    /// Cascaded by an ancestor and possibly absent. Without it no reload is registered, and the
    /// view changes only through its parameters.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// "N" formats the Guid as plain hex digits. Six of them after the prefix give each instance
    /// its own heading ids, so each aria-labelledby points at its own h3 when several views share a
    /// page.
    /// </summary>
    private readonly string _id = "ocv" + Guid.NewGuid().ToString("N")[..6];
    /// <summary>
    /// The (client, day, version) of the last read started, or null before the first one.
    /// OnParametersSetAsync compares against it to skip reads it doesn't need.
    /// </summary>
    private (int Member, DateTime Day, int Version)? _readFor;
    private FreshnessSource? _freshnessSource;
    private OwnRosterWeekDto? _week;
    private List<OwnInvoiceDto>? _invoices;
    private string? _failure;
    /// <summary>
    /// Raised by every load. A load whose number is no longer current discards what it read.
    /// </summary>
    private int _seq;

    /// <summary>
    /// Drops the reload registered with the tracker, so it no longer calls into a disposed
    /// component.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers once. If Freshness was null on an earlier pass, a later pass can still
        // register. The reload runs outside the parameter cycle, so it asks for a render through
        // InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Anchor.Date drops the time. Anchors of 09:00 and 17:00 on the same day with the same
        // Version match, so nothing is read again.
        var read = (ClientId, Anchor.Date, Version);
        if (read == _readFor)
            return;
        // Recorded before awaiting, so a repeat parameter pass with the same values during the
        // read doesn't start a second one.
        _readFor = read;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Example: load 1 takes 1, then a version bump starts load 2, which takes 2. When load 1
        // finishes later, _seq is 2 and load 1 drops its results.
        var sequence = ++_seq;
        try
        {
            var w = await Api.GetOwnRosterWeekAsync(ClientId, Anchor.Date);
            List<OwnInvoiceDto>? invoices = null;
            // Invoices come back for every client and are narrowed to this one here.
            if (Owner)
                invoices = (await Api.GetOwnInvoicesAsync()).Where(i => i.ClientId == ClientId).ToList();
            // Checked only after both awaits, so a stale read never replaces a week or invoice
            // list from a newer one.
            if (sequence != _seq) return;
            _week = w;
            _invoices = invoices;
            // A null week with no exception clears the old week and sets a message, so the failure
            // note is what renders.
            _failure = w == null ? "The week could not be read." : null;
            // Reports a finished read to the freshness source. Stale and failed reads never get
            // here.
            _freshnessSource?.Loaded();
        }
        catch (Exception e) { if (sequence == _seq) _failure = e.ToUserMessage(); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "own-pane");
        // A held week wins over a failure. The catch keeps _week, so an exception after an earlier
        // good read leaves that week on screen and the message unseen.
        if (_week is { } week)
        {
            BuildWeek(builder, week);
        }
        else if (_failure is { } failure)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "dnote");
            builder.AddAttribute(4, "data-tone", "bad");
            builder.AddAttribute(5, "role", "alert");
            builder.AddContent(6, failure);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<DsStateLoading>(7);
            builder.AddComponentParameter(8, "Label", "Loading the week");
            builder.CloseComponent();
        }
        // The invoice list follows whichever of the three states rendered, and only for an owner
        // with at least one invoice for this client.
        if (Owner && _invoices is { Count: > 0 } invoices)
            BuildInvoices(builder, invoices);
        builder.CloseElement();
    }

    private void BuildWeek(RenderTreeBuilder builder, OwnRosterWeekDto week)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "aria-labelledby", _id + "-wk");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "id", _id + "-wk");
        // The id matches the section's aria-labelledby above, which names the section by its
        // period heading.
        builder.AddContent(4, OwnRosterWords.Period(week.From, week.To));
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n");
        builder.OpenElement(6, "ul");
        builder.AddAttribute(7, "class", "own-list");
        foreach (var c in week.Contractors)
        {
            builder.OpenElement(8, "li");
            builder.AddAttribute(9, "class", "own-row");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "own-row-n");
            builder.AddContent(12, c.Name);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "own-row-v");
            builder.AddContent(16, OwnRosterWords.Hours(c.Hours));
            builder.AddMarkupContent(17, " · ");
            builder.AddContent(18, OwnRosterWords.Money(c.Cost));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(19, "li");
        builder.AddAttribute(20, "class", "own-row");
        // A totals row for the whole week, after one row per contractor.
        builder.AddMarkupContent(21, "<b class=\"own-row-n\">This week</b>\n");
        builder.OpenElement(22, "b");
        builder.AddAttribute(23, "class", "own-row-v");
        builder.AddContent(24, OwnRosterWords.Hours(week.Hours));
        builder.AddMarkupContent(25, " · ");
        builder.AddContent(26, OwnRosterWords.Money(week.Cost));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // The warning sits inside the week section, which closes just after it.
        if (!week.WithinFunding)
            builder.AddMarkupContent(27, "<p class=\"dnote\" data-tone=\"warn\" role=\"note\">This week costs more than the funding allows a week.</p>");
        builder.CloseElement();

        // With no funding lines the whole Funding section is left out. The week section is already
        // closed, so returning here leaves the markup balanced.
        if (week.Lines.Count == 0)
            return;
        builder.OpenElement(28, "section");
        builder.AddAttribute(29, "aria-labelledby", _id + "-fu");
        builder.OpenElement(30, "h3");
        builder.AddAttribute(31, "id", _id + "-fu");
        builder.AddContent(32, "Funding");
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n");
        builder.OpenElement(34, "ul");
        builder.AddAttribute(35, "class", "own-list");
        foreach (var l in week.Lines)
        {
            builder.OpenElement(36, "li");
            builder.AddAttribute(37, "class", "own-row");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "own-row-n");
            builder.AddContent(40, l.Name);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n");
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "own-row-v");
            builder.AddContent(44, FundingText(l));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A weekly figure comes first, then the amount left, then a fixed note. For example, with
    /// PerWeek null and Left 120, the text is Money(120) followed by " left".
    /// </summary>
    private static string FundingText(OwnLineChoiceDto line) =>
        line.PerWeek is { } w ? "about " + OwnRosterWords.Money(w) + " a week"
        : line.Left is { } left ? OwnRosterWords.Money(left) + " left"
        : "No service authorisation in force";

    private void BuildInvoices(RenderTreeBuilder builder, List<OwnInvoiceDto> invoices)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "aria-labelledby", _id + "-in");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "id", _id + "-in");
        builder.AddContent(4, "Invoices waiting");
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n");
        builder.OpenElement(6, "ul");
        builder.AddAttribute(7, "class", "own-list");
        foreach (var i in invoices)
        {
            builder.OpenElement(8, "li");
            builder.AddAttribute(9, "class", "own-row");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "dlink own-row-n");
            // C# gives each foreach pass a fresh i, so each button passes its own invoice's id to
            // OnInvoice.
            builder.AddAttribute(13, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnInvoice.InvokeAsync(i.Id)));
            builder.AddContent(14, i.Number);
            builder.AddMarkupContent(15, " · ");
            builder.AddContent(16, i.ContractorName);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "abk-tag");
            // Both the tone attribute and the stage label are derived from the invoice by
            // OwnRosterWords.
            builder.AddAttribute(20, "data-t", OwnRosterWords.StateTone(i));
            builder.AddContent(21, OwnRosterWords.Stage(i));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
