using System.Text;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding.Workflows;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The central panel on the contractors screen. The head names the contractor,
/// says what kind of contractor it is, and offers the edits the lead allows.
/// The record's fields are shown once, in sections: for the provider, the bank
/// account, the payment advice contact and the clients it holds; for any other
/// contractor, the police check and the clients this contractor is paid for,
/// each row offering its payment record.
/// <para>
/// Under the record, the claims paid to this contractor in a period are read
/// either as a payment advice or as all claims, one <see cref="DsDataGrid{T}"/>
/// each; this panel keeps only the date strip and the save.
/// </para>
/// </summary>
public class ContractorPanelView : ComponentBase
{
    /// <summary>The loading line while the claims are fetched; null once they are.</summary>
    private GridLoading? _claimsLoading = new("Loading the claims");

    /// <summary>The two reading segments; the fixed choices, no source.</summary>
    private static readonly IReadOnlyList<DsSegmentScope.Segment> _remitReadings = new[]
    {
        new DsSegmentScope.Segment("remittance", "Payment advice"),
        new DsSegmentScope.Segment("claims", "All claims"),
    };

    /// <summary>The claims laid out to this contractor. Null until loaded.</summary>
    private List<FundingClaimRowDto>? _claims;

    /// <summary>The failure behind a blank claims list, for the foot to say so.</summary>
    private string? _claimsFailure;

    /// <summary>The remittance period; reset to the default period on each load.</summary>
    private DateTime _from;
    private DateTime _to;

    /// <summary>The sentence left by the last save, until the period changes.</summary>
    private string? _producedNote;

    /// <summary>The contractor the claims were last loaded for.</summary>
    private int _loadedForId = -1;

    /// <summary>The reading shown under the record: "remittance" or "claims".</summary>
    private string _remitReading = "remittance";

    /// <summary>The panel this is showing; the claims are refetched only when its contractor changes.</summary>
    [Parameter, EditorRequired] public ContractorPanel Panel { get; set; } = null!;

    /// <summary>Whether each client row offers its payment record.</summary>
    [Parameter] public bool CanOpenPayment { get; set; }

    /// <summary>Whether a windowed panel still shows Back.</summary>
    [Parameter] public bool CanBack { get; set; } = true;

    /// <summary>Whether this is its own window's body; a windowed panel offers no Pop out.</summary>
    [Parameter] public bool Windowed { get; set; }

    /// <summary>Whether Pop out leads anywhere; a false here is never shown rather than displayed disabled.</summary>
    [Parameter] public bool CanPopOut { get; set; }

    /// <summary>Opens this record in its own window.</summary>
    [Parameter] public EventCallback OnPopOut { get; set; }

    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>Opens the clicked client's payment record; the lead passes the client's own id.</summary>
    [Parameter] public EventCallback<int> OnOpenPayment { get; set; }
    /// <summary>Opens the processed claims with this contractor's payee names.</summary>
    [Parameter] public EventCallback<string[]> OnAllClaims { get; set; }
    /// <summary>Edits the PROVIDER record; the scope says which part the lead puts open.</summary>
    [Parameter] public EventCallback<ProviderScope> OnEditProvider { get; set; }
    /// <summary>Edits the identity and/or contact of this one contractor, per <see cref="ContractorPanel.CanEditIdentity"/> and <see cref="ContractorPanel.CanEditContact"/>.</summary>
    [Parameter] public EventCallback<ContractorScope> OnEditContractor { get; set; }

    /// <summary>Whether the identity and contact edits are offered; the buttons need the panel's leave and the lead's handler.</summary>
    private bool EditIdentity => Panel.CanEditIdentity && OnEditContractor.HasDelegate;
    private bool EditContact => Panel.CanEditContact && OnEditContractor.HasDelegate;

    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // Every parameter change would refetch and reset the period to the default,
        // so the work runs only when the panel actually changes.
        if (Panel.Id == _loadedForId) return;

        // This is recorded before the await, so a parameter set that arrives while the fetch is
        // pending sees the same id and does not start a second load.
        _loadedForId = Panel.Id;

        // THE PERIOD THE WORK RUNS FOR is bound with the contractor it is for,
        // or the claims could load for one contractor while a period left behind
        // by another is what the reading is filtered to.
        (_from, _to) = RemittanceRules.DefaultPeriod(DateTime.Today);
        // Everything the last contractor left is cleared before the await, so its claims, failure
        // or save note never show while this contractor loads.
        _producedNote = null;
        _claims = null;
        _claimsFailure = null;
        // A fresh loading line is needed because the finally below sets it to null after every
        // load.
        _claimsLoading = new GridLoading("Loading the claims");
        var loadingFor = Panel.Id;
        try
        {
            // If this throws, _claims stays null and the reading renders as an empty list with the
            // failure foot.
            var claims = await Api.GetFundingContractorClaimsAsync(loadingFor);
            if (loadingFor == _loadedForId) _claims = claims;
        }
        catch (Exception ex)
        {
            // Only the message is kept. The failure foot in RenderClaims takes precedence over
            // both grids.
            if (loadingFor == _loadedForId) _claimsFailure = ex.ToUserMessage();
        }
        finally
        {
            // The loading line is cleared on success and on failure alike, so the grid never stays
            // in its loading state and the foot under the payment advice can appear.
            if (loadingFor == _loadedForId) _claimsLoading = null;
        }
    }

    /// <summary>
    /// While this is true, Listed is empty, so the counts, the document, CanRemit and the grids all
    /// show nothing for the period.
    /// </summary>
    private bool Backwards => RemittanceRules.Backwards(_from, _to);

    /// <summary>The claims the remittance rules list for the period; none while the period runs backwards.</summary>
    private List<FundingClaimRowDto> Listed =>
        Backwards ? new List<FundingClaimRowDto>()
                  : (_claims ?? new List<FundingClaimRowDto>())
                      .Where(c => RemittanceRules.Listed(c.DatePaid, _from, _to))
                      .ToList();

    /// <summary>
    /// Each read rebuilds Listed and recounts. Counts, Document and Say are not cached, so a render
    /// pays for several passes over the claims.
    /// </summary>
    private (int In, int Paid, int Unpaid) Counts =>
        RemittanceRules.Count(Listed, _from, _to);

    private (IReadOnlyList<RemittanceRules.Line> Lines, decimal Total) Document =>
        RemittanceRules.Build(Listed, _from, _to);

    /// <summary>
    /// The save is offered only for a forward period with at least one claim counted as in it.
    /// </summary>
    private bool CanRemit => !Backwards && Counts.In > 0;

    /// <summary>The foot under the payment advice: the note on the last save, else the rules' sentence for the period.</summary>
    private string Say =>
        _producedNote
            ?? RemittanceRules.Say(Backwards, Counts.In, Document.Total, _from, _to);

    /// <summary>This contractor's own payee names, distinct, for the claims screen to match.</summary>
    private string[] PayeeNames =>
        (_claims ?? new List<FundingClaimRowDto>()).Select(c => c.PayeeName)
            .Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().Cast<string>().ToArray();

    private void SetRange(string? from, string? to)
    {
        // An empty or unparsable date leaves that end of the period as it was. Parsing uses the
        // current culture.
        if (from is { Length: > 0 } f && DateTime.TryParse(f, out var parsed)) _from = parsed;
        if (to is { Length: > 0 } t && DateTime.TryParse(t, out var parsed2)) _to = parsed2;
        // Any change to the period, even one that did not parse, drops the note from the last
        // save, so Say goes back to the rules' sentence.
        _producedNote = null;
    }

    /// <summary>The payment advice grid's figures, from the rows it is showing.</summary>
    private IReadOnlyList<GridFigure> RemitFigures(IReadOnlyList<FundingClaimRowDto> shown) =>
        RemittanceRules.Figures(shown, _from, _to)
            .Select(f => new GridFigure(f.Label, f.Value, f.Tone)).ToList();

    /// <summary>
    /// The All-claims grid's figures, in <see cref="FundingFigures.Claims"/>' order,
    /// from the rows it is showing.
    /// </summary>
    private static IReadOnlyList<GridFigure> ClaimFigures(IReadOnlyList<FundingClaimRowDto> shown) =>
        FundingFigures.Claims(shown).Select(f => new GridFigure(f.Label, f.Value, f.Tone)).ToList();

    /// <summary>The default sort: paid, newest first.</summary>
    private static readonly GridSort _remitSort = new("paid", true);

    /// <summary>
    /// The All-claims reading: client with its service code, invoice, purpose,
    /// service period, the amount before GST with its GST, invoicing, paid and
    /// entered, status and the record id.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FundingClaimRowDto>> _payeeClaimColumns = new GridColumn<FundingClaimRowDto>[]
    {
        new()
        {
            // Both column sets use the key "paid", so the shared _remitSort applies to whichever
            // reading is shown.
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(150px,1.2fr)",
            Value = r => r.ClientName, Sub = r => r.ServiceCode,
            Filter = true, Groupable = true, Noun = "client",
        },
        new()
        {
            Key = "ref", Label = "Invoice", Width = "110px", Mono = true,
            SortLabels = ("A–Z", "Z–A"), Noun = "invoice number", Value = r => FundingText.Or(r.Reference),
        },
        new()
        {
            Key = "purpose", FilterSection = "Money", Label = "Purpose", Width = "minmax(120px,0.9fr)",
            Value = r => r.PurposeDisplay, Tone = "muted", Filter = true, Groupable = true, Noun = "purpose",
        },
        new()
        {
            Key = "period", Label = "Service period", Width = "150px", Mono = true, Tone = "muted",
            Noun = "service period", Value = r => FundingText.Range(r.ClaimStartDate, r.ClaimEndDate),
            SortValue = r => FundingText.Ordinal(r.ClaimStartDate),
        },
        new()
        {
            Key = "amount", Label = "Amount before GST", Width = "150px", Align = "end", Mono = true,
            Noun = "amount before GST", SortLabels = ("smallest first", "largest first"),
            Value = r => FundingText.Cents(r.AmountExcludingGst),
            Sub = r => r.GstUnsplit ? "GST not split" : "GST " + FundingText.Cents(r.Gst),
            SortValue = r => r.AmountExcludingGst,
            Sum = true, Average = true, SumLabel = "before GST",
            SumValue = r => r.AmountExcludingGst, SumFormat = n => FundingText.Cents(n),
        },
        new()
        {
            Key = "invoice", FilterSection = "Money", Label = "Invoiced", Width = "minmax(112px,0.7fr)",
            Value = r => r.InvoiceStatusDisplay, Filter = true, Groupable = true, Noun = "invoicing",
            AllLabel = "Any state",
            Render = row => (RenderFragment)(b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "finv");
                // A null attribute value makes Blazor omit the attribute, so data-none is present
                // only on rows that read "Not invoiced".
                b.AddAttribute(2, "data-none", row.InvoiceStatusDisplay == "Not invoiced" ? "1" : null);
                b.AddContent(3, row.InvoiceStatusDisplay);
                b.CloseElement();
                // The trailing space is content after the span, not inside it.
                b.AddContent(4, " ");
            }),
        },
        new()
        {
            Key = "paid", Label = "Paid", Width = "185px", Mono = true, Tone = "muted",
            Noun = "payment date", Value = r => r.DatePaid is { } p ? FundingText.Stamp(p) : "Not paid",
            Sub = r => "entered " + FundingText.Stamp(r.CreatedOn),
            SortValue = r => r.DatePaid is { } p ? FundingText.Ordinal(p) : 0,
            Render = row => (RenderFragment)(b =>
            {
                // The two branches use different sequence numbers, so Blazor's diff treats the
                // paid span and the "Not paid" markup as distinct frames when a row changes
                // between them.
                if (row.DatePaid is { } p)
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "dsg-v");
                    b.AddContent(2, FundingText.Stamp(p));
                    b.CloseElement();
                }
                else
                {
                    // The text is a fixed literal, so it goes in as raw markup. No row value
                    // reaches it.
                    b.AddMarkupContent(3, """<span class="dsg-v frem-none">Not paid</span>""");
                }
                // The "entered" line is rendered under both branches, with its own sequence
                // numbers after theirs.
                b.OpenElement(4, "span");
                b.AddAttribute(5, "class", "dsg-k");
                b.AddContent(6, "entered " + FundingText.Stamp(row.CreatedOn));
                b.CloseElement();
            }),
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "120px",
            Filter = true, Groupable = true, Noun = "status",
            Value = r => r.StatusDisplay,
            Render = row => (RenderFragment)(b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "frem-st");
                b.AddAttribute(2, "data-tone", FundingTones.Key(FundingText.ClaimTone(row.Status)));
                b.AddContent(3, row.StatusDisplay);
                b.CloseElement();
                b.AddContent(4, " ");
            }),
        },
        GridColumn<FundingClaimRowDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// The payment advice reading: date paid, invoice, client, the amount with
    /// GST, status and the record id.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FundingClaimRowDto>> _remitColumns = new GridColumn<FundingClaimRowDto>[]
    {
        new()
        {
            // An unpaid claim sorts with a value of 0, so it falls at the oldest end of the
            // newest-first default sort.
            Key = "paid", Label = "Date paid", Width = "120px", Mono = true,
            Noun = "payment date", Value = r => r.DatePaid is { } p ? FundingText.Day(p) : "Not paid",
            SortValue = r => r.DatePaid is { } p ? FundingText.Ordinal(p) : 0,
            Render = row => (RenderFragment)(b =>
            {
                if (row.DatePaid is { } p)
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "dsg-v");
                    b.AddContent(2, FundingText.Day(p));
                    b.CloseElement();
                }
                else
                {
                    b.AddMarkupContent(3, """<span class="dsg-v frem-none">Not paid</span>""");
                }
            }),
        },
        new()
        {
            Key = "ref", Label = "Invoice", Width = "110px", Mono = true,
            SortLabels = ("A–Z", "Z–A"), Noun = "invoice number", Value = r => FundingText.Or(r.Reference),
        },
        new()
        {
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(140px,1fr)",
            Filter = true, Groupable = true, Noun = "client", Value = r => r.ClientName,
        },
        new()
        {
            Key = "incgst", Label = "Amount with GST", Width = "150px", Align = "end", Mono = true,
            Noun = "amount with GST", SortLabels = ("smallest first", "largest first"),
            Value = r => FundingText.Cents(r.Amount), SortValue = r => r.Amount,
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "120px",
            Filter = true, Groupable = true, Noun = "status",
            Value = r => r.StatusDisplay,
            Render = row => (RenderFragment)(b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "frem-st");
                b.AddAttribute(2, "data-tone", FundingTones.Key(FundingText.ClaimTone(row.Status)));
                b.AddContent(3, row.StatusDisplay);
                b.CloseElement();
                b.AddContent(4, " ");
            }),
        },
        GridColumn<FundingClaimRowDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// Saves the payment advice: one HTML document over the claims listed for
    /// the period, opened through the host's file opener.
    /// </summary>
    private async Task ProduceAsync()
    {
        // Document rebuilds from Listed at click time, so the save follows the period shown now,
        // not the one at the last render.
        var (lines, total) = Document;

        // With no lines, nothing is saved and no note is set.
        if (lines.Count == 0) return;

        // The document is titled with the tenant name, or with "Payment advice" when that name is
        // null or empty.
        var html = RemittanceRules.Html(
            Auth.TenantName is { Length: > 0 } tenant ? tenant : "Payment advice",
            Panel.Name, _from, _to, lines, total);

        // If opening the file throws, the line below is not reached and no save note is left.
        await Files.OpenAsync(
            RemittanceRules.FileName(Panel.Name, _from, _to), "text/html",
            Encoding.UTF8.GetBytes(html));

        // The note replaces the rules' sentence in the foot until the period changes or another
        // contractor loads.
        _producedNote = RemittanceRules.Produced(Counts.In, total);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "fp-card");

        // Each helper opens its own region, so its sequence numbers can restart at 0 without
        // colliding with the numbers here.
        RenderHead(b, 4);

        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "fp-scroller");
        RenderRecord(b, 7);
        RenderClaims(b, 8);
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>The head: Back, the contractor's name and kind, and the edits and Pop out on offer.</summary>
    private void RenderHead(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-head");

        // Back is hidden only in a windowed panel whose CanBack is false. The main screen always
        // shows it.
        if (!Windowed || CanBack)
        {
            b.OpenElement(2, "button");
            b.AddAttribute(3, "type", "button");
            b.AddAttribute(4, "class", "fp-back");
            b.AddAttribute(5, "title", "Back to contractors (Alt+←)");
            b.AddAttribute(6, "aria-label", "Back to contractors");
            // OnBack is wrapped unchanged. If the lead gives no handler, a click does nothing.
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            b.AddContent(8, "‹");
            b.CloseElement();
        }

        b.OpenElement(9, "span");
        b.AddAttribute(10, "class", "fp-av fp-av-lg");
        b.AddContent(11, Panel.Abbr);
        b.CloseElement();

        b.OpenElement(12, "span");
        b.AddAttribute(13, "class", "fp-titles");
        b.OpenElement(14, "span");
        b.AddAttribute(15, "class", "fp-title-row");
        b.OpenElement(16, "span");
        b.AddAttribute(17, "class", "fp-title");
        b.AddContent(18, Panel.Name);
        b.CloseElement();
        b.OpenComponent<DsChip>(19);
        b.AddComponentParameter(20, "Label", Panel.Kind);
        b.CloseComponent();
        if (Panel.Inactive)
        {
            b.OpenComponent<DsChip>(21);
            b.AddComponentParameter(22, "Label", "Inactive");
            b.AddComponentParameter(23, "Tone", "warn");
            b.CloseComponent();
        }
        b.CloseElement();
        b.OpenElement(24, "span");
        b.AddAttribute(25, "class", "fp-k");
        b.AddContent(26, Panel.Subline);
        b.CloseElement();
        b.OpenComponent<DsRecordId>(27);
        b.AddComponentParameter(28, "Kind", "Contractor");
        b.AddComponentParameter(29, "Id", Panel.Id);
        b.CloseComponent();
        b.CloseElement();

        // The provider Edit needs both conditions, so a non-provider never shows it even when
        // CanEditProvider is set.
        if (Panel.IsProvider && Panel.CanEditProvider)
        {
            b.OpenElement(30, "button");
            b.AddAttribute(31, "type", "button");
            b.AddAttribute(32, "class", "fp-btn");
            b.AddAttribute(33, "data-primary", "1");
            b.AddAttribute(34, "title", "Edit the provider record");
            b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnEditProvider.InvokeAsync(ProviderScope.Legal)));
            b.AddContent(36, "Edit");
            b.CloseElement();
        }

        // One Edit button serves both contractor edits. It opens Identity when that is allowed,
        // and Contact only when it is the sole edit on offer.
        if (EditIdentity || EditContact)
        {
            b.OpenElement(37, "button");
            b.AddAttribute(38, "type", "button");
            b.AddAttribute(39, "class", "fp-btn");
            b.AddAttribute(40, "data-primary", "1");
            b.AddAttribute(41, "title", "Correct this contractor's record");
            b.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnEditContractor.InvokeAsync(EditIdentity ? ContractorScope.Identity : ContractorScope.Contact)));
            b.AddContent(43, "Edit");
            b.CloseElement();
        }

        // Pop out is offered only outside a window and only when the lead says it leads somewhere.
        // Otherwise it is absent rather than disabled.
        if (!Windowed && CanPopOut)
        {
            b.OpenElement(44, "button");
            b.AddAttribute(45, "type", "button");
            b.AddAttribute(46, "class", "fp-pop");
            b.AddAttribute(47, "title", "Open this record in its own window");
            b.AddAttribute(48, "aria-label", "Open this record in its own window");
            b.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPopOut));
            b.OpenComponent<DsStrokeIcon>(50);
            b.AddComponentParameter(51, "Kind", "popout");
            b.AddComponentParameter(52, "Size", "15px");
            b.CloseComponent();
            b.CloseElement();
        }

        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>The record's own sections: its fields, its address, then the provider's or a contractor's sections.</summary>
    private void RenderRecord(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-sec");
        b.AddAttribute(2, "data-first", "1");
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "fp-sh");
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", "fp-st");
        b.AddContent(7, Panel.FieldsTitle);
        b.CloseElement();
        if (Panel.IsProvider && Panel.CanEditProvider)
            SectionLink(b, 8, "Edit ›", null, () => OnEditProvider.InvokeAsync(ProviderScope.Legal));
        if (EditIdentity)
            SectionLink(b, 9, "Name and IRD number ›", "Correct the name and IRD number",
                () => OnEditContractor.InvokeAsync(ContractorScope.Identity));
        // When the identity link is already shown, its spacer has pushed the links to the right,
        // so a second spacer is skipped here.
        if (EditContact)
            SectionLink(b, 10, "Contact ›", "Correct the mobile and email",
                () => OnEditContractor.InvokeAsync(ContractorScope.Contact), spacer: !EditIdentity);
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(11);
        b.AddComponentParameter(12, "Fields", Panel.Fields);
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "fp-sec");
        b.OpenElement(15, "div");
        b.AddAttribute(16, "class", "fp-sh");
        b.AddMarkupContent(17, """<span class="fp-st">Address</span>""");
        if (EditContact)
            SectionLink(b, 18, "Edit ›", "Correct the address",
                () => OnEditContractor.InvokeAsync(ContractorScope.Contact));
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(19);
        b.AddComponentParameter(20, "Fields", Panel.Address);
        b.CloseComponent();
        b.CloseElement();

        // A provider and any other contractor each get one sequence number, 21 or 22, so switching
        // kind replaces the sections rather than patching one into the other.
        if (Panel.IsProvider)
            RenderProviderSections(b, 21);
        else
            RenderContractorSections(b, 22);

        b.CloseRegion();
    }

    /// <summary>The provider's bank account, payment advice contact and the clients it holds.</summary>
    private void RenderProviderSections(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-sec");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "fp-sh");
        b.AddMarkupContent(4, """<span class="fp-st">Bank account</span>""");
        b.OpenComponent<DsChip>(5);
        b.AddComponentParameter(6, "Label", Panel.BankVerified ? "Verified" : "To verify");
        b.AddComponentParameter(7, "Tone", Panel.BankVerified ? "good" : "warn");
        b.CloseComponent();
        if (Panel.CanEditProvider)
            SectionLink(b, 8, "Change the account ›", null, () => OnEditProvider.InvokeAsync(ProviderScope.Bank));
        b.CloseElement();
        b.OpenComponent<FundingFieldList>(9);
        b.AddComponentParameter(10, "Fields", Panel.Bank);
        b.CloseComponent();
        Foot(b, 11, "Every client's Provider account pays into this account. A claim or credit against it is recorded when Finance adds it, without review.");
        b.CloseElement();

        b.OpenElement(12, "div");
        b.AddAttribute(13, "class", "fp-sec");
        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "fp-sh");
        b.AddMarkupContent(16, """<span class="fp-st">Payment advice contact</span>""");
        if (Panel.CanEditProvider)
            SectionLink(b, 17, "Edit ›", null, () => OnEditProvider.InvokeAsync(ProviderScope.Contact));
        b.CloseElement();
        b.AddMarkupContent(18, """<span class="fp-k">Payment advice to, the accounts phone and the invoice reference are on the Legal entity list above.</span>""");
        b.CloseElement();

        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "fp-sec");
        b.OpenElement(21, "div");
        b.AddAttribute(22, "class", "fp-sh");
        b.AddMarkupContent(23, """<span class="fp-st">Clients</span>""");
        b.OpenComponent<DsChip>(24);
        b.AddComponentParameter(25, "Label", Panel.ClientsHolding);
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(26, "span");
        b.AddAttribute(27, "class", "fp-k");
        b.AddContent(28, Panel.ClientsWithoutLine);
        b.CloseElement();
        Foot(b, 29, "Added to every client's payment information as their Provider account when the client is created or a funded service line is added, and shown there read-only.");
        b.CloseElement();

        b.CloseRegion();
    }

    /// <summary>Another contractor's police check, the clients it is paid for and its agency login.</summary>
    private void RenderContractorSections(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);

        if (Panel.HasPoliceCheckField)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "fp-sec");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "fp-sh");
            b.AddMarkupContent(4, """<span class="fp-st">Police check</span>""");
            b.OpenComponent<DsChip>(5);
            b.AddComponentParameter(6, "Label", Panel.PoliceCheckStatus);
            // A tone with no key falls back to "neutral".
            b.AddComponentParameter(7, "Tone", FundingTones.Key(Panel.PoliceCheckTone) ?? "neutral");
            b.CloseComponent();
            b.CloseElement();
            b.OpenComponent<FundingFieldList>(8);
            b.AddComponentParameter(9, "Fields", Panel.PoliceCheck);
            b.CloseComponent();
            Foot(b, 10, "A police check has an expiry, so it is a CREDENTIAL. Where this contractor is also staff, the credential on their staff record is the one that holds it and this reads through to it.");
            b.CloseElement();
        }

        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "fp-sec");
        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "fp-sh");
        b.AddMarkupContent(15, """<span class="fp-st">Clients</span>""");
        b.OpenComponent<DsChip>(16);
        b.AddComponentParameter(17, "Label", Panel.ClientCount);
        b.CloseComponent();
        b.CloseElement();

        // With no clients, this line is the only body, and the loop below adds nothing.
        if (Panel.Clients.Count == 0)
        {
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "fp-none");
            b.AddContent(20, "No client names this contractor on a payment information record.");
            b.CloseElement();
        }

        foreach (var client in Panel.Clients)
        {
            b.OpenElement(21, "div");
            b.AddAttribute(22, "class", "fp-drow");
            b.OpenElement(23, "span");
            b.AddAttribute(24, "class", "fp-av");
            b.AddContent(25, client.Abbr);
            b.CloseElement();
            b.OpenElement(26, "span");
            b.AddAttribute(27, "class", "fp-drow-body");
            b.OpenElement(28, "span");
            b.AddAttribute(29, "class", "fp-v");
            b.AddContent(30, client.Title);
            b.CloseElement();
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "fp-k");
            b.AddContent(33, client.Meta);
            b.CloseElement();
            b.CloseElement();
            if (CanOpenPayment)
                SectionLink(b, 34, "Payment record ›", null, () => OnOpenPayment.InvokeAsync(client.Id), spacer: false);
            b.CloseElement();
        }

        Foot(b, 35, "One row per client this contractor is paid for. The account, reference and rate are on each client's own payment information record, because they differ per client — this list only says which clients exist.");
        b.CloseElement();

        b.OpenComponent<AgencyLoginSection>(36);
        b.AddComponentParameter(37, "AgencyId", Panel.Id);
        b.CloseComponent();

        b.CloseRegion();
    }

    /// <summary>The claims section: the reading switch, the save, and the grid or the failure.</summary>
    private void RenderClaims(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-sec");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "fp-sh");
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "fp-st");
        b.AddContent(6, _remitReading == "claims" ? "Claims" : "Payment advice");
        b.CloseElement();
        // The count chip waits for the claims. It is absent while loading and after a failed load.
        if (_claims != null)
        {
            b.OpenComponent<DsChip>(7);
            b.AddComponentParameter(8, "Label", RemittanceRules.Chip(Counts));
            b.CloseComponent();
        }
        b.AddMarkupContent(9, """<span class="fp-sp"></span>""");
        b.OpenComponent<DsSegmentScope>(10);
        b.AddComponentParameter(11, "AriaLabel", "Reading");
        b.AddComponentParameter(12, "Segments", _remitReadings);
        b.AddComponentParameter(13, "Value", _remitReading);
        b.AddComponentParameter(14, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => { _remitReading = v; }));
        b.CloseComponent();
        // The link needs a handler from the lead and at least one loaded claim, so the claims
        // screen always gets a set of payee names from real rows.
        if (OnAllClaims.HasDelegate && _claims is { Count: > 0 })
            SectionLink(b, 15, "Open in Processed claims ›", null, () => OnAllClaims.InvokeAsync(PayeeNames), spacer: false);
        // The save belongs to the payment advice reading only, and needs CanRemit.
        if (_remitReading == "remittance" && CanRemit)
        {
            b.OpenElement(16, "button");
            b.AddAttribute(17, "type", "button");
            b.AddAttribute(18, "class", "fp-btn");
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ProduceAsync));
            b.AddContent(20, "Save payment advice");
            b.CloseElement();
        }
        b.CloseElement();

        // A failed load replaces both readings. The grid is not drawn over an empty list that
        // would read as "paid nothing".
        if (_claimsFailure is { } failure)
        {
            Foot(b, 21, "The claims did not load, so nothing here states what this contractor was paid. " + failure,
                mark: "▲", tone: "warn");
        }
        else if (_remitReading == "claims")
        {
            RenderGrid(b, 22, _payeeClaimColumns, "Search client, purpose or invoice", ClaimFigures);
        }
        else
        {
            RenderGrid(b, 23, _remitColumns, "Search client or invoice", RemitFigures);
            // The rules' sentence under the advice waits until loading ends, so it never reports
            // an unloaded list as empty.
            if (_claimsLoading is null)
                Foot(b, 24, Say);
        }

        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>One reading of the listed claims, with the date strip in its actions.</summary>
    private void RenderGrid(RenderTreeBuilder b, int seq,
        IReadOnlyList<GridColumn<FundingClaimRowDto>> columns, string searchPlaceholder,
        Func<IReadOnlyList<FundingClaimRowDto>, IReadOnlyList<GridFigure>> figures)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-gridmount");
        b.OpenComponent<DsDataGrid<FundingClaimRowDto>>(2);
        b.AddComponentParameter(3, "Columns", columns);
        // Both readings get the same Listed, so switching between them keeps the same period
        // filter.
        b.AddComponentParameter(4, "Rows", (IReadOnlyList<FundingClaimRowDto>)Listed);
        // Rows are keyed by claim id, so the grid keeps each row's state across rerenders when
        // Listed is rebuilt.
        b.AddComponentParameter(5, "RowKey", (Func<FundingClaimRowDto, object>)(r => r.Id));
        b.AddComponentParameter(6, "Title", "Claims");
        b.AddComponentParameter(7, "SearchPlaceholder", searchPlaceholder);
        b.AddComponentParameter(8, "InitialSort", _remitSort);
        b.AddComponentParameter(9, "Figures", figures);
        b.AddComponentParameter(10, "Loading", _claimsLoading);
        b.AddComponentParameter(11, "TotalNote", RemittanceRules.TotalNote(_from, _to));
        b.AddComponentParameter(12, "CountNoun", new GridCountNoun("claim", "claims"));
        b.AddComponentParameter(13, "EmptyTitle", "No claims for this contractor");
        b.AddComponentParameter(14, "EmptyNote", "A claim lands here once it names this contractor or a payment record of theirs.");
        // Actions is passed as a RenderFragment, so the date strip renders inside the grid's own
        // actions and reads _from and _to at each render.
        b.AddAttribute(15, "Actions", (RenderFragment)RenderRange);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>The date strip: the paid-from and paid-to dates of the period.</summary>
    private void RenderRange(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "fp-range");
        b.OpenComponent<DsDateField<string>>(2);
        b.AddComponentParameter(3, "aria-label", "Paid from");
        // The field gets a date-only string. Any time of day in _from is not shown.
        b.AddComponentParameter(4, "Value", _from.ToString("yyyy-MM-dd"));
        b.AddComponentParameter(5, "OnChange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetRange(e.Value?.ToString(), null)));
        b.CloseComponent();
        b.AddMarkupContent(6, "<span>to</span>");
        b.OpenComponent<DsDateField<string>>(7);
        b.AddComponentParameter(8, "aria-label", "Paid to");
        b.AddComponentParameter(9, "Value", _to.ToString("yyyy-MM-dd"));
        b.AddComponentParameter(10, "OnChange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetRange(null, e.Value?.ToString())));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>A section head's link button, after the spacer unless told otherwise.</summary>
    private void SectionLink(RenderTreeBuilder b, int seq, string label, string? title, Func<Task> onClick, bool spacer = true)
    {
        b.OpenRegion(seq);
        // The spacer comes before the button, so by default the link is pushed toward the end of
        // the section head.
        if (spacer) b.AddMarkupContent(0, """<span class="fp-sp"></span>""");
        b.OpenElement(1, "button");
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "class", "fp-slink");
        // The title attribute is added only when one is given, so a null title leaves the button
        // with none.
        if (title is not null) b.AddAttribute(4, "title", title);
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(6, label);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>A section's foot note, with its mark and an optional tone.</summary>
    private static void Foot(RenderTreeBuilder b, int seq, string text, string mark = "↗", string? tone = null)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fp-foot");
        if (tone is not null) b.AddAttribute(2, "data-tone", tone);
        // The mark is written as raw markup, while the text below goes through AddContent and is
        // encoded. Callers pass fixed marks only.
        b.AddMarkupContent(3, $"<span aria-hidden=\"true\">{mark}</span>");
        b.OpenElement(4, "span");
        b.AddContent(5, text);
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }
}
