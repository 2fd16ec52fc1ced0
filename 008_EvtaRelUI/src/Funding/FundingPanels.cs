using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The claim a coordinator opened on one of the claims pages. Built from the
/// claim's own row and nothing else — its money, its two payees, its history —
/// because a claim's bank account, particulars and reference belong to the
/// PAYMENT INFORMATION record (which holds them) and never to the contractor
/// master.
/// </summary>
public sealed class ClaimPanel
{
    public FundingClaimRowDto Source { get; }
    /// <summary>
    /// What the funding Fix-ups sweep keys a panel's header button off — claim
    /// or payment information, never both.
    /// </summary>
    public int ServiceClientId => Source.ServiceClientId;
    public int? ContractorId { get; }

    public string Title { get; }
    public string Status { get; }
    public FundingTone StatusTone { get; }
    public string InvoiceStatus { get; }
    public string Subline { get; }

    /// <summary>
    /// Whether a coordinator must look at this one before it is acted on — a
    /// monthly coordinator's return, now or after admin sent it back. Not a
    /// claim STATUS: the lifecycle is unchanged and this is what the payment
    /// board asks of the review queue.
    /// </summary>
    public ClaimReviewStatus ReviewStatus { get; }
    public bool InReview => ClaimRoutingRules.InReview(ReviewStatus);
    public string? ReviewReason { get; }
    public string? ReturnReason { get; }
    public string? ReviewedLine { get; }
    public string? WaitingSince { get; }

    public string Excl { get; }
    /// <summary>Equals <see cref="Excl"/> when GST wasn't split out.</summary>
    public string Gst { get; }
    public string PaidLine { get; }

    public IReadOnlyList<PanelField> ClaimFields { get; }

    // WHO IS BEING PAID — one pair and a two-line address.

    public string Payee { get; }
    public string PayeeAbbr { get; }
    public string PayeeMeta { get; }
    public bool HasPayDirect { get; }
    /// <summary>"Paid directly to &lt;name&gt;" or through the provider — named, because
    /// either may be a master even when the claimed name is not.</summary>
    public string PayDirect { get; }
    public IReadOnlyList<PanelField> PayeeRecord { get; }
    public string PayeeRecordFoot { get; }
    public bool HasNote => Note.Length > 0;
    public string Note { get; }
    /// <summary>The lead's private note — NEVER composed into invoice text.</summary>
    public string AdminNote { get; }
    public bool HasAdminNote => AdminNote.Length > 0;

    public const string NotPaidHere =
        "The bank account, particulars and reference this was paid into are the " +
        "client's PAYMENT INFORMATION record, not the contractor's — the same " +
        "contractor is paid differently for different clients. That record holds " +
        "them.";

    public IReadOnlyList<PanelField> Handled { get; }

    public ClaimPanel(FundingClaimRowDto c)
    {
        Source = c;
        ContractorId = c.ContractorId;
        Title = c.ClientName + " → " + FundingText.Or(c.PayeeName);
        Status = c.StatusDisplay;
        StatusTone = FundingText.ClaimTone(c.ReviewStatus, c.Status);
        InvoiceStatus = c.InvoiceStatusDisplay;
        Subline = "Claim · " + c.PurposeDisplay + " · " + FundingText.Range(c.ClaimStartDate, c.ClaimEndDate);

        ReviewStatus = c.ReviewStatus;
        ReviewReason = c.ReviewReason;
        ReturnReason = c.ReturnReason;
        ReviewedLine = c.DateReviewed is { } reviewed
            ? $"{FundingText.Or(c.ReviewedByName)}, {FundingText.Stamp(reviewed)}"
            : null;
        WaitingSince = c.ReviewSince is { } since ? FundingText.Day(since) : null;

        Excl = FundingText.Cents(c.AmountExcludingGst);
        Gst = c.GstUnsplit ? Excl : FundingText.Cents(c.Gst);
        PaidLine = c.DatePaid is { } paid
            ? "Paid " + FundingText.Day(paid) + (string.IsNullOrWhiteSpace(c.PaidByName) ? string.Empty : " by " + c.PaidByName)
            : "Not paid yet";

        ClaimFields = new[]
        {
            PanelField.Of("Service", c.ServiceName),
            PanelField.Of("Code", c.ServiceCode, mono: true),
            PanelField.Of("Purpose", c.PurposeDisplay),
            new PanelField("Claim period", FundingText.Range(c.ClaimStartDate, c.ClaimEndDate)),
            new PanelField("Amount", FundingText.Cents(c.Amount)),
            PanelField.Of("Reference", c.ReferenceShown ?? c.Reference, mono: true),
        }.Concat(AdvanceField(c)).Concat(WhereTheMoneyWent(c)).ToList();

        Payee = FundingText.Or(c.PayeeName);
        PayeeAbbr = FundingText.Initials(c.PayeeName ?? string.Empty);
        PayeeMeta = (c.PayeeRecord?.IsCompany == true ? "Company" : "Person") + (c.PayeeArchived ? " · retired" : string.Empty);
        HasPayDirect = c.PayDirect is not null;
        PayDirect = c.PayDirect == true ? "Paid directly to " + Payee : "Paid through the provider";
        var r = c.PayeeRecord;
        PayeeRecord = r is null
            ? Array.Empty<PanelField>()
            : new[]
            {
                PanelField.Of("Phone", r.Phone, mono: true),
                PanelField.Of("Email", r.Email),
                PanelField.Of("IRD number", r.IrdNumber, mono: true),
                PanelField.Of("Police check", r.PoliceCheck),
            };
        PayeeRecordFoot = NotPaidHere;
        Note = c.Notes?.Trim() ?? string.Empty;
        AdminNote = c.AdminNotes?.Trim() ?? string.Empty;

        Handled = new[]
        {
            PanelField.Of("Entered by", c.AutoGenerated ? "Schedule" : c.CreatedByName) with { When = FundingText.Stamp(c.CreatedOn) },
            PanelField.Of("Processed by", c.ProcessedByName) with { When = c.DateProcessed is { } done ? FundingText.Stamp(done) : null },
            PanelField.Of("Paid by", c.PaidByName) with { When = c.DatePaid is { } on ? FundingText.Stamp(on) : null },
        };
    }
    public const string HandledFoot =
        "These three names are on the claim itself. Changes to the claim are " +
        "entries in the People centre's log against this client.";

    static IReadOnlyList<PanelField> AdvanceField(FundingClaimRowDto c)
    {
        // The payment sub-record is read without a null check, so every claim row must carry one.
        var p = c.Payment;

        // A payment already made on a prompt is spent.
        if (p.AdvanceApprovedOn is { } approved)
            return new[]
            {
                new PanelField(
                    "Paid in advance",
                    string.Join(" · ",
                        new[]
                        {
                            p.AdvanceReason,
                            $"{FundingText.Or(p.AdvanceApprovedByName)}, {FundingText.Stamp(approved)}",
                        }.Where(s => !string.IsNullOrWhiteSpace(s))))
            };

        // A claim asked for ahead of its service is flagged AT ENTRY, so its
        // record shows it exactly as admin signs it off.
        if (c.Status == ServiceClaimStatus.Accepted
            && p.State == PaymentQueueState.AdvanceRequested)
            return new[]
            {
                new PanelField(
                    "Pay in advance",
                    "Asked for at entry"
                    + (string.IsNullOrEmpty(c.CreatedByName)
                        ? string.Empty
                        : " · " + c.CreatedByName)),
            };

        // An empty list rather than null, so callers can concatenate the result into the claim
        // fields unconditionally.
        return Array.Empty<PanelField>();
    }

    /// <summary>
    /// The invoice and the direct-credit row — fields the panel reserved the
    /// gap for but wrote nothing into. A payment-only claim has neither, so its
    /// record is exactly as long as it was.
    ///
    /// When neither has happened yet the field says so IN ITS OWN SPOT rather
    /// than taking a gap. A rollup under the values would be the shape the
    /// panels already rolled content into, which nobody scanning a record found;
    /// and "not yet" is information the record can honestly hold — the sweep
    /// fills the rest in by itself.
    /// </summary>
    static IEnumerable<PanelField> WhereTheMoneyWent(FundingClaimRowDto c)
    {
        // The invoice fields appear only when the row says the invoice is shown; otherwise nothing
        // is yielded and the record keeps its length.
        if (c.InvoiceShown)
        {
            if (c.InvoicedOn is { } invoicedOn)
            {
                yield return new PanelField("Date invoiced", FundingText.Stamp(invoicedOn), Mono: true);
                // The same number indexes the bank row it is credited by and is
                // the one thing that finds it once it is paid. Committed as
                // typed when the coordinator carried one; the modelled run
                // reference remains the fallback, not the blank.
                yield return !string.IsNullOrEmpty(c.FunderInvoiceNumber)
                    ? new PanelField("Funder invoice", c.FunderInvoiceNumber!,
                        Mono: true, Copyable: c.InvoiceRunReference)
                    : PanelField.Of("Funder invoice", c.InvoiceRunReference, mono: true);
            }
            else
            {
                // DERIVED, so it cannot be what is stored — one definition.
                var onIt = c.InvoiceStatus switch
                {
                    ClaimInvoiceStatus.Pending => "Being invoiced",
                    ClaimInvoiceStatus.Invoiced => "Invoiced · no invoice on record",
                    _ => "Not invoiced yet",
                };
                // IsAnswer marks a state line rather than a recorded date, so it reads differently
                // from a real stamp.
                yield return new PanelField("Date invoiced", onIt, IsAnswer: true);
            }
        }

        // Independent of the invoice branch: a claim can yield the bank row, the invoice rows,
        // both, or neither.
        if (c.BankPaymentShown)
        {
            var p = c.Payment;
            // A non-empty reference is printed as the record's own value; an empty string falls
            // through to the state lines like null does.
            yield return p.DirectCreditReference is { Length: > 0 } credit
                ? new PanelField("Direct credit", credit, Mono: true)
                : new PanelField(
                    "Direct credit",
                    p.DirectCreditId is not null
                        ? "The open one · not run yet"
                        // A self-paid claim has no bank book row, so it reports
                        // itself "None" rather than a date nobody printed.
                        : p.Route == DirectCreditRoute.ProviderDirectly
                            ? "None · paid to the provider itself"
                            : c.DatePaid is null ? "Not on one yet" : "Paid · no direct credit on record",
                    IsAnswer: true);
        }
    }

}

/// <summary>
/// Display model for one contractor master, or for the provider, which has no editable master.
/// </summary>
public sealed class ContractorPanel
{
    public FundingContractorDto Source { get; }
    public int Id => Source.Id;

    public bool Inactive => Source.IsInactive;
    /// <summary>
    /// On the PROVIDER there is no master contractor to keep, rename, or
    /// hand-edit, so neither edit applies there.
    /// </summary>
    public bool CanEditIdentity => !IsProvider && Source.CanEditIdentity;
    public bool CanEditContact => !IsProvider && Source.CanEditContact;
    /// <summary>
    /// Two-line — longer company names wrap rather than truncate.
    /// </summary>
    public string Name { get; }
    public string Abbr { get; }
    public string Kind { get; }
    public string Subline { get; }

    /// <summary>The master's own row, named to follow the kind.</summary>
    public string FieldsTitle { get; }
    public IReadOnlyList<PanelField> Fields { get; }
    public IReadOnlyList<PanelField> Address { get; }

    public bool IsProvider { get; }
    public bool CanEditProvider { get; }

    // WHICH BANK ACCOUNTS ARE REAL — the intent marker, said by the record.
    public IReadOnlyList<PanelField> Bank { get; }
    public bool BankVerified { get; }

    public const string PoliceCheckFoot =
        "A police check has an expiry, so it is a CREDENTIAL. Where this " +
        "contractor is also staff, the credential on their staff record is the " +
        "one that holds it and this reads through to it.";

    public const string ClientsFoot =
        "One row per client this contractor is paid for. The account, reference " +
        "and rate are on each client's own payment information record, because " +
        "they differ per client — this list only says which clients exist.";
    public const string ClientsEmpty = "No client names this contractor on a payment information record.";

    /// <summary>
    /// The assignment's COMPLETE client list rather than the page's slice of
    /// records. A contractor paid by two clients is ONE assignment whose row
    /// carries both — only the page query fans one record out to a row per
    /// client, so the page can show one while this panel holds two. THIS
    /// client's row keeps its record identity above; the holders lead.
    /// </summary>
    public string ClientsHolding { get; }
    public int ClientsWithout { get; }
    /// <summary>
    /// N0 groups thousands, so 1200 clients reads "1,200 clients …"; exactly one client switches to
    /// the singular wording.
    /// </summary>
    public string ClientsWithoutLine => ClientsWithout == 0 ? "Every client holds one." :
        $"{ClientsWithout:N0} {(ClientsWithout == 1
            ? "client created before this record lacks the row"
            : "clients created before this record lack the row")} — Add the provider account on a client's Funding › Payment information adds it. A new funded service line adds it on its own.";

    /// <summary>
    /// Unknown scopes pass through as written, so a new scope shows its raw token rather than
    /// failing.
    /// </summary>
    static string ScopeWord(string scope) => scope switch
    {
        "legal" => "legal entity",
        "bank" => "bank account",
        "contact" => "payment advice contact",
        _ => scope,
    };

    // THE POLICE CHECK — the one CREDENTIAL a master holds (0051/0107/0107.1).
    // Shown whenever a credential of that type EXISTS, on the active and
    // inactive panel alike (0158.1): an inactive contractor's police.expiry is
    // exactly where the state of their last match still reads. READ, never
    // duplicated — where the contractor is also STAFF the row is the master
    // projection of THAT credential (Source.StaffCredentialRecordId, one
    // credential one record, 0107.1), and the credential itself is added and
    // filed from the Staff section; this says where it lives. A master with no
    // credential at all has no such line — nothing is invented.
    public bool HasPoliceCheckField { get; }
    public string PoliceCheckStatus { get; }
    public FundingTone PoliceCheckTone { get; }
    public IReadOnlyList<PanelField> PoliceCheck { get; }
    public IReadOnlyList<PanelLink> Clients { get; }
    public string ClientCount { get; }

    public ContractorPanel(FundingContractorDto c)
    {
        Source = c;
        IsProvider = c.IsProvider;
        var provider = c.Provider;
        Name = provider?.LegalName is { Length: > 0 } legal ? legal : c.Name;
        Abbr = FundingText.Initials(Name);
        Kind = c.IsProvider ? "Provider" : c.UserTypeDisplay;
        Subline = Kind + (c.IsInactive ? " · inactive" : string.Empty)
            + (string.IsNullOrWhiteSpace(c.RoleName) ? string.Empty : " · " + c.RoleName)
            + (provider is { ModifiedOn: { } changed, ModifiedScope: { Length: > 0 } scope }
                ? $" · {ScopeWord(scope)} changed by {FundingText.Or(provider.ModifiedByName)}, {FundingText.Stamp(changed)}"
                : string.Empty);

        FieldsTitle = c.IsProvider ? "Legal entity" : c.IsOrganisation ? "Company" : "Person";
        Fields = provider is not null
            ? new[]
            {
                PanelField.Of("Legal name", provider.LegalName),
                PanelField.Of("Trading name", provider.TradingName),
                PanelField.Of("NZBN", provider.Nzbn, mono: true),
                PanelField.Of("IRD number", provider.IrdNumber, mono: true),
                new PanelField("GST", provider.GstRegistered ? "Registered" : "Not registered"),
                PanelField.Of("Remittance email", provider.RemittanceEmail),
                PanelField.Of("Accounts phone", provider.AccountsPhone, mono: true),
            }
            : new[]
            {
                c.IsOrganisation ? PanelField.Of("Company", c.CompanyName) : PanelField.Of("Name", c.Name),
                PanelField.Of("Contact", string.Join(" ", new[] { c.ContactFirstName, c.ContactLastName }.Where(n => !string.IsNullOrWhiteSpace(n)))),
                PanelField.Of("Mobile", c.Mobile, mono: true),
                PanelField.Of("Email", c.Email),
                new PanelField("Date of birth", c.DateOfBirth is { } born ? FundingText.Day(born) : "Not recorded", IsAnswer: c.DateOfBirth is null),
                PanelField.Of("IRD number", c.IrdNumber, mono: true),
                PanelField.Of("Immigration status", c.ImmigrationStatusDisplay),
            };
        Address = c.Address is { } a
            ? new[]
            {
                PanelField.Of("Street", a.Street ?? a.Line1),
                PanelField.Of("Suburb", a.Suburb),
                PanelField.Of("City", a.City),
                PanelField.Of("Postcode", a.Postcode, mono: true),
            }
            : provider is not null ? new[] { PanelField.Of("Registered address", provider.RegisteredAddress) } : Array.Empty<PanelField>();

        CanEditProvider = provider?.CanEdit == true;
        Bank = provider is null
            ? Array.Empty<PanelField>()
            : new[]
            {
                PanelField.Of("Account name", provider.BankAccountName),
                PanelField.Of("Bank account", provider.BankAccount, mono: true),
                PanelField.Of("Bank", provider.BankName),
                PanelField.Of("Statement narration", provider.StatementNarration),
                PanelField.Of("Verified by", provider.VerifiedByName) with { When = provider.VerifiedOn is { } on ? FundingText.Stamp(on) : null },
            };
        BankVerified = provider?.VerifiedOn is not null;
        ClientsHolding = provider is null ? string.Empty : FundingText.Plural(provider.ClientsHolding, "client holds it", "clients hold it");
        ClientsWithout = provider?.ClientsWithout ?? 0;

        HasPoliceCheckField = c.HasPoliceCheckField;
        PoliceCheckStatus = FundingText.Or(c.PoliceCheckStatusDisplay);
        PoliceCheckTone = c.PermittedAsContractor switch { true => FundingTone.Good, false => FundingTone.Bad, _ => FundingTone.Neutral };
        PoliceCheck = c.HasPoliceCheckField
            ? new[] { PanelField.Of("Reference", c.PoliceCheckReference, mono: true) }
            : Array.Empty<PanelField>();
        Clients = c.Clients
            .Select(x => new PanelLink(FundingText.Initials(x.ClientName), x.ClientName,
                x.PurposeDisplay + (x.PayDirect ? " · paid direct" : string.Empty) + (x.IsArchived ? " · retired" : string.Empty),
                x.ServiceClientId))
            .ToList();
        ClientCount = FundingText.Plural(c.Clients.Count, "client", "clients");
    }
}

/// <summary>
/// One ASSIGNMENT per row. The selection key is the assignment's CURRENT
/// <see cref="FundingAuthorisationRowDto.ServiceDocumentId"/>: a period change
/// records a new document and returns a NEW id (FundingService.cs:677-695),
/// SelectionKeepRule collapses the selection to null on any key change, and the
/// schedule grid on BOTH modules opens only off a non-null selection — so an
/// amendment closed the grid and rendered blank. The claim "History ›" link no
/// longer passes through here at all: it channel-opens the assignment card's
/// own page and panel. The contractor named on the record is a LINK that opens
/// that master; a provider shows its physical entity's name as plain text,
/// because THE MASTERS has no provider to open.
/// </summary>
public sealed class AuthorisationRow
{
    public FundingAuthorisationRowDto Source { get; }
    public int ServiceClientId => Source.ServiceClientId;
    public int ServiceDocumentId => Source.ServiceDocumentId;

    // The lifecycle lives on the DTO's single derivation. The column and every
    // export read this, never a row of their own — and never a non-null
    // contractor as though an assignment had one.
    public bool Ended => Source.Ended;

    public int[] TeamIds => Source.TeamIds;

    public string Client { get; }
    public string Coordinator { get; }
    public string Service { get; }
    public string Period { get; }
    public string Spent { get; }
    public string SpentSub { get; }
    public decimal SpentSort => Source.Spent;
    public string Remaining { get; }
    /// Null unless an ended assignment still carries an overspend — then this
    /// small line is the honest answer ("Nothing owed"), not a zero.
    public string? RemainingSub { get; }
    public decimal RemainingSort => Source.Remaining;
    public string Weekly { get; }
    public string WeeklySub { get; }
    public decimal WeeklySort => Source.WeeklySpend;
    public string Variance { get; }
    public decimal VarianceSort { get; }
    public bool IsOver { get; }
    public string Status { get; }
    public FundingTone Tone { get; }

    public AuthorisationRow(FundingAuthorisationRowDto source)
    {
        Source = source;
        Client = source.ClientName;
        // Whitespace-only names count as missing, so a blank coordinator never renders as an empty
        // cell.
        Coordinator = string.IsNullOrWhiteSpace(source.CoordinatorName)
            ? "No coordinator recorded"
            : source.CoordinatorName!;
        Service = source.ServiceName + " · " + source.ServiceCode;
        Period = FundingText.Range(source.StartDate, source.EndDate);
        Spent = FundingText.Money(source.Spent);
        SpentSub = FundingText.SpentSub(source.Allocation, source.Spent);
        Remaining = FundingText.Money(source.Remaining);
        // Only a positive carried-over overspend produces the line; zero or negative leaves it
        // null.
        RemainingSub = source.CarriedOnBelowZero > 0m
            ? FundingText.NotOwed(source.CarriedOnBelowZero) : null;
        Weekly = FundingText.Money(source.WeeklySpend);
        WeeklySub = FundingText.WeeklySub(source.WeeksLeft, source.WeeklyBudget);
        Variance = FundingText.Variance(source.Variance, source.Ended);
        // The pace column is pointless on an ended assignment — its answer
        // cannot change — so it sorts AS A GROUP and never interleaves with
        // live pace.
        VarianceSort = source.Ended ? decimal.MinValue : source.Variance;
        // An ended assignment is never flagged over, whatever its variance.
        IsOver = !source.Ended && source.Variance > 0m;
        Status = FundingPace.Label(source.Status);
        Tone = FundingText.PaceTone(source.Status);
    }
}

/// <summary>
/// One claim per row, newest first by the caller — CLAIMS-FIXUPS 3.4 settled
/// the page's default and kept it. Internal numbers (service id, payee id,
/// audit reason) stay in the DTO; only what a coordinator reads is here.
/// </summary>
public sealed class ClaimRow
{
    public FundingClaimRowDto Source { get; }
    public int Id => Source.Id;

    public int[] TeamIds => Source.TeamIds;

    public string Client { get; }
    public string Code { get; }
    public string Payee { get; }
    public string Purpose { get; }
    public string Period { get; }
    public int PeriodSort { get; }

    /// Excludes GST — the funder's add-on, never what the claim was for.
    public string Amount { get; }
    public string AmountSub { get; }
    public decimal AmountSort => Source.AmountExcludingGst;

    public string RouteWord { get; }
    public string RouteSub { get; }

    public string Paid { get; }
    public int PaidSort { get; }
    // The range filter reads THIS shape and the payment rows' SortKey, so the
    // two cannot drift over a storage change again. Null when unpaid — see
    // FundingText.DateRange.
    public decimal? PaidRange { get; }
    public string Entered { get; }
    /// When it was received, which is what arrived order reads. MinValue when
    /// the row never recorded one — see SortRule.MissingDate.
    public DateTime EnteredSort => Source.CreatedOn;
    public decimal? EnteredRange { get; }

    public string Status { get; }
    /// "Credit" — null on every ordinary claim.
    public string? CreditTag { get; }
    public string? StatusSub { get; }
    public string InvoiceStatus { get; }
    public FundingTone Tone { get; }
    public string Reference { get; }

    public ClaimRow(FundingClaimRowDto source)
    {
        Source = source;
        Client = source.ClientName;
        Code = source.ServiceCode;
        Payee = string.IsNullOrWhiteSpace(source.PayeeName)
            ? "No payee recorded"
            : source.PayeeName!;
        Purpose = source.PurposeDisplay;
        Period = FundingText.Range(source.ClaimStartDate, source.ClaimEndDate);
        PeriodSort = FundingText.Ordinal(source.ClaimStartDate);
        Amount = FundingText.Cents(source.AmountExcludingGst);
        // The IRD line takes precedence; only without one does the GST split wording appear.
        AmountSub = ClaimSplitFold.IrdLine(source)
            ?? (source.GstUnsplit ? "GST not split" : "GST " + FundingText.Cents(source.Gst));
        RouteWord = ClaimSplitFold.RouteWord(source);
        RouteSub = ClaimSplitFold.RouteSub(source);
        Paid = source.DatePaid is { } paid ? FundingText.Stamp(paid) : "Not paid";
        // Unpaid claims sort as 0, below every real ordinal date; the range value stays null
        // instead so the range filter can exclude them.
        PaidSort = source.DatePaid is { } paidOn ? FundingText.Ordinal(paidOn) : 0;
        PaidRange = source.DatePaid is { } paidAt ? FundingText.Ordinal(paidAt) : null;
        Entered = FundingText.Stamp(source.CreatedOn);
        EnteredRange = FundingText.EnteredRange(source.CreatedOn);
        Status = source.StatusDisplay;
        CreditTag = FundingText.CreditTag(source.IsCredit, Status);
        // The hold stage is checked first, so a sent-back claim shows that line even when its
        // status is Pay in advance or Refunded.
        StatusSub = source.Payment.HoldStage == ClaimHoldStage.SentBackByPayments
            ? "On hold — sent back by payments"
            : source.StatusDisplay == "Pay in advance" ? "before the service"
            : source.StatusDisplay == "Refunded" ? "returned to the funder"
            : null;
        InvoiceStatus = source.InvoiceStatusDisplay;
        Tone = FundingText.ClaimTone(source.ReviewStatus, source.Status);
        Reference = FundingText.Or(source.Reference);
    }

}

/// <summary>
/// One contractor collapsed one-row-per-credential — the shape the People
/// centre's list and the click-to-sort header both work in. Reads
/// <see cref="FundingContractorDto"/> and nothing else.
/// </summary>
public sealed class ContractorRow
{
    public FundingContractorDto Source { get; }
    public int Id => Source.Id;
    public int[] TeamIds => Source.TeamIds;

    public bool Inactive => Source.IsInactive;
    public bool IsProvider => Source.IsProvider;

    /// <summary>The second line of the cell, and when it is absent the
    /// stretched cell turns the entity's own legal name into that line — which
    /// put the same name in the row twice. The label above already says kind.</summary>
    public string? Sub => IsProvider ? "Provider — on every client" : Inactive ? "inactive" : null;

    public string Name { get; }
    public string Company { get; }
    public string Phone { get; }
    public string Email { get; }
    public string Ird { get; }

    /// Keeps the provider pinned first under every sort, on the same shim the
    /// authorisations sweep uses — so a click's direction cannot fling it away.
    public string NameSort => (IsProvider ? " " : "") + Name;

    public ContractorRow(FundingContractorDto source)
    {
        Source = source;
        Name = source.Name;
        Company = FundingText.Or(source.CompanyName);
        Phone = FundingText.Or(source.Mobile);
        Email = FundingText.Or(source.Email);
        Ird = FundingText.Or(source.IrdNumber);
    }
}

/// <summary>
/// One row per PAYMENT INFORMATION — the table's own grain — rather than per
/// client's funded line. One client can hold several records for one pair: the
/// detail drawer always edited the right one, but the table offered only a
/// line click, and bulk Set GST silently updated one record of the several its
/// rows selected.
/// </summary>
public sealed class PaymentRow
{
    public FundingPaymentRowDto Source { get; }
    public int Id => Source.Id;
    public int[] TeamIds => Source.TeamIds;
    /// Ended clients are history, not absence.
    public bool Archived => Source.IsArchived;

    public string Status { get; }
    public FundingTone Tone { get; }
    public string Client { get; }
    public string Codes { get; }
    public string Payee { get; }
    public string BankAccount { get; }
    /// Particulars · Code · Reference — the identifier IS the line.
    public string BankSub { get; }
    public string Purpose { get; }
    /// "As claimed" for the zeroed master default — later claims refine it.
    public string Rate { get; }
    public string RateSub { get; }
    public decimal RateSort => Source.Rate;
    public string Gst { get; }
    public string Direct { get; }

    public PaymentRow(FundingPaymentRowDto source)
    {
        Source = source;
        Client = source.ClientName;
        Codes = string.IsNullOrWhiteSpace(source.ClientServiceCodes)
            ? "no funded line running"
            : source.ClientServiceCodes!;
        Payee = source.PayeeName;
        BankAccount = FundingText.Or(source.BankAccount);
        // Each of the three parts goes through Or separately, so a missing part keeps its slot and
        // the line always has three segments.
        BankSub = string.Join(" · ", new[] { source.Particulars, source.Code, source.Reference }
            .Select(FundingText.Or));
        Purpose = source.PurposeDisplay;
        // A zero or negative rate is the unset default and reads "As claimed", never "$0.00".
        Rate = source.Rate <= 0m ? "As claimed" : FundingText.Cents(source.Rate);
        RateSub = source.FrequencyDisplay;
        Gst = source.GstRegistered ? "Yes" : "No";
        Direct = source.PayDirect ? "Yes" : "No";
        Status = source.ReviewStatusDisplay;
        Tone = FundingText.PaymentReviewTone(source.ReviewStatus);
    }
}
