using System.Linq;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Governance;
using Raldalio.Core.Enums;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>The card readings a manager looks across, all read in one place.</summary>
public sealed partial class AreaCardReads
{
    // -- Services ------------------------------------------------------

    /// <summary>Rate changes dated ahead, soonest first, as the server has them.</summary>
    private async Task<AreaFigure> FunderRatesComingAsync(IRaldalioApiClient api)
    {
        // A null reply becomes an empty set of schedules, so the card shows none rather than
        // failing. Only versions in the "Future" state that are not withdrawn count. Each one
        // keeps its schedule so the row can name the funder and service type. Sorting by
        // EffectiveFrom puts the soonest change at index 0.
        var upcoming = (await Shared("funder-rates", async () =>
                await api.GetFunderRatesAsync() ?? new FunderRatesDto()))
            .Schedules.SelectMany(s => s.Versions
                .Where(v => v.State == "Future" && !v.Withdrawn)
                .Select(v => (Schedule: s, Version: v)))
            .OrderBy(x => x.Version.EffectiveFrom).ToList();
        // upcoming[0] is read only after the count is checked, so an empty list never indexes.
        return new AreaFigure(N(upcoming.Count),
            upcoming.Count == 0 ? "No rate changes dated ahead." :
                $"{Plural(upcoming.Count, "rate change is", "rate changes are")} dated ahead. The next is {Day(upcoming[0].Version.EffectiveFrom)}.")
        {
            Counts = new EquatableArray<AreaCount>(new("coming", N(upcoming.Count)),
                new("next", upcoming.Count == 0 ? "–" : Day(upcoming[0].Version.EffectiveFrom))),
            Rows = [.. upcoming.Select(x => new AreaRow($"{x.Schedule.Funder} · {x.Schedule.ServiceType}", $"From {Day(x.Version.EffectiveFrom)}"))],
            Empty = "No rate changes dated ahead.",
        };
    }

    /// <summary>Agreements signed that have not gone to the NASC.</summary>
    private async Task<AreaFigure> AgreementsToSendAsync(IRaldalioApiClient api)
    {
        // Agreements with no SignedOn date sort after every dated one, because DateTime.MaxValue
        // stands in for the missing date.
        var rows = (await Shared("agreements-unsent", () => api.GetAgreementSubmissionsAsync(true)))
            .OrderBy(r => r.SignedOn ?? DateTime.MaxValue).ToList();
        // This count feeds both the figure's flag and the "signed over a week ago" count. Rows are
        // flagged by the same IsSignedOverAWeek test, so the two always agree.
        var waiting = rows.Count(IsSignedOverAWeek);
        // The flag is raised only when at least one agreement has waited past the IsSignedOverAWeek test,
        // not merely when some are unsent.
        return new AreaFigure(N(rows.Count),
            rows.Count == 0 ? "Every signed agreement has gone to the NASC." :
                $"{Plural(rows.Count, "signed agreement waits", "signed agreements wait")} to go to the NASC.", waiting > 0)
        {
            Counts = new EquatableArray<AreaCount>(new("to send", N(rows.Count)),
                new("signed over a week ago", N(waiting), waiting > 0)),
            Rows = [.. rows.Select(r => new AreaRow($"{r.ClientName} · {r.ServiceLine}",
                string.Join(" · ", new[] { r.Nasc, r.SignedOn is { } d ? $"signed {Day(d)}" : null }
                    .Where(x => !string.IsNullOrWhiteSpace(x))), IsSignedOverAWeek(r)))],
            Empty = "Every signed agreement has gone to the NASC.",
        };
    }

    /// <summary>The chart key a claim counts under by its status, or <c>null</c>
    /// for a status the chart leaves out.</summary>
    private static string? ClaimMonthKey(ServiceClaimStatus s) => s switch
    {
        ServiceClaimStatus.Paid or ServiceClaimStatus.PaidInRepayment => "paid",
        ServiceClaimStatus.Processing => "proc",
        ServiceClaimStatus.Pending or ServiceClaimStatus.Accepted => "pend",
        ServiceClaimStatus.OnHold => "hold",
        _ => null,
    };

    // -- Governance ----------------------------------------------------

    private Task<AreaFigure>? ReadGovernance(string card, IRaldalioApiClient api) => card switch
    {
        "governance-risks" => GovRisksAsync(api),
        "governance-compliance" => GovComplianceAsync(api),
        "governance-incidents" => GovIncidentsAsync(api),
        "governance-complaints" => GovComplaintsAsync(api),
        "governance-policies" => GovPoliciesAsync(api),
        "governance-plan" => GovPlanAsync(api),
        "governance-contracts-ending" => GovContractsEndingAsync(api),
        "governance-board-actions" => GovActionsAsync(api),
        "governance-next-meeting" => GovMeetingAsync(api),
        "governance-resolutions" => GovResolutionsAsync(api),
        "governance-interests" => GovInterestsAsync(api),
        "governance-history" => GovHistoryAsync(api),
        "admin-access-requests" => AdminAccessRequestsAsync(api),
        "admin-signed-in-now" => AdminSignedInNowAsync(api),
        "admin-behind-on-updates" => AppVersionsAsync(api),
        "admin-logins" => AdminLoginsAsync(api),
        "admin-offline-computers" => AdminOfflineComputersAsync(api),
        "admin-positions" => AdminPositionsAsync(api),
        "admin-history" => AdminHistoryAsync(api),
        "admin-exports" => AdminExportsAsync(api),
        "faults-server-now" => FaultsServerNowAsync(api),
        "faults-unread" => FaultsUnreadAsync(api),
        "faults-stalls" => FaultsStallsAsync(api),
        "faults-slow-routes" => FaultsSlowRoutesAsync(api),
        "faults-freezes" => FaultsFreezesAsync(api),
        "faults-claim-reads" => FaultsClaimReadsAsync(api),
        "feedback-considering" => FeedbackConsideringAsync(api),
        "feedback-done" => FeedbackDoneAsync(api),
        "feedback-ask-raldalio" => FeedbackQuestionsAsync(api),
        _ => null,
    };

    /// <summary>
    /// Lists only risks whose current rating, taken from the initial and residual ratings, is High
    /// or Extreme.
    /// </summary>
    private async Task<AreaFigure> GovRisksAsync(IRaldalioApiClient api)
    {
        var g = await GovReadAsync(api);
        // The descending sort on the rating relies on Extreme ordering above High in RiskRating.
        // Within each rating, the earliest review comes first.
        var hot = g.Centre.Risks.Select(r => (R: r, Rating: GovIndex.Rating(r)))
            .Where(x => x.Rating is RiskRating.High or RiskRating.Extreme)
            .OrderByDescending(x => x.Rating).ThenBy(x => x.R.NextReview).ToList();
        // The high count is hot.Count minus this, which works only because the filter keeps just
        // High and Extreme. For example, 5 hot risks with 2 extreme gives 3 high.
        var extreme = hot.Count(x => x.Rating == RiskRating.Extreme);
        // A review due today is not yet overdue.
        var due = hot.Count(x => x.R.NextReview.Date < Today);
        // A row is flagged when the risk is extreme or its review is overdue. A high risk reviewed
        // on time stays unflagged.
        return new AreaFigure(N(hot.Count),
            hot.Count == 0 ? "No risk is rated high or extreme." : $"{N(extreme)} extreme, {N(hot.Count - extreme)} high. {Plural(due, "review is", "reviews are")} overdue.", hot.Count > 0)
        {
            Counts = new EquatableArray<AreaCount>(new("extreme", N(extreme), extreme > 0), new("high", N(hot.Count - extreme)),
                new("review overdue", N(due), due > 0)),
            Rows = [.. hot.Select(x => new AreaRow($"{GovernanceRules.Word(x.Rating)} · {x.R.Category} · {x.R.Title}",
                $"{g.Names(x.R.OwnerIds)} · Review due {Day(x.R.NextReview)}", x.Rating == RiskRating.Extreme || x.R.NextReview.Date < Today))],
            Empty = "No risk is rated high or extreme.",
        };
    }
}
