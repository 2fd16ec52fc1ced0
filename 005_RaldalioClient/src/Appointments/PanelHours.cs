using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// What the Hours panel shows, worked out before the view renders it: every chip, gap, remainder, bar
/// width and tick, as strings a panel puts straight into its markup.
/// </summary>
public static class PanelHours
{
    /// <summary>The roster view's culture, so dates and numbers read the same everywhere.</summary>
    private static CultureInfo En => RosterView.En;

    /// <summary>One hours measure, as the centre writes it: two decimal places, trailing ones dropped, so 6 h, 7.5 h and 5.33 h.</summary>
    public static string H(double hours) => One(hours) + " h";

    /// <summary>Kilometres, one decimal place, thousands separated: 472.0 km, 1,200.0 km.</summary>
    public static string Km(decimal km) =>
        Math.Round(km, 1, MidpointRounding.AwayFromZero).ToString("#,##0.0", En) + " km";

    /// <summary>Two places, midpoints rounded away from zero.</summary>
    private static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Two decimal places with the trailing zeros dropped -- 7.50 reads 7.5, 6.00 reads 6.
    /// </summary>
    private static string One(double v)
    {
        double places = Round2(v);
        // Rounding a small negative such as −0.004 yields −0, which would otherwise format with a
        // minus sign.
        double whole = places == 0 ? 0 : places; // -0 formats as 0; -12.34 keeps its sign
        return whole.ToString("#,##0.##", En);
    }

    /// <summary>
    /// A staff member's name for the panel's headline: "Hours · " and the full name in the centre, the
    /// shortened name on the rail.
    /// </summary>
    public static string StaffTitle(string name, bool rail) =>
        rail ? ShortName(name) : "Hours · " + name;

    /// <summary>
    /// A client's name for the funded hours headline: the name alone on the rail, "Funded hours · " and
    /// the name in the centre.
    /// </summary>
    public static string FundedTitle(string name, bool rail) =>
        rail ? name : "Funded hours · " + name;

    /// <summary>First name and surname initial, or the trimmed name itself where there is no surname to shorten.</summary>
    public static string ShortName(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Only the first and last words are used, so middle names drop out: "Ana Maria Lopez"
        // becomes "Ana L".
        return parts.Length >= 2 ? parts[0] + " " + parts[^1][..1] : name.Trim();
    }

    /// <summary>The staff strip's segmented control word for a range.</summary>
    public static string RangeWord(ApptStaffHoursRange range, bool rail) => range switch
    {
        ApptStaffHoursRange.LastWeek => "Week",
        _ => rail ? "2 wk" : "Fortnight",
    };

    /// <summary>The funded strip's segmented control word for a range.</summary>
    public static string RangeWord(ApptFundedHoursRange range) =>
        range == ApptFundedHoursRange.LastWeek ? "Week" : "Period";

    /// <summary>The line under a staff strip that names the period it reads; the rail shows the label alone.</summary>
    public static string PeriodLine(ApptStaffHoursDto d, bool rail) =>
        rail
            ? d.PeriodLabel
            : (d.Range == ApptStaffHoursRange.LastWeek ? "Week " : "Pay period ") + d.PeriodLabel;

    /// <summary>The client's counterpart to <see cref="PeriodLine(ApptStaffHoursDto, bool)"/>.</summary>
    public static string PeriodLine(ApptFundedHoursDto d, bool rail) =>
        rail
            ? d.PeriodLabel
            : (d.Range == ApptFundedHoursRange.LastWeek ? "Week " : "Period ") + d.PeriodLabel;

    /// <summary>
    /// The chip beside a staff member's headline, by status; no status, no chip.
    /// </summary>
    public static PanelChip? StaffChip(StaffHoursStatus? status) => status switch
    {
        StaffHoursStatus.Under => new("Under", "warn"),
        StaffHoursStatus.OnTarget => new("On target", "ok"),
        StaffHoursStatus.Over => new("Over", "error"),
        _ => null,
    };

    /// <summary>
    /// The staff model's figures put in their panel order: the chip and the target it faced, the
    /// headline over its denominator, the gap, the bar and its marks, the persistence, the parts,
    /// and the working behind the status.
    /// </summary>
    public static PanelPaid Paid(ApptStaffHoursDto d, bool rail)
    {
        PanelChip? chip = StaffChip(d.Status);
        double? target = d.AvailableTargetHours;
        return new()
        {
            Chip = chip,
            NoTarget = chip is null ? d.NoTargetReason : null,
            Tone = chip?.Tone is "warn" or "error" ? chip.Tone : null,
            Headline = H(d.PaidHours),
            Measure = target is double t ? rail ? "/ " + H(t) : "paid of " + H(t) + " target" : "paid",
            StatusLine = chip is not null && d.StatusGapHours is double gap ? GapLine(gap) : null,
            Bar = StaffBar(d),
            TargetMark = d.TargetHours is double _ && target is double g ? TargetLine(d, g) : null,
            GuaranteedMark = d.TargetHours is not null && d.GuaranteedHours is double k ? "Guaranteed " + H(k) : null,
            Persistence = Persistence(d.Persistence, rail),
            Parts = Parts(d, rail),
            Basis = Basis(d, rail),
        };
    }

    /// <summary>
    /// The target's label: "Target H", or "Target after unpaid absence H" once unpaid absence has been
    /// taken off.
    /// </summary>
    private static string TargetLine(ApptStaffHoursDto d, double available) =>
        (d.UnpaidAbsenceHours is > 0 ? "Target after unpaid absence " : "Target ") + H(available);

    /// <summary>
    /// The gap in words, rounded to two places: "H under", "H over" or "on target".
    /// </summary>
    public static string GapLine(double gapHours)
    {
        double g = Round2(gapHours);
        // The gap is checked after rounding, so anything within half a hundredth of zero reads "on
        // target" instead of "0 h under".
        return g < 0 ? H(-g) + " under" : g > 0 ? H(g) + " over" : "on target";
    }

    /// <summary>"Under for 2 of the last 6 fortnights", shorter on the rail; null where there is no record.</summary>
    public static string? Persistence(ApptHoursPersistenceDto? p, bool rail)
    {
        if (p is null)
        {
            return null;
        }

        return rail
            ? $"{StatusWord(p.Status)} {p.Count} of last {p.Of}"
            : $"{StatusWord(p.Status)} for {p.Count} of the last {p.Of} {(p.Of == 1 ? "fortnight" : "fortnights")}";
    }

    private static string StatusWord(StaffHoursStatus s) => s == StaffHoursStatus.Under ? "Under" : s == StaffHoursStatus.Over ? "Over" : "On target";

    /// <summary>
    /// Where the paid hours came from: worked first, then rostered and not yet worked, then paid but
    /// not worked, then leave and public holidays. Parts other than worked are left out when zero.
    /// </summary>
    public static IReadOnlyList<PanelRow> Parts(ApptStaffHoursDto d, bool rail)
    {
        var parts = new List<PanelRow> { new("worked", "Worked", null, H(d.WorkedHours), false) };
        if (d.RosteredHours > 0)
        {
            parts.Add(new("rost", rail ? "Rostered" : "Rostered, not yet worked", null, H(d.RosteredHours), false));
        }

        if (d.PaidNotWorkedHours > 0)
        {
            parts.Add(new("pnw", "Paid, not worked", null, H(d.PaidNotWorkedHours), false));
        }

        if (d.LeaveAndPhTakenHours > 0)
        {
            parts.Add(new("leave", rail ? "Leave and public holidays" : "Paid leave and public holidays taken", null, H(d.LeaveAndPhTakenHours), false));
        }

        return parts;
    }

    /// <summary>
    /// The arithmetic behind the status: the target less any unpaid absence, the guarantee as hours or
    /// in words, and planned hours not yet recorded.
    /// </summary>
    public static IReadOnlyList<PanelRow> Basis(ApptStaffHoursDto d, bool rail)
    {
        var rows = new List<PanelRow>();
        if (d.TargetHours is double target)
        {
            rows.Add(new(null, "Target", null, H(target), false));
            // Unpaid absence is only listed under a target, as it is subtracted from that target.
            if (d.UnpaidAbsenceHours is double unpaid && unpaid > 0)
            {
                rows.Add(new(null, rail ? "Unpaid abs." : "Less unpaid absence", null, "−" + H(unpaid), false));
            }
        }

        if (d.GuaranteedHours is double guaranteed)
        {
            rows.Add(new(null, rail ? "Guar." : "Guaranteed", null, H(guaranteed), false));
        }
        else if (d.GuaranteedWords is { Length: > 0 } words)
        {
            rows.Add(new(null, rail ? "Guar." : "Guaranteed", null, words, false));
        }

        if (d.PlannedHours > 0)
        {
            rows.Add(new(null, rail ? "Planned" : "Planned, not recorded", null, H(d.PlannedHours), false));
        }

        return rows;
    }

    /// <summary>
    /// The paid strip's composite: worked, rostered, paid-not-worked and leave as its segments, the
    /// target as a mark, and the guarantee as a second, stronger mark where there is one.
    /// </summary>
    public static PanelBar? StaffBar(ApptStaffHoursDto d)
    {
        // Without both a target and an available target there is nothing to measure against, so no
        // bar is drawn at all.
        if (d.TargetHours is not double || d.AvailableTargetHours is not double)
        {
            return null;
        }

        // Safe to read directly: the guard above returned whenever AvailableTargetHours was null.
        double target = d.AvailableTargetHours!.Value;
        var parts = new[]
        {
            ("worked", "Worked", d.WorkedHours),
            ("rost", "Rostered, not yet worked", d.RosteredHours),
            ("pnw", "Paid, not worked", d.PaidNotWorkedHours),
            ("leave", "Paid leave and public holidays taken", d.LeaveAndPhTakenHours),
        };
        // The bar's full width is the largest of paid, available target and guarantee plus 12%
        // headroom, so the furthest mark never sits at the very end; e.g. paid 70, target 76,
        // guarantee 60 gives a scale of 85.12 and the target mark at 89.29%.
        double scale = Math.Max(d.PaidHours, Math.Max(target, d.GuaranteedHours ?? 0)) * 1.12;
        var marks = new List<PanelMark>
        {
            new(Share(target, scale), false, TargetLine(d, target)),
        };
        if (d.GuaranteedHours is double guaranteed)
        {
            marks.Add(new(Share(guaranteed, scale), true, "Guaranteed " + H(guaranteed)));
        }

        // The accessible text lists every part, zero ones included, while the drawn segments below
        // drop the zeros.
        string accessible = string.Join(", ", parts.Select(p => p.Item2 + " " + H(p.Item3)))
            + ". " + TargetLine(d, target)
            + (d.GuaranteedHours is double k ? ". Guaranteed " + H(k) : "");
        return new PanelBar(parts
            .Where(p => p.Item3 > 0)
            .Select(p => new PanelSegment(p.Item1, Share(p.Item3, scale)))
            .ToList(), marks, accessible);
    }

    /// <summary>A value as a percentage of the scale, clamped to 0–100 and rounded to two places.</summary>
    private static double Share(double value, double scale) => scale <= 0 ? 0 : Math.Round(Math.Clamp(value / scale * 100, 0, 100), 2);

    /// <summary>
    /// The cards under the headline, each absent where it would be empty: needs action in amber,
    /// cancelled, absence, then also.
    /// </summary>
    public static IReadOnlyList<PanelCard> StaffCards(ApptStaffHoursDto d, bool rail)
    {
        var cards = new List<PanelCard>();

        // Kinds that NeedsActionRow does not know return null and are filtered out here, so the
        // card count matches the rows shown.
        var needs = d.NeedsAction.Select(i => NeedsActionRow(i, rail)).OfType<PanelRow>().ToList();
        if (needs.Count > 0)
        {
            cards.Add(new((rail ? "Action" : "Needs action") + " · " + needs.Count, "warn", needs));
        }

        var cancelled = d.Cancelled.Select(i => CancelledRow(i, rail)).OfType<PanelRow>().ToList();
        if (cancelled.Count > 0)
        {
            cards.Add(new("Cancelled", null, cancelled));
        }

        // Every absence gives a row, so no null filter is needed here, unlike the other cards.
        var absences = d.Absences.Select(a => AbsenceRow(a, rail)).ToList();
        if (absences.Count > 0)
        {
            cards.Add(new("Absence", null, absences));
        }

        var also = d.Also.Select(i => AlsoRow(i, rail)).OfType<PanelRow>().ToList();
        if (also.Count > 0)
        {
            cards.Add(new("Also", null, also));
        }

        return cards;
    }

    /// <summary>
    /// What still needs somebody -- awaiting review, a long day, below the guarantee, over 1,000 km.
    /// All flagged.
    /// </summary>
    public static PanelRow? NeedsActionRow(ApptHoursItemDto i, bool rail)
    {
        double h = i.Hours ?? 0;
        switch (i.Kind)
        {
            case ApptHoursItemKind.AwaitingReview:
                int c = i.Count ?? 0;
                string what = rail ? c + " to review" : $"{c} {(c == 1 ? "shift" : "shifts")} awaiting review";
                return new(null, what, rail ? null : "Ended, not yet approved", H(h), true);
            case ApptHoursItemKind.LongShift:
                // On the rail the date alone is shown and the hours move to the value column; in
                // the centre the hours are worded inside the description and the value stays
                // empty.
                string? when = i.Date is { } day ? rail ? day.ToString("d MMM", En) : day.ToString("ddd d MMM", En) + " · " + H(h) + " in one day" : null;
                return new(null, "Long hours", when, rail ? H(h) : "", true);
            case ApptHoursItemKind.BelowGuaranteed:
                return new(
                    null,
                    "Below guaranteed hours",
                    rail ? null : H(h) + " short of the guarantee",
                    rail ? "−" + H(h) : "",
                    true);
            case ApptHoursItemKind.HighMileage:
                return new(null, rail ? "1,000+ km" : "Over 1,000 km this fortnight", rail ? null : "Check the mileage claims", "", true);
            default:
                return null;
        }
    }

    public static PanelRow? CancelledRow(ApptHoursItemDto i, bool rail)
    {
        string? what = i.Kind switch
        {
            ApptHoursItemKind.CancelledNotice => rail ? "Notice · unpaid" : "Cancelled with notice · unpaid",
            ApptHoursItemKind.LateCancellation when i.Paid == false => rail ? "Late · unpaid" : "Late cancellation · not paid",
            ApptHoursItemKind.LateCancellation => "Late cancellation · paid",
            ApptHoursItemKind.StoodDown => rail ? "Stood down · paid" : "Stood down · paid at ordinary time",
            ApptHoursItemKind.AbsenceNoContact => "Did not attend",
            ApptHoursItemKind.ClientAbsentUnpaid => "Did not go ahead",
            _ => null,
        };
        return what is null ? null : new(null, what, null, H(i.Hours ?? 0), false);
    }

    /// <summary>
    /// One period of leave: its label, when it ran, whether it was paid, and its hours.
    /// </summary>
    public static PanelRow AbsenceRow(ApptHoursAbsenceDto a, bool rail)
    {
        string paid = a.Paid switch
        {
            true => rail ? "" : " · paid",
            false => " · unpaid",
            null => "",
        };
        return new(null, a.Label, AbsenceWhen(a, rail) + paid, H(a.Hours), false);
    }

    /// <summary>
    /// When an absence ran. Whole days read as a date or a range, their end being exclusive; a span
    /// within one day, or ending at the following midnight, reads as its date and clock span; anything
    /// longer reads as both ends with their clock times, or as a date range on the rail.
    /// </summary>
    public static string AbsenceWhen(ApptHoursAbsenceDto a, bool rail)
    {
        if (a.WholeDays)
        {
            DateTime first = a.Start.Date;
            // Whole-day ends are exclusive, so the last day shown is the day before End; an End on
            // or before Start is held at Start so the label is never a reversed range.
            DateTime last = a.End.Date.AddDays(-1);
            if (last < first)
            {
                last = first;
            }

            return first == last
                ? first.ToString(rail ? "d MMM" : "ddd d MMM", En)
                : HoursRules.RangeLabel(first, last);
        }

        // A span ending exactly at the next midnight is treated as same-day, so an overnight
        // absence to 00:00 reads as one date and its clock span.
        if (a.End.Date == a.Start.Date || (a.End == a.End.Date && a.End.Date == a.Start.Date.AddDays(1)))
        {
            return rail
                ? a.Start.ToString("d MMM", En)
                : a.Start.ToString("ddd d MMM", En) + " · " + RosterView.Span(a.Start, a.End);
        }

        if (!rail)
        {
            return a.Start.ToString("ddd d MMM", En) + " " + RosterView.Clock(a.Start) + " – " + a.End.ToString("ddd d MMM", En) + " " + RosterView.Clock(a.End);
        }

        return HoursRules.RangeLabel(a.Start.Date, a.End.Date);
    }

    /// <summary>"Also" rows: sleepovers, public holidays worked and mileage; other kinds drop out.</summary>
    public static PanelRow? AlsoRow(ApptHoursItemDto i, bool rail) => i.Kind switch
    {
        ApptHoursItemKind.Sleepover => new(null, $"Sleepovers ({i.Count ?? 0})", null, H(i.Hours ?? 0), false),
        ApptHoursItemKind.PhWorked => new(null, rail ? "PH worked" : "Public holiday worked", null, H(i.Hours ?? 0), false),
        ApptHoursItemKind.Mileage => new(null, "Mileage", null, Km(i.Km ?? 0), false),
        _ => null,
    };

    /// <summary>
    /// The strip's needs-action rows, capped at two; "Nothing awaiting review" where there are none.
    /// </summary>
    public static IReadOnlyList<PanelRow> StripFacts(ApptStaffHoursDto d)
    {
        // At most two rows reach the strip; further needs-action items appear only in the full
        // card list.
        var rows = d.NeedsAction.Select(i => NeedsActionRow(i, rail: false)).OfType<PanelRow>().Take(2).ToList();
        if (rows.Count == 0)
        {
            return [new(null, "Nothing awaiting review", null, "", false)];
        }

        return rows;
    }

    /// <summary>The rostered fact's own words: "H rostered".</summary>
    public static string StripRostered(ApptStaffHoursDto d) => H(d.RosteredHours) + " rostered";

    /// <summary>
    /// Zero or a negative count reads as no clashes; only a positive count is flagged.
    /// </summary>
    public static PanelRow StripClashes(ApptStaffHoursDto d) => d.Clashes <= 0
        ? new(null, "No clashes", null, "", false)
        : new(null, d.Clashes + (d.Clashes == 1 ? " clash" : " clashes"), "Shifts booked over another paid shift of theirs", "", true);

    /// <summary>
    /// The chip for a funded line's status; no service authorisation is a warning.
    /// </summary>
    public static PanelChip LineChip(ClientHoursStatus status) => status switch
    {
        ClientHoursStatus.OnTrack => new("On track", "ok"),
        ClientHoursStatus.Short => new("Short", "warn"),
        ClientHoursStatus.WellShort => new("Well short", "error"),
        ClientHoursStatus.Over => new("Over", "error"),
        ClientHoursStatus.NoLine => new("No service authorisation", "warn"),
        ClientHoursStatus.Future => new("In force", "ok"),
        _ => new("Ended", null),
    };

    /// <summary>One client funded line: the service, its chip and terms, the headline against the
    /// authorisation, the remainder, the bar, its rows and the kinds delivered.</summary>
    public static PanelLine Line(ApptLineHoursDto l, DateTime periodFrom, bool rail)
    {
        PanelChip chip = LineChip(l.Status);
        // An ended line with no authorised hours gets just its end date and an empty message; an
        // ended line that still has authorised hours falls through to the full figures below.
        if (l.Status == ClientHoursStatus.AuthorisationEnded && l.AuthorisedHours is null)
        {
            return new()
            {
                Service = l.Service,
                FullName = l.FullName,
                Chip = chip,
                Ends = l.EndedOn is DateTime endedOn ? "Ended " + EndDate(endedOn, periodFrom) : null,
                Empty = "No hours: this service has ended.",
            };
        }

        // Lines not yet in force show their used hours and rows but no bar or remainder, because
        // there is nothing to measure against yet.
        if (l.Status == ClientHoursStatus.Future)
        {
            return new()
            {
                Service = l.Service,
                FullName = l.FullName,
                Chip = chip,
                Ends = Ends(l, periodFrom),
                Headline = H(l.UsedHours),
                Rows = LineRows(l),
                Kinds = KindRows(l.Kinds, rail),
            };
        }

        if (l.AuthorisedHours is null)
        {
            // No authorised hours to measure against: say how much is rostered and nothing more.
            return new()
            {
                Service = l.Service,
                FullName = l.FullName,
                Chip = chip,
                Ends = Ends(l, periodFrom),
                Empty = rail ? H(l.UsedHours) + " rostered" : "No service authorisation in force. " + H(l.UsedHours) + " rostered against this line.",
            };
        }

        // AuthorisedHours cannot be null here, since the check above returned; the fallback of 0
        // is never taken.
        double authorised = l.AuthorisedHours ?? 0;
        var cells = new[]
        {
            ("del", "Delivered", "delivered", l.DeliveredHours),
            ("rev", "Awaiting review", "awaiting review", l.ToReviewHours),
            ("book", "Booked", "booked", l.BookedHours - l.OpenHours),
            ("open", "Open shifts", "open", l.OpenHours),
        };
        // The funded bar scales to the larger of authorised and used hours plus 10%; with 40
        // authorised and 46 used the scale is 50.6 and the authorised mark sits at 79.05%.
        double scale = Math.Max(authorised, l.UsedHours) * 1.10;
        var rows = LineRows(l);
        string accessible = $"{l.FullName}: {H(l.UsedHours)} of {H(authorised)} · "
            + string.Join(", ", cells.Where(p => p.Item1 != "open" || p.Item4 > 0).Select(p => p.Item3 + " " + H(p.Item4)));
        return new()
        {
            Service = l.Service,
            FullName = l.FullName,
            Chip = chip,
            Ends = Ends(l, periodFrom),
            Headline = One(l.UsedHours) + " / " + H(authorised),
            Left = l.LeftHours is double left
                ? Round2(left) >= 0
                    ? H(left) + (l.Status == ClientHoursStatus.AuthorisationEnded ? " unused" : " left")
                    : H(-left) + (Round2(l.UsedHours - l.OpenHours - authorised) > 0 ? " over" : " over with open shifts")
                : null,
            Bar = new(
                cells.Where(p => p.Item4 > 0)
                    .Select(p => new PanelSegment(p.Item1, Share(p.Item4, scale)))
                    .ToList(),
                [new(Share(authorised, scale), false, "Authorised")],
                accessible),
            Rows = rows,
            Kinds = KindRows(l.Kinds, rail),
        };
    }

    /// <summary>A line's delivered/to-review/booked/open breakdown, empty parts dropped, then its cancellations.</summary>
    private static List<PanelRow> LineRows(ApptLineHoursDto l)
    {
        var rows = PartRows(l.DeliveredHours, l.ToReviewHours, l.BookedHours, l.OpenHours);
        rows.AddRange(l.Cancellations.Select(c => new PanelRow(
            null,
            c.Date.ToString("d MMM", En) + " cancelled · " + CancelledWords(c),
            null,
            H(c.Hours),
            false)));
        return rows;
    }

    /// <summary>How a cancellation line words whether the hours count.</summary>
    public static string CancelledWords(ApptLineCancellationDto c)
    {
        if (!c.Charged)
        {
            return "not claimed";
        }

        return c.OnAgencyInvoice ? "on the agency's invoice" : "claimed";
    }

    private static List<PanelRow> PartRows(double delivered, double review, double booked, double open) =>
        new[]
        {
            ("del", "Delivered", delivered),
            ("rev", "Awaiting review", review),
            ("book", "Booked", booked - open),
            ("open", "Open shifts", open),
        }
        .Where(p => p.Item3 > 0)
        .Select(p => new PanelRow(p.Item1, p.Item2, null, H(p.Item3), false))
        .ToList();

    /// <summary>The hours a line ran on, by shift type, with their delivered, to-review and booked parts.</summary>
    public static IReadOnlyList<PanelRow> KindRows(IReadOnlyList<ApptKindHoursDto> kinds, bool rail)
    {
        return kinds.Select(k =>
        {
            var parts = new[] { ("delivered", k.DeliveredHours), ("to review", k.ToReviewHours), ("booked", k.BookedHours) }
                .Where(p => p.Item2 > 0)
                .ToList();
            return new PanelRow(null, k.Kind, rail ? null : string.Join(" · ", parts.Select(p => One(p.Item2) + " " + p.Item1)), H(k.UsedHours), false);
        }).ToList();
    }

    /// <summary>
    /// The shifts of the period that no service line of the client covers. Null where there are none.
    /// </summary>
    public static PanelLine? NoLine(ApptNoLineHoursDto? n, bool rail)
    {
        if (n is null)
        {
            return null;
        }

        var rows = PartRows(n.DeliveredHours, n.ToReviewHours, n.BookedHours, n.OpenHours);
        rows.AddRange(n.Outside.Select(o => new PanelRow(
            null,
            o.Date.ToString("d MMM", En) + " · " + o.Service,
            rail ? null : OutsideWords(o),
            H(o.Hours),
            true)));
        return new()
        {
            Service = "No service line",
            FullName = n.Outside.Count > 0 ? "Shifts with no service line running on the day" : "Shifts with no service line chosen",
            Chip = new("Choose a line", "warn"),
            Headline = H(n.UsedHours),
            Rows = rows,
            Kinds = KindRows(n.Kinds, rail),
        };
    }

    public static string OutsideWords(ApptOutsideLineHoursDto o)
    {
        // A known start date takes precedence over a known end date; with neither, the wording
        // stays general.
        if (o.LineStarts is DateTime starts)
        {
            return "Before the line starts on " + starts.ToString("d MMM", En);
        }

        if (o.LineEnded is DateTime ended)
        {
            return "After the line ended on " + ended.ToString("d MMM", En);
        }

        return "Outside the line's dates";
    }

    /// <summary>
    /// The total across the client's lines: support and coordination, each shown only where there
    /// were hours, then the cancellations with whether their hours count. Null where a single line
    /// with only one kind of hours and no cancellations makes a total redundant.</summary>
    public static PanelLine? Total(ApptFundedHoursDto d)
    {
        // Lines count as named only when they carry hours; the unlined shifts count as one more
        // when they have any.
        int named = d.Lines.Count(l => l.UsedHours > 0) + (d.NoLine?.UsedHours > 0 ? 1 : 0);
        double coordination = d.Lines.SelectMany(l => l.Kinds).Concat(d.NoLine?.Kinds ?? [])
            .Where(k => k.Coordination).Sum(k => k.UsedHours);
        // Support is whatever of the total is not coordination, held at zero so a coordination sum
        // above the total never gives negative support.
        double support = Math.Max(0, d.TotalHours - coordination);
        var cancellations = d.Lines.SelectMany(l => l.Cancellations).ToList();
        // The total is skipped when it would only repeat one line: fewer than two lines with
        // hours, at most one of support and coordination present, and no cancellations.
        if (named < 2 && (Round2(coordination) == 0 || Round2(support) == 0) && cancellations.Count == 0)
        {
            return null;
        }

        var rows = new List<PanelRow>();
        if (Round2(support) > 0)
        {
            rows.Add(new(null, "Support", null, H(support), false));
        }

        if (Round2(coordination) > 0)
        {
            rows.Add(new(null, "Coordination", null, H(coordination), false));
        }

        if (cancellations.Count > 0)
        {
            // Uncharged cancellations add to neither sum, but their hours are still counted in the
            // Cancelled row's own value.
            double claimed = cancellations.Where(c => c.Charged && !c.OnAgencyInvoice).Sum(c => c.Hours);
            double paid = cancellations.Where(c => c.Charged && c.OnAgencyInvoice).Sum(c => c.Hours);
            var facts = new[] { claimed > 0 ? H(claimed) + " claimed" : null, paid > 0 ? H(paid) + " on the agency's invoice" : null }
                .OfType<string>().ToList();

            rows.Add(new(null, "Cancelled", facts.Count > 0 ? string.Join(", ", facts) + ", in the total" : null,
                H(cancellations.Sum(c => c.Hours)), false));
        }

        return new()
        {
            Service = "Total",
            FullName = "All services",
            Headline = H(d.TotalHours),
            Rows = rows,
        };
    }

    /// <summary>
    /// The "not claimed" line: rostered hours that do not draw on the funding (a public holiday
    /// taken, a shift type not claimed, shifts marked not claimed). Null where nothing was excluded.
    /// <paramref name="rail"/> carries the shorter labels.
    /// </summary>
    public static PanelLine? NotClaimed(ApptFundedHoursDto d, bool rail)
    {
        if (d.NotClaimed.Count == 0)
        {
            return null;
        }

        var rows = d.NotClaimed.Select(u => new PanelRow(
            null,
            UnclaimedLabel(u, rail),
            rail ? null : UnclaimedSub(u),
            H(u.Hours),
            false)).ToList();
        return new()
        {
            Service = "Not claimed",
            FullName = "Hours on the roster that do not draw on the funding",
            Ends = rail ? null : "Not in the hours used",
            Headline = H(d.NotClaimed.Sum(u => u.Hours)),
            Rows = rows,
        };
    }

    private static string UnclaimedLabel(ApptUnclaimedHoursDto u, bool rail) => u.Reason switch
    {
        UnclaimedReason.PublicHolidayTaken => rail ? "PH taken" : "Public holiday taken",
        UnclaimedReason.SupportTypeNotClaimed => u.Kind is { Length: > 0 } k ? k : "Shift type not claimed",
        _ => "Marked not claimed",
    };

    private static string UnclaimedSub(ApptUnclaimedHoursDto u)
    {
        string shifts = u.Shifts + (u.Shifts == 1 ? " shift" : " shifts");
        return u.Reason switch
        {
            UnclaimedReason.PublicHolidayTaken => shifts + " · the staff member's holiday",
            UnclaimedReason.SupportTypeNotClaimed => shifts + " · type not claimed",
            _ => shifts,
        };
    }

    /// <summary>
    /// A funded line's terms: its weekly hours (or yearly allocation) and its dates, with the days it
    /// covers of this period, e.g. "15 h/wk agreed · 5 Mar – 29 May (8 wks of this period)".
    /// Dates in <paramref name="periodFrom"/>'s year leave the year out. Null where the line has no terms.
    /// </summary>
    public static string? Ends(ApptLineHoursDto l, DateTime periodFrom)
    {
        // The rate: weekly hours where the line has them, else the yearly allocation.
        string? rate = l.WeeklyHours is double h ? h.ToString("0.##", En) + " h/wk" + (l.Agreed ? " agreed" : "")
            : l.AnnualAllocation is double y ? "$" + y.ToString("#,##0", En) + " a year" : null;
        // Date precedence: an end date wins, shown as a range when a start is known too; then a
        // start alone, then ongoing, then a planned end, which always shows its year.
        string? span = l.EndedOn is DateTime ended
                ? l.StartsOn is DateTime began ? EndDate(began, periodFrom) + " – " + EndDate(ended, periodFrom) : "ended " + EndDate(ended, periodFrom)
            : l.StartsOn is DateTime from ? "from " + EndDate(from, periodFrom)
            : l.Ongoing ? "ongoing"
            : l.EndsOn is DateTime to ? "to " + to.ToString("d MMM yyyy", En) : null;
        // The days-of-period note is added only to an existing date span and only for a positive
        // count.
        if (span is not null && l.DaysInRange is int days && days > 0)
        {
            span = span + " (" + HoursRules.DaysWords(days) + " of this period)";
        }

        if (rate is null)
        {
            // With no rate the span leads the text, so its first letter is raised, e.g. "from 5
            // Mar" becomes "From 5 Mar".
            return span is null ? null : char.ToUpperInvariant(span[0]) + span[1..];
        }

        return span is null ? rate : rate + " · " + span;
    }

    /// <summary>A line's date: the year left out in the period's own year, spelt out in any other.</summary>
    private static string EndDate(DateTime day, DateTime periodFrom) =>
        day.ToString(day.Year == periodFrom.Year ? "d MMM" : "d MMM yyyy", En);
}
