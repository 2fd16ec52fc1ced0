/*
 * Turns a dashboard card name into an AreaFigure summary by dispatching to the reader for that
 * card, and passes some reads through Shared under string keys. Team narrowing is read from
 * s_teams, a set of team ids where null means no narrowing. The InTeam and InTeams filters and the
 * key helpers all consult that value. Small helpers format dates, counts and mail thread rows into
 * the short phrases that cards display.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using EvtaRel.UI.Mail;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    private static AreaRow ThreadRow(MailThreadRowDto row, DateTime nowNz)
    {
        // The state word follows a fixed precedence: AsksYou beats Answered, which beats Unread;
        // when none apply it is null and the Where filter drops it from the joined line.
        var state = row.AsksYou ? "Asks you for a reply" : row.Answered ? "Answered your ask" : row.Unread ? "New" : null;
        var line = string.Join(" · ", new[] { state, MailWords.RowWho(row), MailWords.LastLine(row), MailWords.When(row.Activity, nowNz) }
            .Where(p => !string.IsNullOrWhiteSpace(p)));
        // The row is highlighted when it is unread or asks you for a reply.
        return new AreaRow(row.Subject, line, row.Unread || row.AsksYou);
    }

    /// <summary>
    /// True only for an ApiException with status 401, 403 or 404; any other status or exception
    /// type gives false.
    /// </summary>
    public static bool Refused(Exception ex) =>
        ex is ApiException api
        && (api.StatusCode == System.Net.HttpStatusCode.Unauthorized
            || api.StatusCode is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound);

    private static DateTime Today => Raldalio.Core.Time.NzClock.Now.Date;
    private static string Day(DateTime d) => d.ToString("ddd d MMM");
    private static string N(int n) => n.ToString("N0");
    /// <summary>
    /// N0 groups digits by the current culture, so Plural(1, "form waits", "forms wait") gives "1
    /// form waits" and 1200 gives "1,200 forms wait" under a comma-grouping culture.
    /// </summary>
    private static string Plural(int n, string one, string many) => N(n) + " " + (n == 1 ? one : many);

    /// <summary>
    /// Returns only the UserId from the current user's permissions, read through Shared under the
    /// key "me".
    /// </summary>
    internal async Task<int> MeAsync(IRaldalioApiClient api) => (await Shared("me", api.GetCurrentUserPermissionsAsync)).UserId;

    private static bool Narrowed => s_teams.Value != null;
    private static bool InTeams(IEnumerable<int> teamIds)
    {
        var set = s_teams.Value;
        // && binds tighter than ||, so with no narrowing everything passes, while under narrowing
        // a null id list is excluded.
        return set == null || teamIds != null && teamIds.Any(set.Contains);
    }
    private static bool InTeam(int? teamId)
    {
        var set = s_teams.Value;
        // Under narrowing, a null team id never matches.
        return set == null || teamId is { } t && set.Contains(t);
    }

    private static int[] TeamIdsNow
    {
        // Sorted so that the same set always yields the same array order.
        get { var set = s_teams.Value; return set == null ? null : set.Order().ToArray(); }
    }

    private static string TeamKey
    {
        // For example, teams {7, 3} give ":teams=3,7", and no narrowing gives "" so the key is
        // just the card name.
        get { var set = s_teams.Value; return set == null ? "" : ":teams=" + string.Join(",", set.Order()); }
    }


    public async Task<AreaFigure> ReadAsync(string card, IRaldalioApiClient api, Raldalio.Core.Dashboards.DashboardScope scope = null)
    {
        // An adopted team list runs the read inside TeamReach.Within, and the key gains ":none"
        // for an empty list. With no outer narrowing that key is "support-claims:none". TeamKey is
        // read before Within runs, so it reflects the outer narrowing.
        if (card == "support-claims" && scope?.Teams is { } adopted)
        {
            var task = card + TeamKey + (adopted.Count == 0 ? ":none" : "");
            return await Shared(task, () => TeamReach.Within(adopted, () => ReadCardAsync(card, api)));
        }
        // Only teams-attention is shared, under a key derived from the scope; every other card
        // reads directly each time.
        return card == "teams-attention"
            ? await Shared(TasksProof.TeamsKey(scope), () => ReadCardAsync(card, api)) : await ReadCardAsync(card, api);
    }

    /// <summary>
    /// Named cards match first. Any other name falls through the Read* groups, each returning null
    /// for cards it does not own, so the first group to claim a name wins. A name no group claims
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private Task<AreaFigure> ReadCardAsync(string card, IRaldalioApiClient api) => card switch
    {
        "support-claims" => SupportClaimsAsync(api),
        "payments-on-hold" => OnHoldAsync(api),
        "invoicing" => InvoicingAsync(api),
        "property-attention" => FacilitiesAsync(api, fleet: false),
        "fleet-dates" => FacilitiesAsync(api, fleet: true),
        "property-out" => StockAsync(api, PropertyStatus.Out),
        "property-in-store" => StockAsync(api, PropertyStatus.InStore),
        "pool-cars-today" => VehiclesAsync(api),
        "property-mine" => SignedOutToMeAsync(api),
        "pay-run" => PayRunAsync(api),
        "payroll-waiting" => PayrollWaitingAsync(api),
        "my-approvals" => MyApprovalsAsync(api),
        "funding-review" => FundingReviewAsync(api),
        "funding-underspending" => UnderspendingAsync(api),
        "forms-on-you" => FormsOnYouAsync(api),
        "visitors-on-site" => VisitorsOnSiteAreaAsync(api),
        "houses-attention" => HousesAttentionAsync(api),
        "beds-filled" => BedsAsync(api),
        "reviews-due" => ReviewsDueAsync(api),
        "credentials-expiring" => CredentialsAsync(api),
        "roster-cover" => CoverReadAsync(api),
        "governance-attention" => GovernanceAsync(api),
        "my-leave" => MyLeaveAsync(api),
        "my-hours" => MyHoursAsync(api),
        "my-hours-fortnights" => HoursAsync(api),
        "my-review" => MyReviewAsync(api),
        "client-week" or "client-team" or "client-goals" or "client-journals" or "client-visits" => ClientAsync(api, card),
        _ => ReadRoles(card, api) ?? ReadComms(card, api) ?? ReadPeople(card, api) ?? ReadRoster(card, api) ?? ReadFunding(card, api) ?? ReadPayroll(card, api) ?? ReadPlans(card, api) ?? ReadResidential(card, api) ?? ReadGovernance(card, api) ?? throw new ArgumentOutOfRangeException(nameof(card), card, "Not an area card")
    };

    private async Task<AreaFigure> PayRunAsync(IRaldalioApiClient api)
    {
        var period = await PayRunPeriodAsync(api);
        var stops = PayRunChecks.FileRules(period);
        // The headline is the pay day. A made file outranks the stop count in the message, and the
        // card alerts only when no file exists and at least one stop remains.
        return new AreaFigure(Day(period.Fortnight.PayDay),
            period.FileMade != null ? "The pay file for " + period.Fortnight.Label + " is made."
            : stops.Count == 0 ? "Nothing stops the pay file for " + period.Fortnight.Label + "."
            : Plural(stops.Count, "thing stops", "things stop") + " the pay file for " + period.Fortnight.Label + ".",
            period.FileMade == null && stops.Count > 0)
        {
            Counts =
            [
                new AreaCount("stopping the file", N(stops.Count), stops.Count > 0),
                new AreaCount("not accepted", N(period.NotAccepted), period.NotAccepted > 0),
                new AreaCount("accepted, not locked", N(period.AcceptedNotLocked), false)
            ],
            Rows = stops.Select(s => new AreaRow(s, null, true)).ToList(),
            Empty = "Nothing stops the pay file.",
            Go = OnFortnight("pay-run", period)
        };
    }

    /// <summary>
    /// Any reason not listed here reads as "Decided".
    /// </summary>
    private static string OwedWord(FormOwedReason reason) => reason switch
    {
        FormOwedReason.AwaitingStep => "To decide",
        FormOwedReason.Asked => "Asked of you",
        FormOwedReason.SentBack => "Sent back to you",
        FormOwedReason.Action => "An action for you",
        FormOwedReason.Acknowledge => "To acknowledge",
        _ => "Decided"
    };

    private async Task<AreaFigure> FormsOnYouAsync(IRaldalioApiClient api)
    {
        // The key includes the user id, so MeAsync must resolve before the forms read is looked
        // up.
        var mine = await Shared("orders:" + await MeAsync(api), () => api.GetFormsOwedAsync());
        if (mine.Count == 0) return new("0", "Nothing owed", false) { Go = CardTarget.For("forms-on-you"), Hint = "Nothing is waiting on you.", Empty = "No one is waiting on you." };
        // Overdue and urgent first, then by when each is due or has been owed since.
        var owed = mine.OrderByDescending(f => f.Overdue).ThenByDescending(f => f.Urgent).ThenBy(f => f.DueAt ?? f.Since).ToList();
        // The card alerts when any owed form is overdue or urgent.
        var late = owed.Count(f => f.Overdue || f.Urgent);
        return new AreaFigure(N(owed.Count), Plural(owed.Count, "form waits", "forms wait") + " on you.", late > 0)
        {
            Go = CardTarget.For("forms-on-you"),
            Rows = owed.Select(f => new AreaRow(f.TypeName + (f.ClientName is null ? "" : " · " + f.ClientName),
                OwedWord(f.Reason) + (f.DueAt is { } due ? " · due " + Day(due) : ""), f.Overdue || f.Urgent)).ToList(),
            Empty = "No one is waiting on you."
        };
    }
}
