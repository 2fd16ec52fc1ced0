using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Services;

namespace Raldalio.Client.Profile;

/// <summary>
/// What the services page is allowed to say about a client's service lines and their documents.
/// </summary>
public static class ClientServicesRules
{
    /// <summary>
    /// What the page treats as settled, in days since an ended line stopped. Past this a
    /// closed line drops out of the working list ("+ N earlier").
    /// </summary>
    public const int SettlementTailDays = 90;

    /// <summary>
    /// Days a closed line has been closed, or null while the line is in service.
    ///
    /// This reads the date the services table holds (<c>EndedOn</c>), falling back to the
    /// line's end date. A date at or before 1900 means the end was recorded without one, so
    /// there is no count.
    /// </summary>
    public static int? EndedDaysAgo(ServiceLineListDto line, DateTime today)
    {
        // Only an ended line has a closing date worth counting; every other status, pending exits
        // included, reads as in service.
        if (line.Status != ServiceLineStatus.Ended)
        {
            return null;
        }
        // EndedOn is the date the services table holds and wins; EndDate covers lines ended before
        // it was stored.
        DateTime ended = line.EndedOn ?? line.EndDate;
        // A year at or before 1900 means the end was stored with a placeholder date, so a count
        // would read as about 45,000 days.
        if (ended.Year <= 1900)
        {
            return null;
        }
        // Clamped at zero so an end date later than today never prints a negative count.
        return Math.Max(0, (int)(today.Date - ended.Date).TotalDays);
    }

    /// <summary>
    /// True when an ended line sits past the settlement tail, and so is history rather than
    /// something the team is working on. In-service lines never are.
    /// </summary>
    public static bool IsEarlier(ServiceLineListDto line, DateTime today)
        => EndedDaysAgo(line, today) is int days && days > SettlementTailDays;

    /// <summary>
    /// The quiet button that shows or hides the earlier lines; it names how many are hidden
    /// so expanding is not a surprise.
    /// </summary>
    public static string EarlierLabel(int count, bool expanded) =>
        expanded ? "Hide earlier" : $"+ {count} earlier";

    /// <summary>
    /// What the button says for itself.
    /// </summary>
    public static string EarlierTitle(int count, bool expanded) =>
        expanded
            ? $"Hide the lines that ended more than {SettlementTailDays} days ago"
            : $"{(count == 1 ? "1 line ended" : $"{count} lines ended")} more than {SettlementTailDays} "
              + "days ago. Claims settle within that window, so these are history rather than work in progress.";

    /// <summary>
    /// The chip's title: type, code and period, the status, the document count, the NASC and
    /// the team leader, one per line.
    /// </summary>
    public static string ChipTitle(ServiceLineListDto line, string period, string teamLeader, DateTime today)
    {
        // The status line takes only one suffix: an ended line closed as an error says it never
        // ran, even when it is also past the tail.
        var lines = new List<string>
        {
            $"{line.ServiceTypeName} · {line.ServiceTypeCode} · {period}",
            "Status: " + line.StatusDisplay +
                (line.Status == ServiceLineStatus.Ended
                        && line.ExitReason == ReasonForExit.Error
                    ? " — added in error, never ran"
                    : IsEarlier(line, today)
                        ? $" — ended {EndedDaysAgo(line, today)} days ago"
                        : string.Empty)
        };
        // DocumentCount of zero falls to the plural branch and reads "0 documents".
        lines.Add(line.DocumentCount == 1 ? "1 document" : $"{line.DocumentCount} documents");
        lines.Add("NASC: " + FundingTextOr(line.NascName));
        // The team leader is passed in from the client's team, so the chip says where it came
        // from.
        lines.Add("Team leader: " + FundingTextOr(teamLeader) + " — from the client's team, not set on this line");
        return string.Join("\n", lines);
    }

    /// <summary>
    /// The chip's sentence form. Type first and code beside it, then the period, the NASC and
    /// the team leader. The state stays in the chip's chrome and in <see cref="ChipTitle"/>.
    /// </summary>
    public static string SelectedFacts(ServiceLineListDto line, string period, string teamLeader)
        => string.Join(" · ", new[]
        {
            line.ServiceTypeName,
            line.ServiceTypeCode,
            period,
            "NASC " + FundingTextOr(line.NascName),
            "Team leader " + FundingTextOr(teamLeader)
        });

    /// <summary>
    /// What the documents table says about one document's allocation: a dash where the measure
    /// does not apply (exits, residential documents, lines that do not use funding), and
    /// «None» for a zero allocation.
    /// </summary>
    public static string Allocation(ServiceDocumentListDto document, bool lineUsesFunding)
    {
        // Exits, residential documents and lines without funding have no allocation to speak of; a
        // dash keeps them apart from a real zero.
        if (document.IsExit || document.IsResidential || !lineUsesFunding)
        {
            return "—";
        }
        return document.AnnualAllocation == decimal.Zero
            ? "None"
            : Raldalio.Client.Funding.FundingText.Money(document.AnnualAllocation);
    }

    /// <summary>
    /// The units under the allocation, shown only where Allocation prints an amount. For example
    /// 12.5 units prints "12.5 units" and 12.0 prints "12 units".
    /// </summary>
    public static string? AllocationSub(ServiceDocumentListDto document, bool lineUsesFunding)
    {
        if (document.IsExit || document.IsResidential || !lineUsesFunding)
        {
            return null;
        }
        // A zero allocation already reads "None", so there are no units to add beneath it.
        if (document.AnnualAllocation == decimal.Zero)
        {
            return null;
        }
        return document.AllocationUnits.ToString("0.##") + " units";
    }

    /// <summary>
    /// The day a document takes effect, set against when it began. Empty when the two fall on
    /// the same day; a missing or very early effective date reads as not recorded rather than
    /// printing 1900.
    /// </summary>
    public static string EffectiveSub(DateTime start, DateTime? effective)
    {
        // Null and years up to 1900 both read as not recorded, so the placeholder year never
        // prints.
        if (effective is not { Year: > 1900 } day)
        {
            return "effective not recorded";
        }
        return day.Date != start.Date
            ? "effective " + Raldalio.Client.Funding.FundingText.Day(day)
            : string.Empty;
    }

    /// <summary>
    /// The order of the checks is the precedence: an exit that is a notice reads "Notice" even if
    /// it is also declined, and any exit outranks Current.
    /// </summary>
    public static string DocumentStatus(ServiceDocumentListDto document, DateTime today)
    {
        if (document.IsExit && document.IsExitNotice)
        {
            return "Notice";
        }
        if (document.IsExit && document.IsDeclined)
        {
            return "Declined";
        }
        if (document.IsExit)
        {
            return "Exit";
        }
        if (document.IsCurrent)
        {
            return "Current";
        }
        // A non-current document starting after today is Future; one that has passed its end is
        // Ended, and one still inside its dates but not current was replaced, so Superseded.
        if (document.StartDate.Date > today.Date)
        {
            return "Future";
        }
        return document.EndDate.Date < today.Date ? "Ended" : "Superseded";
    }

    /// <summary>
    /// The tone of a document's state word from <see cref="DocumentStatus"/>.
    /// </summary>
    public static Raldalio.Client.Funding.FundingTone DocumentTone(string status) => status switch
    {
        "Current" => Raldalio.Client.Funding.FundingTone.Good,
        "Future" or "Declined" => Raldalio.Client.Funding.FundingTone.Warn,
        "Exit" or "Notice" => Raldalio.Client.Funding.FundingTone.Neutral,
        _ => Raldalio.Client.Funding.FundingTone.Muted
    };

    /// <summary>
    /// The verb for stopping this line, or null when the line has ended or its exit is pending.
    /// A line with a notice completes the exit; a line with documents ends the service, or with
    /// <paramref name="loadsNotices"/> loads the NASC cancellation; a line without documents is
    /// deleted.
    /// </summary>
    public static string? EndingWord(
        ServiceLineStatus status,
        int documentCount,
        bool exitPending,
        bool hasNotice = false,
        bool loadsNotices = false)
    {
        // Ended and pending-exit lines offer no ending; the checks come before hasNotice so a
        // notice never reopens them.
        if (status == ServiceLineStatus.Ended)
        {
            return null;
        }
        if (exitPending)
        {
            return null;
        }
        if (hasNotice)
        {
            // When notices are being loaded, a line that already has one has nothing more to load,
            // so no verb.
            return loadsNotices ? null : "Complete the exit";
        }
        if (documentCount > 0)
        {
            // The same line yields either the cancellation or End service depending on
            // loadsNotices; LineEndings asks both ways.
            return loadsNotices ? "Load NASC cancellation" : "End service";
        }
        return "Delete line";
    }

    /// <summary>
    /// The action key for the verb <see cref="EndingWord"/> gives, or null when there is none.
    /// </summary>
    public static string? EndingScope(
        ServiceLineStatus status,
        int documentCount,
        bool exitPending,
        int lineId,
        bool hasNotice = false,
        bool loadsNotices = false) =>
        EndingWord(status, documentCount, exitPending, hasNotice, loadsNotices) switch
        {
            "End service" or "Complete the exit" => $"addexit:{lineId}",
            "Load NASC cancellation" => $"addexitnotice:{lineId}",
            "Delete line" => $"delete-line:{lineId}",
            _ => null
        };

    /// <summary>
    /// Every move this line has for the current user: the NASC cancellation first for a holder
    /// of the notice key, then the line's own ending. Deleting a line belongs to those who
    /// manage services; ending one to those who end services, unless a declined exit waits on
    /// someone who approves exits.
    /// </summary>
    public static IReadOnlyList<(string Word, string Scope)> LineEndings(
        ServiceLineStatus status,
        int documentCount,
        bool exitPending,
        int lineId,
        bool hasNotice,
        bool hasDeclined,
        bool holdsNoticeKey,
        bool endsServices,
        bool managesServices,
        bool approvesExits)
    {
        var endings = new List<(string Word, string Scope)>();
        // The cancellation is asked for separately with loadsNotices set, and only for holders of
        // the notice key; a declined exit holds it back.
        if (holdsNoticeKey && !hasDeclined
            && EndingWord(status, documentCount, exitPending, hasNotice, loadsNotices: true)
                == "Load NASC cancellation")
        {
            endings.Add(("Load NASC cancellation", $"addexitnotice:{lineId}"));
        }
        // The line's own ending is computed without loadsNotices, so with documents this is End
        // service or Complete the exit. Delete line is gated on managing services, the others on
        // ending services, and withheld where a declined exit sits with someone who approves
        // exits.
        if (EndingWord(status, documentCount, exitPending, hasNotice) is { } word
            && EndingScope(status, documentCount, exitPending, lineId, hasNotice) is { } scope
            && (word == "Delete line"
                ? managesServices
                : endsServices && !(hasDeclined && approvesExits)))
        {
            endings.Add((word, scope));
        }
        return endings;
    }

    /// <summary>Who the move belongs to, in one clause, or null for a word with no gate to name.</summary>
    public static string? EndingNote(string? word) => word switch
    {
        "Load NASC cancellation" => "Goes to the service managers to complete",
        "End service" or "Complete the exit" => "Goes to the general manager to approve",
        _ => null
    };

    /// <summary>
    /// Whether the endings need a menu: true when both the NASC cancellation and «End service»
    /// are offered.
    /// </summary>
    public static bool EndingsAsMenu(IReadOnlyList<(string Word, string Scope)> endings) =>
        endings.Any(e => e.Word == "Load NASC cancellation") &&
        endings.Any(e => e.Word == "End service");

    /// <summary>
    /// The tone a line's status carries: a line in service is good, an ended line is muted.
    /// </summary>
    public static Raldalio.Client.Funding.FundingTone LineTone(ServiceLineStatus status) => status switch
    {
        ServiceLineStatus.Active => Raldalio.Client.Funding.FundingTone.Good,
        ServiceLineStatus.ExitNotSent => Raldalio.Client.Funding.FundingTone.Bad,
        ServiceLineStatus.ExitProcessed => Raldalio.Client.Funding.FundingTone.Warn,
        ServiceLineStatus.ExitPending => Raldalio.Client.Funding.FundingTone.Warn,
        ServiceLineStatus.Ended => Raldalio.Client.Funding.FundingTone.Muted,
        _ => Raldalio.Client.Funding.FundingTone.Neutral
    };

    /// <summary>
    /// Every missing NASC or team leader reads through one fallback so the wording matches across
    /// surfaces.
    /// </summary>
    private static string FundingTextOr(string? value) => Raldalio.Client.Funding.FundingText.Or(value);

    // ------------------------------------------------------------------
    // How a line's work is costed.
    // ------------------------------------------------------------------

    /// <summary>What column the client-level tables summarise a line over.</summary>
    public static LineMeasure Measure(ServiceLineListDto line)
    {
        // Residential lines are summarised by band whatever their funding flags.
        if (line.IsResidential)
        {
            return LineMeasure.Band;
        }
        // Money only where the line both uses funding and allows claims; a funded line without
        // claims is counted in hours.
        return line.UsesFunding && line.AllowsClaims ? LineMeasure.Money : LineMeasure.Hours;
    }

    /// <summary>
    /// Residential lines carry a band and an allocation but no hours, and their allocation is never
    /// in units.
    /// </summary>
    public static AuthorisationShape Shape(ServiceLineListDto line)
        => new(
            Band: line.IsResidential,
            Hours: !line.IsResidential,
            Allocation: line.IsResidential || line.UsesFunding,
            AllocationInUnits: !line.IsResidential && line.UsesFunding);

    /// <summary>
    /// True for every line that has not ended.
    /// </summary>
    public static bool IsLive(ServiceLineListDto line) => line.Status != ServiceLineStatus.Ended;

    /// <summary>
    /// Live lines first, the primary among them ahead, then service-type display order, then
    /// type name, then earlier lines last, then latest start, then id.
    /// </summary>
    public static List<T> InLineOrder<T>(IEnumerable<T> lines, DateTime today) where T : ServiceLineListDto =>
        lines.OrderByDescending(IsLive)
             .ThenByDescending(l => IsLive(l) && l.IsPrimary)
             .ThenBy(l => IsLive(l) ? l.ServiceTypeDisplayOrder : 0)
             .ThenBy(l => IsLive(l) ? l.ServiceTypeName : string.Empty, StringComparer.OrdinalIgnoreCase)
             .ThenBy(l => IsEarlier(l, today))
             .ThenByDescending(l => l.StartDate)
             .ThenBy(l => l.Id)
             .ToList();

    /// <summary>
    /// The line's projection for the client lifecycle rules — the end fields, which is
    /// everything that decides.
    /// </summary>
    public static ClientEndLine EndLine(ServiceLineListDto l) =>
        new(l.Id, l.ServiceTypeName + " · " + l.ServiceTypeCode, l.Status, l.IsExitPending, l.ExitReason,
            l.EndedOn is { } on && on > DateTime.MinValue ? on : null, l.ExitProcessedOn);

    /// <summary>
    /// What a service type says about itself, projected for the shared lifecycle rules.
    /// </summary>
    public static ClientServiceKind Kind(Raldalio.Application.DTOs.Services.ServiceTypeListDto t) =>
        new(t.Id, t.Name, t.IsResidential, t.UsesFunding, t.AllowsClaims);

    /// <summary>
    /// Primary / Secondary for a live line, null for an ended one. The primary is the live line
    /// flagged primary, or else the first by display order, type name, latest start and id.
    /// </summary>
    public static string? Rank(ServiceLineListDto line, IEnumerable<ServiceLineListDto> all)
    {
        // Ended lines are neither primary nor secondary.
        if (!IsLive(line))
        {
            return null;
        }
        List<ServiceLineListDto> live = all.Where(IsLive).ToList();
        // A live line flagged primary wins outright, even over one earlier in display order; the
        // ordering only breaks the tie where none is flagged.
        ServiceLineListDto? ranked = live.FirstOrDefault(l => l.IsPrimary)
            ?? live.OrderBy(l => l.ServiceTypeDisplayOrder)
                  .ThenBy(l => l.ServiceTypeName, StringComparer.OrdinalIgnoreCase)
                  .ThenByDescending(l => l.StartDate)
                  .ThenBy(l => l.Id)
                  .FirstOrDefault();
        // With no live lines ranked is null, but the line itself is live, so this path always has
        // at least one.
        return ranked?.Id == line.Id ? "Primary" : "Secondary";
    }

    /// <summary>
    /// The one line of fact the plan panel shows under the period: the NASC coordinator when
    /// there is one, otherwise the NASC.
    /// </summary>
    public static string PanelFacts(ServiceLineListDto line) =>
        "NASC " + Raldalio.Client.Funding.FundingText.Or(
            string.IsNullOrWhiteSpace(line.NascCoordinator) ? line.NascName : line.NascCoordinator);

    // ------------------------------------------------------------------
    // Authorisations.
    // ------------------------------------------------------------------

    /// <summary>The coordination slice as words, or null when there is none to report.</summary>
    public static string? Coordination(ServiceDocumentListDto document)
    {
        // Zero or negative coordination hours are not reported, and exits carry none.
        if (document.IsExit || document.CoordinationHours <= decimal.Zero)
        {
            return null;
        }
        // Exactly one hour is singular; 1.5 reads "1.5 coordination hrs".
        string unit = document.CoordinationHours == decimal.One ? "hr" : "hrs";
        return document.CoordinationHours.ToString("0.##") + " coordination " + unit;
    }

    public static string WeeklyHours(ServiceDocumentListDto document) =>
        document.IsHourlyAuthorisation
            ? document.WeeklyHours.ToString("0.##") + " hrs / wk"
            : "—";

    /// <summary>
    /// The band is shown as its enum number, so Band 3 for a value of 3.
    /// </summary>
    public static string Band(ServiceDocumentListDto document) => document.IsExit || document.Band is null
        ? "—"
        : "Band " + ((int)document.Band.Value);

    /// <summary>
    /// The exception rate only shows beside a band; currency is formatted in en-NZ so it prints as
    /// dollars regardless of the machine's culture.
    /// </summary>
    public static string? BandSub(ServiceDocumentListDto document) =>
        document.IsExit || document.Band is null || document.ExceptionRateReason is null
            ? null
            : "Exception rate " + document.DailyRate.ToString("C2", Nz) + " a day";

    /// <summary>
    /// The note, collapsed to one line and cut at a word boundary. Null when there is no note
    /// to show, so the cell collapses rather than holding the space.
    /// </summary>
    public static string? NoteLine(ServiceDocumentListDto document, int limit = 58)
    {
        // Only a null note returns here; a note of only whitespace is caught after collapsing.
        string? raw = document.Notes;
        if (raw is null)
        {
            return null;
        }
        // Every run of spaces, tabs and line breaks collapses to one space, so a multi-line note
        // fits one cell line.
        string text = string.Join(' ',
            raw.Split(['\r', '\n', '\t', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        if (text.Length == 0)
        {
            return null;
        }
        if (text.Length <= limit)
        {
            return text;
        }
        // Searching from limit - 1 leaves room for the ellipsis, so the result is at most limit
        // characters.
        int space = text.LastIndexOf(' ', limit - 1);
        // A long first word should not leave the cell empty; where the space is near the
        // front, break at the limit instead and say there is more.
        string head = space > limit / 2 ? text[..space] : text[..(limit - 1)];
        // Trailing punctuation is dropped so the ellipsis does not follow a comma or full stop.
        return head.TrimEnd(',', '.', ';', ' ') + "…";
    }

    /// <summary>
    /// Claims and invoice lines still attached to the document, or null when neither has any.
    /// </summary>
    public static string? Hanging(ServiceDocumentListDto document)
    {
        if (document.ClaimCount == 0 && document.InvoicedLineCount == 0)
        {
            return null;
        }
        var bits = new List<string>();
        if (document.ClaimCount > 0)
        {
            bits.Add(Raldalio.Client.Funding.FundingText.Plural(document.ClaimCount, "claim", "claims"));
        }
        if (document.InvoicedLineCount > 0)
        {
            bits.Add(Raldalio.Client.Funding.FundingText.Plural(document.InvoicedLineCount, "invoice line", "invoice lines"));
        }
        return string.Join(" · ", bits);
    }

    // ------------------------------------------------------------------
    // The rate panel.
    // ------------------------------------------------------------------

    /// <summary>
    /// What the rate panel says about the rate in play: an exception rate (with the band's card
    /// rate beside it when the card has one), a prompt while the band or disability type is
    /// missing, the card's rate for the band, or why the card has none.
    /// </summary>
    public static string ResidentialRateLine(ResidentialRateCardDto? card, bool loading,
        ResidentialBand? band, ResidentialDisabilityType? type, decimal? exceptionRate)
    {
        // An exception rate outranks everything, even a missing band or card; the card rate is
        // added only when it exists.
        if (exceptionRate is { } exception)
        {
            string inPlaceOf = BandRate(card, band, type) is { Rate: { } standard }
                ? ", in place of the band's " + standard.ToString("C2", Nz)
                : "";
            return "Exception rate " + exception.ToString("C2", Nz) + " a day" + inPlaceOf;
        }
        // Without both choices no cell can be found, so the prompt comes before any card lookup.
        if (band is null || type is null)
        {
            return "Pick the band and the disability type to see the rate.";
        }
        // No card while loading is a wait; no card otherwise means the rate is fixed on save.
        if (card is null)
        {
            return loading ? "Looking up the rate…" : "Looked up from the rate card when saved.";
        }
        // A cell can exist with no rate; its Miss then says why, and a missing cell counts as
        // NoCell.
        ResidentialRateCellDto? cell = BandRate(card, band, type);
        if (cell is { Rate: { } rate })
        {
            return rate.ToString("C2", Nz) + " a day"
                + (string.IsNullOrWhiteSpace(cell.UnitCode) ? "" : " · " + cell.UnitCode);
        }
        return RateMissWords(cell?.Miss ?? RateMiss.NoCell, card.Region, band.Value, type.Value);
    }

    /// <summary>
    /// True when a band and disability type are chosen, no exception rate is set, and the
    /// card carries no rate for them.
    /// </summary>
    public static bool ResidentialRateMissing(ResidentialRateCardDto? card,
        ResidentialBand? band, ResidentialDisabilityType? type, decimal? exceptionRate) =>
        exceptionRate is null && band is not null && type is not null
        && card is not null
        && BandRate(card, band, type) is not { Rate: not null };

    /// <summary>
    /// The cell a line's band and disability type land on, or null when either is missing,
    /// there is no card, or the card does not carry the combination.
    /// </summary>
    private static ResidentialRateCellDto? BandRate(ResidentialRateCardDto? card,
        ResidentialBand? band, ResidentialDisabilityType? type) =>
        card is not null && band is not null && type is not null
            ? card.Rates.FirstOrDefault(r => r.Band == band.Value && r.DisabilityType == type.Value)
            : null;

    /// <summary>
    /// Each reason names what makes the saved rate $0 a day, so staff see the consequence before
    /// saving.
    /// </summary>
    private static string RateMissWords(Raldalio.Core.Funding.RateMiss miss, string? region,
        ResidentialBand band, ResidentialDisabilityType type) => miss switch
        {
            Raldalio.Core.Funding.RateMiss.SelfFunded =>
                "No rate card for this service type. Add one in Payments › Rates, or this saves at $0 a day.",
            Raldalio.Core.Funding.RateMiss.NoFunderCard =>
                "The NASC's funder has no rate card for this service type. Add one in Payments › Rates, or this saves at $0 a day.",
            Raldalio.Core.Funding.RateMiss.NoRegion =>
                "The funder has no region for this client's house and no default region, so this saves at $0 a day.",
            _ => "No rate on the rate card for Band " + ((int)band) + ", "
                + (type == ResidentialDisabilityType.Physical ? "physical" : "intellectual")
                + (string.IsNullOrWhiteSpace(region) ? "" : ", " + region)
                + " on this start date, so this saves at $0 a day."
        };

    /// <summary>
    /// en-NZ is fixed so "C2" always prints dollars and cents with a $ sign.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Nz =
        System.Globalization.CultureInfo.GetCultureInfo("en-NZ");
}

/// <summary>
/// What an authorisation's form shows for the line it belongs to: a band, hours, an
/// allocation, and whether that allocation is in units.
/// </summary>
public readonly record struct AuthorisationShape(bool Band, bool Hours, bool Allocation, bool AllocationInUnits);
