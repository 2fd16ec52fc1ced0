/*
 * Prepares a new rate version for one funder and service type, starting from the cells of a basis
 * version, and sends only the cells whose typed rate differs from the basis. The constructor picks
 * the basis and writes each cell's rate as two-decimal text into both the baseline and the
 * editable values, so a fresh workflow has no changes. SetRate edits those values, and Changed
 * compares them against the baseline on every read. FinishAsync sends the changed cells with the
 * start day and reason, and Settle turns the reply into Done or a Failure message.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>
/// Add a rate version. A changed rate starts on a day; the rest carry forward at today's rate.
///
/// Every cell is there to edit, and the workflow sends only what was changed.
/// </summary>
[WorkflowBody(typeof(RatesBody))]
public sealed class RateVersionWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly RateScheduleDto _schedule;
    /// <summary>
    /// The basis rate text for each cell id, set only in the constructor; it is the baseline
    /// Changed measures against.
    /// </summary>
    private readonly Dictionary<int, string> _was = new();

    /// <summary>What the operator has typed, by cell.</summary>
    public Dictionary<int, string> Values { get; } = new();

    public string Reason { get; private set; } = "";

    public RateVersionWorkflow(IRaldalioApiClient api, RateScheduleDto schedule, DateTime today)
    {
        _api = api;
        _schedule = schedule;

        Subtitle = schedule.Funder + " · " + schedule.ServiceType;
        // The day defaults to tomorrow, written as yyyy-MM-dd in the invariant culture, which is
        // the form CanNext and FinishAsync parse.
        From = today.AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        // Start from the version in force, or else the first that has not been withdrawn; a schedule
        // may have none yet.
        RateVersionDto? basis = schedule.Versions.FirstOrDefault(v => v.State == "In force")
            ?? schedule.Versions.FirstOrDefault(v => !v.Withdrawn);

        // With no basis version there are no cells, so Changed is always empty and CanNext stays
        // false.
        Cells = basis?.Cells ?? [];
        foreach (RateCellDto cell in Cells)
            _was[cell.Id] = Values[cell.Id] = cell.Rate.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public IReadOnlyList<RateCellDto> Cells { get; }

    public string From { get; private set; }

    /// <summary>
    /// The comparison is on text, not on numbers. Typing "12.5" over "12.50" counts as a change,
    /// while added spaces around "12.50" do not. Only ids in Cells are looked at.
    /// </summary>
    private List<RateCellDto> Changed =>
        Cells.Where(c => Values.TryGetValue(c.Id, out string? v) && v.Trim() != _was[c.Id]).ToList();

    public override string Eyebrow => "Rates";
    public override string Title => "Add a version";
    public override IReadOnlyList<string> StepNames => ["The version"];
    public override string FinishLabel => "Add version";
    public override string Rule => "A changed rate starts on the day; the rest carry forward at today's rate. It prices service authorisations saved after it, across the organisation. Before its day it can be withdrawn.";

    public override bool CanNext =>
        DateTime.TryParse(From, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
        && Reason.Trim().Length > 0
        && Changed.Count > 0;

    /// <summary>
    /// Reason is tested untrimmed here, so a reason of only spaces makes the workflow dirty but
    /// does not let it finish.
    /// </summary>
    public override bool IsDirty => Reason.Length > 0 || Changed.Count > 0;
    public override string DiscardLine => "The version you were adding will be lost.";

    public void SetFrom(string v) { From = v; Notify(); }
    public void SetReason(string v) { Reason = v; Notify(); }
    public void SetRate(int cellId, string v) { Values[cellId] = v; Notify(); }

    /// <summary>"Central · Band 2 · Hourly", or what is there of it — a ceiling has no band.</summary>
    public static string CellWord(RateCellDto c) => string.Join(" · ", new[]
    {
        c.Region,
        c.Band is byte band ? "Band " + band : null,
        FunderRateRules.ClassWord(c.SupportClass),
    }.Where(x => !string.IsNullOrEmpty(x)));

    protected override async Task FinishAsync()
    {
        RateWriteResultDto? result = null;

        bool ok = await RunAsync(async () => result = await _api.AddRateVersionAsync(new AddRateVersionRequest
        {
            FunderId = _schedule.FunderId,
            ServiceTypeId = _schedule.ServiceTypeId,
            Reason = Reason,
            EffectiveFrom = DateTime.Parse(From, CultureInfo.InvariantCulture),
            Cells = Changed.Select(c => new RateCellRequest
            {
                FunderRegionId = c.FunderRegionId,
                Band = c.Band,
                SupportClass = c.SupportClass,
                UnitCode = c.UnitCode,
                Rate = decimal.TryParse(Values[c.Id], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate)
                    ? rate
                    : null,
            }).ToList(),
        }));

        Settle(ok, result);
    }

    private void Settle(bool ok, RateWriteResultDto? result)
    {
        // When RunAsync reports failure, nothing more is done here.
        if (!ok) return;

        // A reply with Ok false shows its Problem. A null reply, or a missing Problem, falls back
        // to the fixed message.
        if (result != null && result.Ok) Done(result.Id);
        else { Failure = result?.Problem ?? "The version was not added."; Notify(); }
    }
}
