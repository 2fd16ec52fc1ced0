/*
 * Builds one snapshot of a client's service lines for the profile services tab, with everything
 * the tab shows derived from it. Build orders the incoming DTOs with
 * ClientServicesRules.InLineOrder against a single "today", projects each into a ServiceLineChip
 * and keeps the ordered DTOs as Source. Failed yields an empty snapshot that carries only the
 * error. Bar turns the chips plus a selected line id into the panel's live chips and ended list.
 * Documents, TypeSub and ToneKey format one line's detail table.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile;

/// <summary>A complete read of a client's services, taken once.</summary>
public sealed record ProfileServices(
    int ClientId,
    IReadOnlyList<ServiceLineChip> Lines,
    IReadOnlyList<ServiceLineListDto> Source,
    string? TeamLeader,
    string? LoadFailure)
{
    public bool HasLines => Lines.Count > 0;

    // No number on the tab after a failed load or when the client has no service.
    public int? TabCount => LoadFailure is null && Lines.Count > 0
        ? Lines.Count
        : null;

    /// <summary>
    /// These split Lines by IsLive, keep Build's order, and are re-evaluated on every enumeration
    /// rather than cached.
    /// </summary>
    public IEnumerable<ServiceLineChip> LiveLines => Lines.Where(l => l.IsLive);
    public IEnumerable<ServiceLineChip> EndedLines => Lines.Where(l => !l.IsLive);
    public bool HasEnded => Lines.Any(l => !l.IsLive);
    public int EarlierCount => Lines.Count(l => l.IsEarlier);

    /// <summary>
    /// With empty lists, HasLines is false and TabCount is null, so a failed load shows no count on
    /// the tab.
    /// </summary>
    public static ProfileServices Failed(int clientId, string failure) => new(
        clientId,
        Array.Empty<ServiceLineChip>(),
        Array.Empty<ServiceLineListDto>(),
        null,
        failure);

    /// <summary>The services panel, from this one load. <see cref="TabCount"/> and the
    /// panel both read from here, so they always agree.</summary>
    public ServicesBar Bar(int? selectedLineId)
    {
        // picked is null when no id is selected or the id matches no line, and then no chip is
        // marked as picked.
        ServiceLineChip? picked = Lines.FirstOrDefault(l => l.LineId == selectedLineId);
        var chips = LiveLines
            .Select(l => LineChip(l, l.LineId == selectedLineId))
            .ToList();
        // The reader stays open on a line that has since ended — that line is
        // selected, and a panel that drops it cannot say which row it means.
        if (picked is { IsLive: false })
        {
            // The ended selection goes after all live chips, built as a non-current chip.
            chips.Add(LineChip(picked, true));
        }

        // The picked line is left out here only when it has ended, because it already appears
        // among the chips. When picked is null or live, every ended line is listed, and picked! is
        // not evaluated. Ended items are never shown as selected.
        var ended = EndedLines
            .Where(l => !(l.LineId == picked?.LineId) || picked!.IsLive)
            .Select(l => new ServiceBarItem(
                l.LineId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                l.Service,
                l.Period + " · " + l.DocLabel,
                false))
            .ToList();

        // The flag is true only when the selection is an ended line and at least one live line
        // exists.
        return new ServicesBar(
            chips,
            ended,
            picked is { IsLive: false } && LiveLines.Any());
    }

    /// <summary>
    /// Ended chips use "status · code" as meta and carry the "Ended service" label. Live chips join
    /// status, rank and code and skip blank parts: status "Active", an empty rank and code "X1"
    /// give "Active · X1".
    /// </summary>
    private static ServiceBarChip LineChip(ServiceLineChip line, bool picked)
    {
        string id = line.LineId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        string tooltip = line.FactsLabel + "\n" + line.ChipTitle;
        if (!line.IsLive)
        {
            return new ServiceBarChip(
                id, line.Service, line.Period, line.Status + " · " + line.Code, line.Status,
                picked, "Ended service", tooltip,
                Current: false);
        }

        string meta = string.Join(" · ", new[] { line.Status, line.Rank, line.Code }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        return new ServiceBarChip(
            id, line.Service, line.Period, meta, line.Status, picked, null, tooltip,
            Current: true);
    }

    /// <summary>
    /// Neither Build nor Failed sets this, so it stays false unless an initializer or a
    /// with-expression sets it.
    /// </summary>
    public bool Refused { get; init; }

    /// <summary>Everything the services tab draws, from the full client projection.</summary>
    public static ProfileServices Build(
        int clientId,
        IReadOnlyList<ServiceLineListDto> lines,
        string? teamLeader)
    {
        // Today is read once, so ordering, chip titles and IsEarlier all judge against the same
        // date even if midnight passes during the build.
        DateTime today = DateTime.Today;
        List<ServiceLineListDto> ordered = ClientServicesRules.InLineOrder(lines, today);
        // Rank is handed the original, unordered input list, while the other rules get only the
        // line and its period.
        List<ServiceLineChip> chips = ordered.Select(line =>
        {
            string period = FundingText.Range(line.StartDate, line.EndDate);
            return new ServiceLineChip(
                line.Id,
                line.ServiceTypeName,
                line.ServiceTypeCode,
                period,
                line.StatusDisplay,
                ToneKey(ClientServicesRules.LineTone(line.Status)),
                line.DocumentCount,
                ClientServicesRules.ChipTitle(line, period, teamLeader, today),
                ClientServicesRules.IsLive(line),
                ClientServicesRules.IsEarlier(line, today),
                ClientServicesRules.Rank(line, lines),
                ClientServicesRules.PanelFacts(line),
                ClientServicesRules.Shape(line),
                line.UsesFunding,
                line.ServiceTypeId,
                line.Status,
                line.IsExitPending,
                line.ExitNoticeId,
                line.DeclinedExitId);
        })
            .ToList();
        // LoadFailure is null here, so TabCount shows the line count whenever at least one line
        // exists.
        return new ProfileServices(clientId, chips, ordered, teamLeader, null);
    }

    /// <summary>One line's table rows, from its detail half.</summary>
    public static List<ServiceDocumentRow> Documents(
        ServiceLineDetailDto detail,
        bool lineUsesFunding,
        DateTime today)
    {
        // There is one row per document, in detail.Documents order. A value of -1 marks a numeric
        // field that does not apply: the annual allocation on exit documents, weekly hours unless
        // the document is an hourly authorisation, and the band on exits or when no band is set. A
        // missing received date shows as "—".
        return detail.Documents.Select(document =>
        {
            string status = ClientServicesRules.DocumentStatus(document, today);
            return new ServiceDocumentRow(
                document.Id,
                document.DocumentTypeDisplay,
                TypeSub(document.FileCount, ClientServicesRules.NoteLine(document, 58)),
                document.Notes,
                FundingText.Range(document.StartDate, document.EndDate),
                NullIfEmpty(ClientServicesRules.EffectiveSub(document.StartDate, document.EffectiveDate)),
                FundingText.Ordinal(document.StartDate),
                document.HasReceivedDate ? FundingText.Day(document.ReceivedDate) : "—",
                FundingText.Ordinal(document.ReceivedDate),
                ClientServicesRules.Allocation(document, lineUsesFunding),
                ClientServicesRules.AllocationSub(document, lineUsesFunding),
                document.IsExit ? -1 : document.AnnualAllocation,
                ClientServicesRules.WeeklyHours(document),
                document.IsHourlyAuthorisation ? document.WeeklyHours : -1,
                ClientServicesRules.Band(document),
                document.IsExit || document.Band == null ? -1 : (int)document.Band,
                ClientServicesRules.Coordination(document),
                status,
                ToneKey(ClientServicesRules.DocumentTone(status)),
                ClientServicesRules.Hanging(document),
                document.IsExit,
                document.ClaimCount,
                document.InvoicedLineCount,
                document.FileCount,
                ClientServicesRules.BandSub(document));
        }).ToList();
    }

    // A detail line lists the file count and the note on one sub-line.
    public static string? TypeSub(int fileCount, string? note)
    {
        // Files is null when the count is zero, and the note is null when it is null or empty.
        string? files = fileCount > 0 ? FundingText.Plural(fileCount, "file", "files") : null;
        string? shown = note is { Length: > 0 } ? note : null;
        // If both parts are null the result is null, for example (0, ""). If only one is present,
        // that part is returned alone. If both are present, they are joined with " · ".
        return files is null ? shown : shown is null ? files : files + " · " + shown;
    }

    /// <summary>Maps a funding tone to the UI's CSS tone key.</summary>
    public static string? ToneKey(FundingTone tone) => tone switch
    {
        FundingTone.Ok => "ok",
        FundingTone.Warn => "warn",
        FundingTone.Bad => "bad",
        _ => null,
    };

    /// <summary>A non-empty string, or <c>null</c>.</summary>
    private static string? NullIfEmpty(string value) => value.Length > 0 ? value : null;
}
