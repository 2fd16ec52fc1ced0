/*
 * Turns funding data for a client profile into display rows and figure blocks for the funding
 * views. The data covers ledger and deposit movements, service documents, claims, accruals,
 * planned purchases, payment arrangements, rates and admin percentage history. Most methods map
 * DTOs to grid-row records and leave wording to FundingText and decisions to LedgerRules,
 * ClientFundingRules and ClientServicesRules. For the document picker, Chips builds and sorts one
 * chip per funding-carrying document. Bar, BackToCurrent and ClaimSearchOrder then work on that
 * sorted list and the selected chip. HeadFigures and Information both use ProjectedOn, so a
 * projection only counts when it was made for the same service document.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile;

public static class ProfileFunding
{
    /// <summary>
    /// The input is reversed before mapping, so rows come out in the opposite order to the one
    /// given. Each row's balance is carried over from its LedgerRow and is not recalculated here.
    /// </summary>
    public static List<LedgerGridRow> Ledger(IEnumerable<LedgerRow> rows, LedgerViewer viewer) =>
        rows.Reverse().Select(r => LedgerRowOf(r, viewer)).ToList();

    /// <summary>
    /// The movement amount is negated and its GST added unless the GST was never split. For
    /// example, Amount -100 with Gst 15 gives 115, or 100 when GstUnsplit is set.
    /// </summary>
    private static decimal IncludingGst(LedgerMovement m) => -m.Amount + (m.GstUnsplit ? 0 : m.Gst);

    /// <summary>
    /// Sums only the rows passed in, so the totals follow whatever subset the grid is showing.
    /// </summary>
    public static (decimal Claim, decimal ClaimGst, decimal Total) LedgerTotals(IEnumerable<LedgerGridRow> shown)
    {
        // The sequence is summed twice, so a lazy input is materialised once here rather than
        // enumerated twice. An existing collection is used as it is.
        var rows = shown as IReadOnlyCollection<LedgerGridRow> ?? shown.ToList();
        var claim = rows.Sum(r => r.ClaimValue);
        var gst = rows.Sum(r => r.ClaimGst);
        // Total is claim value plus claim GST; for example, 200 and 30 give 230.
        return (claim, gst, claim + gst);
    }

    private static LedgerGridRow LedgerRowOf(LedgerRow row, LedgerViewer viewer)
    {
        var m = row.Movement;
        // One-sided and exchange movements get fixed text without any permission check. Other
        // movements ask LedgerRules whether this viewer may see the counterparty. A permitted but
        // blank counterparty reads "Not recorded", and a hidden one reads "Not shown".
        var counterparty = m.Kind == LedgerMovementKind.OneSided ? "Nobody paid"
            : m.Kind == LedgerMovementKind.Exchange ? "—"
            : LedgerRules.MaySeeCounterparty(m, viewer) ? (string.IsNullOrWhiteSpace(m.Counterparty) ? "Not recorded" : m.Counterparty)
            : "Not shown";
        // Arguments are positional, so their order must match the LedgerGridRow constructor. The
        // GST text exists only for claim-linked movements and is chosen in this order: IRD part,
        // unsplit GST, split GST, no GST. A missing balance becomes the text "—" with a numeric
        // key of -1. For exchanges, the final value is the movement's calendar day minus six days.
        return new(
            m.Id, LedgerRules.KindLabel(m.Kind), KindTone(m.Kind),
            Stamp(m.Date), m.Date.Ordinal(), m.HasMoveDate, Stamp(m.EnteredDate),
            counterparty, m.Detail.Or(), NullIfEmpty(m.Period), m.Kind == LedgerMovementKind.OneSided ? m.Amount.Cents() : LedgerRules.Signed(m.Amount, FundingText.Cents), m.Amount,
            m.ClaimId is null ? null
                : m.IrdPart > 0 ? m.IrdPart.Cents() + " to IRD"
                : m.GstUnsplit ? "GST not split on this record"
                : m.Gst != 0 ? "GST " + m.Gst.Cents() + " of " + IncludingGst(m).Cents() : "No GST",
            m.Status, ProfileServices.ToneKey(FundingText.MovementTone(m.Status)), m.Reference.Or(), m.Note,
            row.Balance?.Cents() ?? "—", row.Balance ?? -1, LedgerRules.Opens(m), m.PaidInto ?? "—", m.PaidIntoSub, m.EnteredDate.Ordinal(),
            m.HasMoveDate ? Stamp(m.Date) : m.Settled ? "Not recorded" : m.Kind == LedgerMovementKind.Exchange ? "—" : "Not paid",
            m.ClaimValue, m.ClaimGst, m.ClaimId is not null && !m.GstUnsplit ? m.Gst : null, m.ClaimId is not null ? IncludingGst(m) : null,
            m.Kind == LedgerMovementKind.Exchange,
            m.Kind == LedgerMovementKind.Exchange ? m.Date.Date.AddDays(-6) : null);
    }

    /// <summary>
    /// Kinds not listed get a null tone.
    /// </summary>
    private static string? KindTone(LedgerMovementKind kind) => kind switch
    {
        LedgerMovementKind.Claim => "accent",
        LedgerMovementKind.Refund => "success",
        LedgerMovementKind.Investment => "success",
        _ => null
    };

    /// <summary>
    /// Uses the same reversal as Ledger. The bank reference line is added only when a non-blank
    /// reference exists.
    /// </summary>
    public static List<DepositGridRow> Deposit(IEnumerable<DepositRow> rows) =>
        rows.Reverse().Select(r => new DepositGridRow(
            r.Movement.Id, FundingText.Day(r.Movement.Date), r.Movement.Date.Ordinal(),
            r.Movement.What, r.Movement.Detail, r.Movement.Reference.Or(),
            LedgerRules.Signed(r.Movement.Amount, FundingText.Cents), r.Movement.Amount,
            r.Balance.Cents(), r.Balance,
            string.IsNullOrWhiteSpace(r.Movement.BankReference) ? null : "Bank reference " + r.Movement.BankReference)).ToList();

    /// <summary>
    /// Chips are grouped by line. A line is live if any of its chips is not earlier, and ended if
    /// all of them are, so every group falls into exactly one of the two lists.
    /// </summary>
    public static FundingBar Bar(IReadOnlyList<FundingDocChip> chips, FundingDocChip? selected, Func<FundingDocChip,
        string> summary, Func<int, string> nascNote)
    {
        // GroupBy keeps groups in order of first appearance and chips in input order. So group[0],
        // First and the chip order all follow the order Chips produced.
        var grouped = chips.GroupBy(c => c.LineId).Select(g => g.ToList()).ToList();
        var live = grouped.Where(g => g.Any(c => !c.IsEarlier)).ToList();
        var ended = grouped.Where(g => g.All(c => c.IsEarlier)).ToList();
        var pickedLine = selected is null ? null : grouped.FirstOrDefault(g => g[0].LineId == selected.LineId);
        // Contains compares list references, which works because pickedLine is taken from the same
        // grouped lists.
        var pickedEnded = pickedLine is not null && ended.Contains(pickedLine);

        var chipsOut = new List<ServiceBarChip>();
        // Gives one chip per live line: the selected chip if it belongs to that line, otherwise
        // the line's first chip that is not earlier.
        foreach (var group in live)
        {
            // Never two chips for one line. Inside a line the picked one stands for
            // it; every other period is reached through that line's search.
            var item = selected is not null && group[0].LineId == selected.LineId ? selected
                : group.First(c => !c.IsEarlier);
            // A chip is marked picked only when its document matches the selected document, not
            // merely the same line.
            chipsOut.Add(BarChip(item, selected?.DocumentId == item.DocumentId, false, summary, nascNote));
        }
        // A selected chip on an ended line is added after all live chips, marked both as picked
        // and as an ended service.
        if (pickedEnded && selected is not null)
        {
            chipsOut.Add(BarChip(selected, true, true, summary, nascNote));
        }

        var pickedLineItems = new List<ServiceBarItem>();
        var pickedLineMore = string.Empty;
        // The period list is built only when the picked line has more than one chip. It is sorted
        // by newest start date, then newest end date, with the selected document flagged.
        if (selected is not null && pickedLine is not null && pickedLine.Count > 1)
        {
            pickedLineItems = pickedLine.OrderByDescending(c => c.StartDate).ThenByDescending(c => c.EndDate)
                .Select(c => new ServiceBarItem(c.DocumentId.ToString(System.Globalization.CultureInfo.InvariantCulture), c.Period,
                    summary(c), c.DocumentId == selected.DocumentId)).ToList();
            var others = pickedLine.Count - 1;
            var earlier = pickedLine.Count(c => c.IsEarlier);
            // "N earlier" is used only when the selection is not earlier and every other chip on
            // the line is earlier. For example, three chips with two earlier give "2 earlier", but
            // if one of the others is a future period the text becomes "2 others".
            pickedLineMore = selected.IsEarlier || earlier != others
                ? $"{others} {(others == 1 ? "other" : "others")}"
                : $"{earlier} earlier";
        }
        // Each ended line, apart from one already shown as the picked chip, becomes a single
        // entry. Its id comes from the chip with the latest end date, and its range runs from the
        // earliest start to the latest end, followed by a count of periods.
        var earlierEntryItems = ended.Where(g => !pickedEnded || !ReferenceEquals(g, pickedLine))
            .Select(g =>
            {
                var newest = g.OrderByDescending(c => c.EndDate).First();
                var range = FundingText.Range(g.Min(c => c.StartDate), g.Max(c => c.EndDate));
                return new ServiceBarItem(newest.DocumentId.ToString(System.Globalization.CultureInfo.InvariantCulture), newest.Line,
                    range + " · " + FundingText.Plural(g.Count, "period", "periods"), false);
            }).ToList();
        // True only when the selection is an earlier chip and at least one live line exists.
        var weekBack = selected is not null && selected.IsEarlier && live.Count > 0;
        return new FundingBar(chipsOut, pickedLineItems, pickedLineMore, weekBack, earlierEntryItems);
    }

    /// <summary>The chip to leave back on: the current period of the line you came from.</summary>
    public static FundingDocChip? BackToCurrent(IReadOnlyList<FundingDocChip> chips, FundingDocChip? selected) =>
        // The current period of the line you came from, whichever document was
        // open when you searched.
        chips.FirstOrDefault(c => !c.IsEarlier && c.LineId == selected?.LineId && c.State == "Current")
        // Otherwise any period of that line ...
        ?? chips.FirstOrDefault(c => !c.IsEarlier && c.LineId == selected?.LineId)
        // ... then any other line's current period ...
        ?? chips.FirstOrDefault(c => c.State == "Current")
        // ... then the first line you can carry on from.
        ?? chips.FirstOrDefault(c => !c.IsEarlier);

    /// <summary>
    /// Earlier chips show their end day and are labelled as an ended service or an earlier period,
    /// and their last flag is false. Live chips add the summary text. An unpicked live chip shows
    /// only the part of the summary before the first " · ", or the whole summary when it has no
    /// separator.
    /// </summary>
    private static ServiceBarChip BarChip(FundingDocChip chip, bool picked, bool endedService,
        Func<FundingDocChip, string> summary, Func<int, string> nascNote)
    {
        // Formatted with the invariant culture, so the id text matches the ServiceBarItem ids
        // built in Bar whatever the current culture.
        var id = chip.DocumentId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (chip.IsEarlier)
        {
            return new ServiceBarChip(id, chip.Line, chip.Period, "ended " + FundingText.Day(chip.EndDate),
                chip.State, picked, endedService ? "Ended service" : "Earlier period", nascNote(chip.LineId), false);
        }
        var detail = summary(chip);
        return new ServiceBarChip(id, chip.Line, chip.Period, chip.State + " · " + detail,
            picked ? chip.State : detail.Split(" · ")[0], picked, null, nascNote(chip.LineId), true);
    }

    /// <summary>
    /// Lines are put in InLineOrder first. place records each line's position for sorting, and
    /// ToDictionary throws if two lines share an id.
    /// </summary>
    public static List<FundingDocChip> Chips(IEnumerable<ServiceLineDetailDto> lines, DateTime today)
    {
        var chips = new List<FundingDocChip>();
        var ordered = ClientServicesRules.InLineOrder(lines, today);
        var place = ordered.Select((l, i) => (l.Id, i)).ToDictionary(p => p.Id, p => p.i);
        foreach (var line in ordered)
        {
            // Documents that CarriesFunding rejects produce no chip.
            foreach (var doc in line.Documents.Where(ClientFundingRules.CarriesFunding))
            {
                // The status is worked out once and used for both the DocLine text and State.
                // Chips and BackToCurrent compare State with "Current" and "Future".
                var status = ClientServicesRules.DocumentStatus(doc, today);
                chips.Add(new FundingDocChip(doc.Id, line.Id, line.ServiceTypeName, line.ServiceTypeCode,
                    FundingText.Range(doc.StartDate, doc.EndDate), doc.DocumentTypeDisplay + " · " + status,
                    ClientFundingRules.ChipSummary(doc, today), status,
                    ClientFundingRules.IsEarlier(doc, today), line.AllowsClaims, doc.EndDate, doc, doc.StartDate));
            }
        }
        // Sort order: live chips before earlier ones, then Current, Future and other states, then
        // line order for live chips only, then latest end date first. Earlier chips therefore
        // ignore line position.
        return chips.OrderBy(c => c.IsEarlier)
            .ThenBy(c => c.State == "Current" ? 0 : c.State == "Future" ? 1 : 2)
            .ThenBy(c => c.IsEarlier ? 0 : place[c.LineId])
            .ThenByDescending(c => c.EndDate).ToList();
    }

    /// <summary>The order the jump-search offers chips in.</summary>
    public static IEnumerable<FundingDocChip> ClaimSearchOrder(IReadOnlyList<FundingDocChip> chips, FundingDocChip? shown)
    {
        // Chips for the shown document move to the front and the rest keep their relative order.
        // With no shown chip, or one not in the list, the order is unchanged.
        return shown is not null && chips.Any(c => c.DocumentId == shown.DocumentId)
            ? chips.Where(c => c.DocumentId == shown.DocumentId).Concat(chips.Where(c => c.DocumentId != shown.DocumentId))
            : chips;
    }

    /// <summary>
    /// Searches both support and administration claims for the id.
    /// </summary>
    public static bool Holds(ServiceDocumentClaimsDto claims, int claimId) =>
        claims.SupportClaims.Concat(claims.AdministrationClaims).Any(c => c.Id == claimId);

    /// <summary>
    /// Unsettled splits the support claims into a pending total and a future total. Any figure that
    /// is zero or negative is toned muted.
    /// </summary>
    public static List<FundingHeadFigure> HeadFigures(ServiceDocumentClaimsDto claims, SupportProjectionDto? projection = null)
    {
        var (pendingTotal, future) = ClientFundingRules.Unsettled(claims.SupportClaims);
        var projected = ProjectedOn(claims, projection);
        // With no matching projection the deduction is 0. For example, SupportLeft 1000 with a
        // projection of 250 leaves 750.
        var remaining = claims.Pots.SupportLeft - projected.GetValueOrDefault();
        return
        [
            new("Pending", FundingText.Money(pendingTotal), pendingTotal > 0 ? null : "muted"),
            new("Future", FundingText.Money(future), future > 0 ? null : "muted"),
            new("Projected", projected?.Money() ?? "—", projected is > 0 ? null : "muted"),
            new("Remaining", FundingText.Money(remaining), FundingText.Owed(remaining, claims.Pots.SupportCarriedOnBelowZero) ? "bad" : null)
        ];
    }

    /// <summary>The projection's total, when the projection was made for this document.</summary>
    private static decimal? ProjectedOn(ServiceDocumentClaimsDto claims, SupportProjectionDto? projection) =>
        projection?.ServiceDocumentId == claims.ServiceDocumentId ? projection.Total : null;

    public static FundingInformation Information(ServiceDocumentClaimsDto claims, FundingDocChip chip, DateTime today, SupportProjectionDto? projection = null)
    {
        var pots = claims.Pots;
        // Paid and pending segments are worked out from the counted claims; the third segment is
        // discarded.
        var (paid, pending, _) = ClientFundingRules.RingSegments(pots, ClientFundingRules.Counted(claims));
        // A projection made for another document counts as 0 here.
        var projected = ProjectedOn(claims, projection) ?? 0;
        var remaining = pots.SupportLeft - projected;
        var (pace, rateNote) = ClientFundingRules.Pace(claims, today);

        // When administration is withheld, the two administration lines are left out and only the
        // allocation and spendable lines appear.
        IReadOnlyList<FundingFact> allocationFacts = !claims.AdministrationWithheld
            ?
            [
                new FundingFact("Annual allocation authorised", FundingText.Money(pots.AnnualAllocation), null),
                new FundingFact($"Administration at {pots.AdminPercentage:0.##}%", "− " + FundingText.Money(pots.AdminSetAside), "muted"),
                new FundingFact("Administration drawn so far", FundingText.Money(pots.AdminSpent) + " of " + FundingText.Money(pots.AdminSetAside), "muted"),
                new FundingFact("Allocation to spend", FundingText.Money(pots.Spendable), null)
            ]
            : [
                new FundingFact("Annual allocation authorised", FundingText.Money(pots.AnnualAllocation), null),
                new FundingFact("Allocation to spend", FundingText.Money(pots.Spendable), null)
            ];
        var allocation = new FundingBlock("Allocation", allocationFacts);

        List<FundingFact> spendFacts =
        [
            new("Paid", FundingText.Money(paid), null),
            new("Pending and future claims", FundingText.Money(pending), pending > 0 ? "warn" : "muted")
        ];
        // The projected fact appears only when the projection is positive; the ring at 233 uses
        // the same rule.
        if (projected > 0)
        {
            spendFacts.Add(new FundingFact("Projected", FundingText.Money(projected), "warn"));
        }
        spendFacts.Add(new FundingFact("Remaining", FundingText.Money(remaining), FundingText.Owed(remaining, pots.SupportCarriedOnBelowZero) ? "bad" : null));
        // The carried-on note appears only when some support was carried on below zero.
        if (pots.SupportCarriedOnBelowZero > 0)
        {
            spendFacts.Add(new FundingFact(FundingText.NotOwed(pots.SupportCarriedOnBelowZero), "An invoice run's credit was carried on. The funder has paid it.", "muted"));
        }
        var spend = new FundingBlock("Spend", spendFacts);

        List<FundingFact> ring =
        [
            new("Spent", FundingText.Money(paid), "spent"),
            new("Pending", FundingText.Money(pending), "pending")
        ];
        if (projected > 0)
        {
            ring.Add(new FundingFact("Projected", FundingText.Money(projected), "projected"));
        }
        ring.Add(new FundingFact("Remaining", FundingText.Money(remaining), "remaining"));

        // With no spend rate, one placeholder fact replaces the pace block. When WeeksRemaining is
        // 0, the labels and values switch to "None left" and "Ended".
        var pacing = claims.SpendRate is { } rate
            ? new FundingBlock("Pace",
            [
                new FundingFact("Spent a fortnight, average so far", FundingText.Money(rate.FortnightlyActual), rate.IsOverspending ? "bad" : null),
                new FundingFact(rate.WeeksRemaining == 0 ? "To spend a fortnight" : "To spend a fortnight for the rest of the term",
                    rate.WeeksRemaining == 0 ? "None left" : FundingText.Money(rate.FortnightlySustainable), "muted"),
                new FundingFact("Weeks left", rate.WeeksRemaining == 0 ? "Ended" : rate.WeeksRemaining.ToString(), null),
                new FundingFact("Next funding review", FundingText.Day(rate.ReviewDate), "muted")
            ])
            : new FundingBlock("Pace", [new FundingFact("Spend rate", "The term is over — there is no pace to state", "muted")]);

        // The title takes the part of DocLine before its first " · ". The projected arc is capped
        // at the room left after paid and pending. For example, spendable 1000, paid 600 and
        // pending 300 leave 100, so a projection of 250 draws an arc of 100.
        return new FundingInformation(
            $"{chip.Line} · {chip.DocLine.Split(" · ")[0]} · {FundingText.Range(claims.StartDate, claims.EndDate)}",
            pace, rateNote,
            ClientFundingRules.Arc(paid, pots.Spendable),
            ClientFundingRules.Arc(pending, pots.Spendable),
            ClientFundingRules.Arc(Math.Min(projected, Math.Max(0, pots.Spendable - paid - pending)), pots.Spendable),
            FundingText.Money(remaining), FundingText.Money(pots.Spendable), ring, [allocation, spend, pacing],
            ClientFundingRules.WhereItWent(ClientFundingRules.Counted(claims)),
            "paid claims on this service authorisation, " + FundingText.Money(paid) + " in total");
    }

    /// <summary>
    /// Each row's running balance is the claim's own RemainingAfter.
    /// </summary>
    public static List<FundingClaimRow> Claims(IEnumerable<ServiceClaimListDto> claims) =>
        claims.Select(c => Row(c, c.RemainingAfter)).ToList();

    /// <summary>
    /// The signed impact comes from ClientFundingRules and drives the sign prefix, the positive
    /// flag and nothing else.
    /// </summary>
    private static FundingClaimRow Row(ServiceClaimListDto c, decimal? balance)
    {
        var impact = ClientFundingRules.SignedAmount(c);
        var date = Stamp(c.Date);
        var dateOrdinal = c.Date.Ordinal();
        // With no paid date, the text falls back to a dash and the sort key to 0.
        var paid = c.DatePaid.Map(Stamp) ?? "—";
        var paidOrdinal = c.DatePaid.Map(FundingText.Ordinal) ?? 0;
        var settled = Stamp(ClientFundingRules.SettledOn(c));
        var settledOrdinal = ClientFundingRules.SettledOn(c).Ordinal();
        var payee = c.PayeeName.Or();
        string? payeeTag = c.PayeeArchived ? "retired payee" : c.AutoGenerated ? "auto-generated" : null;
        var purpose = c.PurposeDisplay.Or();
        var period = FundingText.Range(c.ClaimStartDate, c.ClaimEndDate);
        var periodOrdinal = c.ClaimStartDate.Ordinal();
        var cents = c.AmountExcludingGst.Cents();
        var value = c.AmountExcludingGst;
        // GST text follows the same order as the ledger rows: unsplit, then split with its
        // GST-inclusive total, then "No GST".
        var gst = c.GstUnsplit ? "GST not split on this record"
            : c.Gst != 0 ? "GST " + c.Gst.Cents() + " of " + (c.AmountExcludingGst + c.Gst).Cents() : "No GST";
        var status = c.StatusDisplay;
        var statusTone = ProfileServices.ToneKey(FundingText.ClaimTone(c.Status));
        var reference = c.Reference.Or();
        string? note = null;
        // Negative impacts get a minus sign and a space before the absolute amount.
        var signed = (impact < 0 ? "− " : "") + Math.Abs(impact).Cents();
        var positive = impact > 0;
        var running = balance?.Cents() ?? "—";
        // A missing balance gets a sort key of -1. Withheld claims pass 0 as the last value, and
        // all other claims pass their amount excluding GST.
        return new FundingClaimRow(c.Id, date, dateOrdinal, paid, paidOrdinal, settled, settledOrdinal, payee, payeeTag, purpose, period, periodOrdinal, cents, value, gst, status,
            statusTone, reference, note, signed, positive, running, balance ?? -1,
            c.Status == ServiceClaimStatus.Withheld ? 0 : c.AmountExcludingGst);
    }

    /// <summary>
    /// Only accrual-purpose claims that draw down funding are included. They are sorted by date,
    /// then by id, so the running total has a fixed order when dates tie.
    /// </summary>
    public static List<AccrualRow> Accrual(IEnumerable<ServiceClaimListDto> claims)
    {
        var rows = new List<AccrualRow>();
        decimal running = 0;
        foreach (var c in claims.Where(c => c.FundingPurpose == FundingPurpose.Accrual && c.DrawsDownFunding)
            .OrderBy(c => c.Date).ThenBy(c => c.Id))
        {
            var value = c.AmountExcludingGst;
            // A running total that accumulates in that order; for example, 100 and then -40 give
            // 100 and then 60.
            running += value;
            // The description uses notes, then reference, then a fixed fallback. Positive values
            // fill the first amount column and negative ones the second, so a zero value fills
            // neither.
            rows.Add(new AccrualRow(c.Id, Stamp(c.Date), c.Date.Ordinal(), c.PeriodLabel,
                c.Notes is { Length: > 0 } notes ? notes : c.Reference is { Length: > 0 } reference ? reference : "Accrual movement",
                value > 0 ? value.Cents() : null, value < 0 ? "− " + Math.Abs(value).Cents() : null,
                value, running.Cents(), running));
        }
        return rows;
    }

    /// <summary>
    /// A blank life domain reads "Not recorded", and inactive purchases are labelled "Stopped" with
    /// no tone.
    /// </summary>
    public static List<PlannedRow> Planned(IEnumerable<PlannedPurchaseDto> purchases) =>
        purchases.Select(p => new PlannedRow(p.Id, p.Name, NullIfEmpty(p.Description), p.CategoryDisplay, p.Amount.Cents(), p.FrequencyDisplay, p.Amount, p.LifeDomain is { Length: > 0 } domain ? domain : "Not recorded",
            p.IsActive ? "Active" : "Stopped", p.IsActive ? "ok" : null, FundingText.Day(p.DateCreated), p.DateCreated.Ordinal())).ToList();

    /// <summary>
    /// Active arrangements come before archived ones, then they are sorted by name ignoring case.
    /// Particulars, code and reference are joined without blanks, giving null when all are blank. A
    /// rate of zero or less reads "Per invoice". For unarchived rows, any review status other than
    /// Confirmed or NotRequired is toned warn.
    /// </summary>
    public static List<FundingPaymentRow> Payments(IEnumerable<PaymentArrangementDto> arrangements) =>
        arrangements.OrderBy(a => a.IsArchived).ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase).Select(a => new FundingPaymentRow(
            a.Id, a.Name, a.IsArchived ? "older claims still name it" : NullIfEmpty(a.LinkedTo), a.TypeDisplay,
            a.BankAccount.Or(), NullIfEmpty(string.Join(" · ", new[] { a.Particulars, a.Code, a.Reference }.Where(s => !string.IsNullOrWhiteSpace(s)))),
            a.PurposeDisplay.Or(), a.Rate <= 0 ? "Per invoice" : string.IsNullOrWhiteSpace(a.RateDisplay) ? a.Rate.Cents() : a.RateDisplay,
            NullIfEmpty(a.FrequencyDisplay), a.Rate, a.GSTRegistered ? "Yes" : "No", a.PayDirect ? "Yes" : "No",
            a.IsArchived ? "Archived" : a.ReviewStatusDisplay,
            a.IsArchived ? null : a.ReviewStatus switch { PaymentReviewStatus.Confirmed => "ok", PaymentReviewStatus.NotRequired => null, _ => "warn" },
            a.IsArchived, a.IsProvider || a.Type == PaymentInformationType.Provider, NullIfEmpty(a.PayeePhone), NullIfEmpty(a.PayeeEmail))).ToList();

    /// <summary>Where to reach a payee; "Not on file" is said, never a dash.</summary>
    public static (string Phone, string? Email) Contact(FundingPaymentRow row) =>
        row is { Phone: { } phone, Email: { } email } ? (phone, email)
        : row.Phone is { } p2 ? (p2, null)
        : row.Email is { } e2 ? (e2, null)
        : ("Not on file", null);

    /// <summary>True when no payee on file is an active provider.</summary>
    public static bool MissesProvider(IEnumerable<FundingPaymentRow> rows) =>
        !rows.Any(r => r.IsProvider && !r.IsArchived);

    /// <summary>
    /// Returns a new list either way, so callers can modify it without touching the input.
    /// </summary>
    public static List<FundingPaymentRow> Shown(IEnumerable<FundingPaymentRow> rows, bool showArchived) =>
        showArchived ? rows.ToList() : rows.Where(r => !r.IsArchived).ToList();

    /// <summary>
    /// The archived count appears only on the "Show" label.
    /// </summary>
    public static string ArchivedToggle(int archived, bool showing) => showing ? "Hide archived" : $"Show archived ({archived})";

    /// <summary>
    /// Only configured rates are shown. A zero value reads "Not set" and is flagged, except for
    /// percent and bool formats, where zero is shown as a real value.
    /// </summary>
    public static List<RateCard> Rates(ServiceLineFundingDto funding) => funding.Rates.Where(r => r.IsConfigured).Select(
        r => r.Value == 0 && r.ValueFormat is not ("percent" or "bool")
            ? new RateCard(r.Label, "Not set", RateNote(funding, r), true)
            : new RateCard(r.Label, ClientFundingRules.RateValue(r), RateNote(funding, r), false)).ToList();

    /// <summary>
    /// For rates limited until client access, the setup-fee card note is used when there is one,
    /// with any not-due note appended after a colon. Otherwise the general rate note applies.
    /// </summary>
    private static string? RateNote(ServiceLineFundingDto funding, ServiceRateDto rate) =>
        rate.LimitType == ServiceLimitType.UntilClientAccess
            ? SetupFeeRules.CardNote(funding.SetupFeeState, funding.SetupFeeChargedOn, funding.SetupFeeNotDueAt, funding.SetupFeeNotDueBy) is { } state
                ? funding.SetupFeeNotDueNote is { Length: > 0 } note ? state + ": " + note : state
                : ClientFundingRules.RateNote(rate)
            : ClientFundingRules.RateNote(rate);

    /// <summary>
    /// An entry counts as future only when it is not current and its start date is after today's
    /// local date.
    /// </summary>
    public static List<AdminPercentRow> AdminPercentages(ServiceLineFundingDto funding) =>
        funding.AdminPercentageHistory.Select(e =>
        {
            var future = !e.IsCurrent && e.StartDate.Date > DateTime.Today;
            return new AdminPercentRow(e.Id, e.Percentage.ToString("0.##") + "%",
                e.EndDate is { } end ? FundingText.Range(e.StartDate, end) : "From " + FundingText.Day(e.StartDate),
                e.IsCurrent ? "Current" : future ? "Not yet in force" : "Superseded",
                e.IsCurrent ? "current" : future ? "next" : "old",
                !e.InUse,
                FundingText.Day(e.StartDate));
        }).ToList();

    /// <summary>The account named on the funding setup, for the band to say when a doc leaves it unset.</summary>
    public static string? FundingAccount(ServiceLineFundingDto? funding) =>
        funding is null || string.IsNullOrWhiteSpace(funding.BankAccount)
            ? null
            : funding.BankAccount + (string.IsNullOrWhiteSpace(funding.BankAccountName) ? string.Empty : $" ({funding.BankAccountName})");

    /// <summary>
    /// Whitespace-only text also becomes null.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
    /// <summary>
    /// A method-group wrapper, so it can be passed directly to Map.
    /// </summary>
    private static string Stamp(DateTime date) => FundingText.Stamp(date);
}
