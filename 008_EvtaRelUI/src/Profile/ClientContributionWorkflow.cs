using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Files what a client contribution is going to be, per day.
///
/// <para>A single step. The history is a ledger: each amount runs from its day
/// until the next one begins. What goes in is the date, the amount and an
/// optional note; the amount counts only once its text reads as a number
/// under $1,000. An amount on file can also be removed.</para>
/// </summary>
public sealed class ClientContributionWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;

    public ClientContributionWorkflow(IRaldalioApiClient api, int clientId, string clientName,
        IReadOnlyList<ClientContributionDto> history)
    {
        _api = api;
        ClientId = clientId;
        ClientName = clientName;
        History = history;

        // A new amount is about today until the operator says otherwise.
        FromDate = DateTime.Today;
    }

    public int ClientId { get; }
    public string ClientName { get; }

    /// <summary>The amounts on file for the client.</summary>
    public IReadOnlyList<ClientContributionDto> History { get; private set; }

    public override string Eyebrow => ClientName;
    public override string Title => "Client contribution";
    public override IReadOnlyList<string> StepNames => [Title];
    public override string FinishLabel => "Save";
    public override bool Wide => false;

    public override string Rule =>
        "The amount runs from its day until the next one starts. Earlier amounts are kept.";

    public DateTime FromDate { get; private set; }
    public string AmountText { get; private set; } = "";
    public string Note { get; private set; } = "";

    public void SetFromDate(DateTime day) { FromDate = day.Date; Notify(); }
    public void SetAmount(string text) { AmountText = text; Notify(); }
    public void SetNote(string text) { Note = text; Notify(); }

    /// <summary>The amount, or null while it is not a dollar amount under $1,000.</summary>
    public decimal? Amount
    {
        get
        {
            if (!decimal.TryParse(
                    AmountText.Trim().TrimStart('$').Replace(",", ""),
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var v)
                || v < 0m || v >= 1000m) return null;
            // decimal.Round uses banker's rounding, so 48.515 becomes 48.52 and 48.525 becomes
            // 48.52.
            return decimal.Round(v, 2);
        }
    }

    /// <summary>The amount that already runs from this day, if one does.</summary>
    public ClientContributionDto? SameDay => History.FirstOrDefault(h => h.FromDate.Date == FromDate);

    /// <summary>
    /// Empty text and text that does not parse get different messages. Missing is null only when
    /// Amount has a value, and CanNext relies on that.
    /// </summary>
    public string? Missing =>
        AmountText.Trim().Length == 0 ? "Give the amount a day."
        : Amount is null ? "The amount reads like 48.51, a day, and is under $1,000."
        : null;

    public override bool CanNext => Missing is null && !IsBusy;

    /// <summary>
    /// A changed date alone does not make the form dirty. Only amount or note text does.
    /// </summary>
    public override bool IsDirty => AmountText.Trim().Length > 0 || Note.Trim().Length > 0;
    public override string DiscardLine => "The contribution is not changed.";

    /// <summary>The span an amount covers, as the page writes it.</summary>
    public static string Span(ClientContributionDto step)
    {
        // A step with no end date is the open-ended, current amount.
        if (step.ToDate is not { } to) return "From " + Day(step.FromDate);
        return Day(step.FromDate) + " to " + Day(to);
    }

    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>Removes an amount and takes the history the server returns.</summary>
    public async Task RemoveAsync(ClientContributionDto step)
    {
        // The history is replaced only when the server call succeeds. Notify runs either way, so a
        // failure state from RunAsync still gets shown.
        if (await RunAsync(async () =>
        {
            History = await ClientContributionsApi.DeleteClientContributionAsync(_api, ClientId, step.Id);
        }))
            Wrote(ClientId);
        Notify();
    }

    protected override async Task FinishAsync()
    {
        // CanNext should already block this. The guard keeps a request from being sent without a
        // valid amount.
        if (Amount is not { } amount) return;

        if (await RunAsync(async () =>
        {
            History = await ClientContributionsApi.AddClientContributionAsync(_api, ClientId,
                new AddClientContributionRequest
                {
                    FromDate = FromDate,
                    DailyAmount = amount,
                    Note = Note.Trim().Length == 0 ? null : Note.Trim(),
                });
        }))
            Done(ClientId);
    }
}
