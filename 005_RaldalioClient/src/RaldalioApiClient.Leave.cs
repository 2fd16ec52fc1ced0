using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Payroll;

namespace Raldalio.Client
{
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender,
    IHeldJournalSender
{
    /// <summary>
    /// A Staff Member writes one journal entry about a person.
    /// </summary>
    public async Task<JournalWriteResultDto> CreateJournalAsync(int clientId, CreateJournalRequest body)
    {
        using var request = CreateAuthenticatedRequest(
            HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/clients/{0}/plan/journals", clientId));
        // The body is sent as JSON. The client id goes in the path and is formatted with the
        // invariant culture.
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<JournalWriteResultDto>(response, "The journal entry was not saved");
    }

    /// <summary>
    /// A Staff Member changes the wording of their own entry.
    /// </summary>
    public Task<JournalWriteResultDto> EditJournalAsync(int clientId, int journalId, EditJournalRequest body)
    {
        // Goes through JournalMoveAsync, so the edit is also sent without automatic retry.
        return JournalMoveAsync(HttpMethod.Put, "api/clients/{0}/plan/journals/{1}", clientId, journalId, body,
            "The change was not saved");
    }

    /// <summary>
    /// A Staff Member sends a sent note again: the wording changes, anyone who read
    /// it is invited to the new words, and nothing is lost. Idempotent.
    /// </summary>
    public Task<JournalWriteResultDto> ResubmitJournalAsync(int clientId, int journalId,
        ResubmitJournalRequest body)
    {
        // Goes through JournalMoveAsync, so the resubmit is sent only once by the pipeline even
        // though the server treats it as idempotent.
        return JournalMoveAsync(HttpMethod.Post, "api/clients/{0}/plan/journals/{1}/resubmit",
            clientId, journalId, body, "The entry was not sent again");
    }

    /// <summary>
    /// Shared by EditJournalAsync and ResubmitJournalAsync. The template takes two placeholders,
    /// {0} for the client and {1} for the journal, and is formatted with the invariant culture.
    /// </summary>
    private async Task<JournalWriteResultDto> JournalMoveAsync(HttpMethod method, string template, int clientId,
        int journalId, object body, string failure)
    {
        using var request = CreateAuthenticatedRequest(method,
            string.Format(CultureInfo.InvariantCulture, template, clientId, journalId));
        // The parameter is typed object, so the runtime type is passed in. That way the JSON holds
        // the members of the EditJournalRequest or ResubmitJournalRequest actually given, not just
        // those of the declared type.
        request.Content = JsonContent.Create(body, body.GetType());
        // Edits and resubmits both go through here, and both are marked with
        // HttpConfig.NoRetryOption so the HTTP pipeline does not send the same write a second time
        // on its own.
        request.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<JournalWriteResultDto>(response, failure);
    }
    /// <summary>
    /// One person's workplace leave balances: quarter-hours of the Annual leave and
    /// of the Personal and/or Carer&apos;s leave the plan is owed (or hasn&apos;t
    /// earned yet), days of the Paid Parental leave, all as one figure. The balances
    /// run on hours worked, so which category is which shows hour for hour.
    /// </summary>
    public Task<LeaveBalancesDto?> GetLeaveBalancesAsync()
    {
        // SendJsonAsync carries the GET with no body. The failure text is what the caller sees if
        // it fails.
        return SendJsonAsync<LeaveBalancesDto>(HttpMethod.Get, "api/payroll/balances", null,
            "The leave balances were not read");
    }


    /// <summary>
    /// A Staff Member&apos;s own leave balances: what the plan owes them,
    /// in hours.
    /// </summary>
    /// <param name="userId">The Raldalio User Account whose balances are read.</param>
    /// <returns>The balances, or nothing when that person is not in Raldalio.</returns>
    public Task<LeaveBalanceStaffDto?> GetLeaveBalancesForAsync(int userId)
    {
        // The path comes from ApiEndpoints.LeaveBalances.Person, so routes for a person live in
        // one place.
        return SendJsonAsync<LeaveBalanceStaffDto>(HttpMethod.Get, ApiEndpoints.LeaveBalances.Person(userId),
            null, "The leave balances were not read");
    }


    /// <summary>
    /// One person's balance movements for one category, one per instalment, each
    /// with the timesheet or Leave form it came from. Oldest first.
    /// </summary>
    public Task<List<LeaveLedgerRowDto>?> GetLeaveBalanceHistoryAsync(int userId, LeaveBalanceType type)
    {
        // One call returns the rows for one person and one category only.
        return SendJsonAsync<List<LeaveLedgerRowDto>>(HttpMethod.Get,
            ApiEndpoints.LeaveBalances.History(userId, type), null, "The leave history was not read");
    }


    /// <summary>
    /// Sets one person's balance to a figure with a stated reason.
    /// </summary>
    /// <param name="userId">The Raldalio User Account whose balance is set.</param>
    /// <param name="type">Which balance is set.</param>
    /// <param name="request">What it is set to, what it was, and why.</param>
    /// <returns>The balances afterwards.</returns>
    /// <exception cref="ApiRequestException">When the reason is missing or the past is closed.</exception>
    public Task<LeaveBalanceStaffDto?> AdjustLeaveBalanceAsync(int userId, LeaveBalanceType type,
        LeaveBalanceAdjustRequest request)
    {
        // The request carries the new figure, the old one and the reason. The server can refuse a
        // missing reason or a closed past, which surfaces as ApiRequestException.
        return SendJsonAsync<LeaveBalanceStaffDto>(HttpMethod.Post,
            ApiEndpoints.LeaveBalances.Adjust(userId, type), request, "The leave balance was not adjusted");
    }


    /// <summary>
    /// Hours worked since the place last agreed each balance, read under today's
    /// rules: what each person OUGHT to be owed, next to what they were.
    /// </summary>
    /// <returns>Every balance, its cutovers, the people whose history is gone, and what it worked out.</returns>
    public Task<LeaveRecalculatedDto?> GetLeaveRecalculatedAsync()
    {
        // This only reads and settles nothing; ApplyLeaveRecalculatedAsync makes it the past.
        return SendJsonAsync<LeaveRecalculatedDto>(HttpMethod.Get, "api/payroll/balances/recalculated", null,
            "The recalculated balances were not read");
    }


    /// <summary>
    /// Makes the recalculation the past — one person's, or everyone&apos;s — by
    /// cutting each balance over with the shortfall as Adjustment rows.
    /// </summary>
    /// <param name="request">What to cut over, for whom, and what it is about.</param>
    /// <returns>How many balances and people it settled; zeros when the plan absorbs nothing.</returns>
    /// <exception cref="ApiRequestException">When the note is missing.</exception>
    public Task<LeaveRecalcApplyResultDto?> ApplyLeaveRecalculatedAsync(LeaveRecalcApplyRequest request)
    {
        // The result is zeros, not null, when the plan absorbs nothing.
        return SendJsonAsync<LeaveRecalcApplyResultDto>(HttpMethod.Post,
            "api/payroll/balances/recalculated/apply", request, "The recalculation was not applied");
    }


    /// <summary>
    /// What a cashing out of leave would be worth, before any of it: the
    /// hours, the gross that money becomes, and what stays behind. Null when the
    /// category cannot be cashed, or nothing of that record is left.
    /// </summary>
    /// <param name="type">Personal, Annual, or Carer&apos;s — the tokens the site uses.</param>
    /// <param name="amount">The hours to cash out, or nothing for all that stands.</param>
    /// <param name="recordId">The timesheet week to refund on, for the category cashed there.</param>
    public async Task<LeaveCashOutPreviewDto?> PreviewLeaveCashOutAsync(string type, double? amount, int? recordId)
    {
        // The amount is written with the invariant culture, so 1.5 hours goes out as "1.5" and
        // never "1,5". A null amount leaves the parameter off, which asks for all that stands. The
        // type is escaped because it is free text from the caller.
        var path = $"api/leave/cashout/preview?type={Uri.EscapeDataString(type)}" +
                   (amount is { } a ? "&amount=" + a.ToString(CultureInfo.InvariantCulture) : "") +
                   (recordId is { } r ? $"&recordId={r.ToString(CultureInfo.InvariantCulture)}" : "");
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, path));
        // A 404 means the category cannot be cashed or nothing of that record is left, so it
        // becomes null. Every other status is unwrapped and may throw.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeaveCashOutPreviewDto>(response, "The leave balance did not load");
    }
    private async Task<HttpResponseMessage> MailPostAsync(string url, object? body, bool sameHoweverOften = false)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post, url);
        // A null body becomes an empty JSON object, so every mail POST carries a JSON body, "{}"
        // at the least. Generic object is used so the anonymous type and any request type go
        // through the same call.
        request.Content = JsonContent.Create<object>(body ?? new { });
        // Only a caller that passes true marks the request as giving the same outcome however
        // often it is sent. Without the mark, the request carries no SafeToRepeatOption at all.
        if (sameHoweverOften)
        {
            // MarkMailOpenedAsync is the caller here that passes true. Recording an open twice
            // leaves the same result as recording it once.
            request.Options.Set(HttpConfig.SafeToRepeatOption, true);
        }
        return await _httpClient.SendAsync(request);
    }

    private async Task<T?> MailWriteAsync<T>(string url, object? body,
        string failure, bool sameHoweverOften = false) where T : class
    {
        var response = await MailPostAsync(url, body, sameHoweverOften);
        // A 404 comes back as null instead of going through UnwrapApiResponseAsync. A missing
        // thread or target is therefore an answer for the caller, not an error.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<T>(response, failure);
    }

    private async Task<bool> MailDoAsync(string url, string failure, bool sameHoweverOften = false)
    {
        var response = await MailPostAsync(url, null, sameHoweverOften);
        // The && stops at a 404, so the body is not read and the result is false. On any other
        // status the unwrapped bool decides, and an error status goes through
        // UnwrapApiResponseAsync with the failure text.
        return response.StatusCode != System.Net.HttpStatusCode.NotFound &&
               await UnwrapApiResponseAsync<bool>(response, failure);
    }
    /// <summary>
    /// The folders of the mail system, with the counts and the preview of each.
    /// </summary>
    /// <param name="request">The folder to fill in, and the search if there is one.</param>
    /// <returns>The folders the server answered; null when it cannot be reached.</returns>
    public async Task<MailListDto?> GetMailListAsync(MailListRequest request)
    {
        using var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/mail/list");
        message.Content = JsonContent.Create(request);
        // This is a POST only because the folder and search go in the body. It is marked as
        // changing nothing so the pipeline can treat it like a read.
        message.Options.Set(HttpConfig.ChangesNothingOption, true);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<MailListDto>(response, "Failed to read your threads");
    }

    /// <summary>How many threads hold something they have not read.</summary>
    /// <returns>The number.</returns>
    public async Task<int> GetMailUnreadCountAsync()
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, "api/mail/unread-count"));
        // This count has no 404 fallback, so any error status goes through UnwrapApiResponseAsync.
        return await UnwrapApiResponseAsync<int>(response, "Failed to count what is new");
    }

    /// <summary>How many threads wait on the person who asked.</summary>
    /// <returns>The number; null when the server is older than this build.</returns>
    public async Task<int?> GetMailWaitingCountAsync()
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, "api/mail/waiting-count"));
        // A server older than this build has no waiting-count route and answers 404. That is null
        // here, so callers can tell "no count" apart from a count of 0.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<int>(response, "Failed to count what waits on you");
    }

    /// <summary>
    /// One thread, whole: every message, oldest first, with the reply boxes and
    /// the rules about each box. Opening it marks the person as having read it.
    /// </summary>
    /// <param name="threadId">The thread: a note, or an agency review.</param>
    /// <returns>The thread; null when it is not yours.</returns>
    public async Task<MailThreadDto?> GetMailThreadAsync(int threadId)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, $"api/mail/threads/{threadId}"));
        // A thread that is not the caller's comes back as 404 and is returned as null.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<MailThreadDto>(response, "Failed to read the thread");
    }

    /// <summary>Marks that the person has read the thread.</summary>
    /// <returns>False when nothing was there.</returns>
    public Task<bool> MarkMailOpenedAsync(int threadId)
    {
        // Passes true because marking a thread opened twice leaves the same state as once.
        return MailDoAsync($"api/mail/threads/{threadId}/opened", sameHoweverOften: true,
            failure: "Failed to record that you opened the thread");
    }

    /// <summary>
    /// The people a message can be addressed to: the Staff Members of the plans
    /// the person works on.
    /// </summary>
    /// <param name="search">Any letters of a name.</param>
    /// <param name="threadId">A note sent again: the addresses already on it carry on.</param>
    /// <returns>The people; empty when there is no search.</returns>
    public async Task<List<MailPersonPickDto>> FindMailPeopleAsync(string search, int? threadId = null)
    {
        // A null search is sent as an empty value instead of failing. The server then answers with
        // the empty list described above.
        var url = "api/mail/people?search=" + Uri.EscapeDataString(search ?? "");
        // The thread id is added only for a note sent again, so the addresses already on it carry
        // on into the picker.
        if (threadId is { } t)
        {
            url += $"&threadId={t}";
        }
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, url));
        return await UnwrapApiResponseAsync<List<MailPersonPickDto>>(response, "The search did not load");
    }

    /// <summary>A top person searching who may read the Clients they work for.</summary>
    /// <param name="search">Any letters of a name.</param>
    /// <param name="clients">The Clients to search within; their own service's Staff are left out.</param>
    public async Task<List<MailPersonPickDto>> FindMailReadersAsync(string search, IReadOnlyCollection<int> clients)
    {
        var url = "api/mail/people?search=" + Uri.EscapeDataString(search ?? "");
        // Each Client is a separate readsFor parameter. Clients 4 and 9 give
        // "&readsFor=4&readsFor=9". An empty collection adds none and sends the same request as a
        // plain people search.
        foreach (var id in clients)
        {
            url += $"&readsFor={id}";
        }
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, url));
        return await UnwrapApiResponseAsync<List<MailPersonPickDto>>(response, "The search did not load");
    }

    /// <summary>
    /// Asks Raldalio to clean up a draft: what it suggests, and what it could not.
    /// </summary>
    /// <param name="body">Who it is to, what has been written, what it asks for or guards against.</param>
    /// <returns>The result, at once or later; the server limit when the month&apos;s allowance is used.</returns>
    public async Task<MailAssistResultDto?> AssistMailAsync(MailAssistRequest body)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/mail/assist");
        request.Content = JsonContent.Create(body);
        // The request is marked by AsksClaude before sending.
        AsksClaude(request);
        var response = await _httpClient.SendAsync(request);
        // The result may come at once or later, and a used-up monthly allowance comes back as the
        // server limit.
        return await UnwrapApiResponseAsync<MailAssistResultDto>(response, "Raldalio could not help with the message");
    }

    /// <summary>
    /// What each thread a message links to says now: whether it is still there,
    /// whether it is finished, whether the person reading has opened it, and what
    /// it is about. None of it is kept.
    /// </summary>
    /// <param name="links">The links to answer about.</param>
    /// <returns>The answers, one for each link.</returns>
    public async Task<List<MailLinkDto>?> ReadMailLinksAsync(List<MailLinkRequest> links)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/mail/links");
        request.Content = JsonContent.Create(new MailLinksRequest { Links = links });
        // Like the mail list, this POST carries its links in the body but changes nothing on the
        // server, and it is marked so.
        request.Options.Set(HttpConfig.ChangesNothingOption, true);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<MailLinkDto>>(response, "Failed to read the links");
    }

    /// <summary>
    /// The groups a note can be addressed to: the contact-list folders its
    /// people sit in, kept groups, and the service&apos;s own Clients.
    /// </summary>
    /// <returns>The groups; empty when the server is too old to have them.</returns>
    public async Task<List<MailGroupChoiceDto>> GetMailGroupsAsync()
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, "api/mail/groups"));
        // An older server without groups answers 404. That becomes an empty list, so the caller
        // can show no groups without handling a null.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? new()
            : await UnwrapApiResponseAsync<List<MailGroupChoiceDto>>(response, "Failed to read the groups");
    }

    /// <summary>
    /// Who a group holds now, for choosing who to remove when they answer.
    /// </summary>
    /// <param name="kind">&quot;folder&quot;, &quot;kept&quot;, or &quot;service&quot;.</param>
    /// <param name="id">The folder, the group, or the service.</param>
    /// <returns>The group and who is in it; null where it is the wrong person&apos;s or gone.</returns>
    public async Task<MailGroupPeopleDto?> GetMailGroupPeopleAsync(string kind, int id)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Mail.GroupPeople(kind, id)));
        // A 404 covers both a group that belongs to someone else and one that is gone, and both
        // give null.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<MailGroupPeopleDto>(response, "Failed to read who is in the group");
    }

    /// <summary>
    /// Saves a named list of people as one of the sender&apos;s own groups, to
    /// use in a note or keep and use again.
    /// </summary>
    /// <param name="request">The name and the people named.</param>
    /// <returns>The group as saved.</returns>
    public async Task<MailGroupChoiceDto?> SaveMailOwnGroupAsync(MailOwnGroupRequest request)
    {
        using var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/mail/groups/mine");
        message.Content = JsonContent.Create(request);
        // Saving a group is not repeated by the pipeline, so one call makes at most one group.
        message.Options.Set(HttpConfig.NoRetryOption, true);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<MailGroupChoiceDto>(response, "The group was not saved");
    }

    /// <summary>
    /// Takes one of the sender&apos;s own groups away. Answers back whether
    /// there was one there.
    /// </summary>
    public async Task<bool> RemoveMailOwnGroupAsync(int id)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Delete, ApiEndpoints.Mail.OwnGroup(id)));
        // A 404 means there was no such group, which returns false. Otherwise the server's own
        // bool is the answer.
        return response.StatusCode != System.Net.HttpStatusCode.NotFound
               && await UnwrapApiResponseAsync<bool>(response, "The group was not removed");
    }

    /// <summary>
    /// Who is connected to a Client for a note differently from the plan screen:
    /// every Staff Member sees the whole plan teams list, but only the ones who
    /// have been ASSIGNED to this person are ticked - so a note goes to those who
    /// do the work, and never to everyone just because they can see the plan.
    /// </summary>
    /// <param name="clientId">The person the note is about.</param>
    /// <returns>The plan teams and the tick-ups, both by person and by plan.</returns>
    public async Task<MailPlanPeopleDto> GetMailPlanPeopleAsync(int clientId)
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Mail.PlanPeople(clientId)));
        // A 404 gives an empty MailPlanPeopleDto, never null, so the caller always has an object
        // to read the teams and ticks from.
        return response.StatusCode == System.Net.HttpStatusCode.NotFound
            ? new MailPlanPeopleDto()
            : await UnwrapApiResponseAsync<MailPlanPeopleDto>(response,
                "Failed to read who is connected to the plan");
    }

    /// <summary>
    /// The signed-in person's own leave balances.
    /// </summary>
    public async Task<MyLeaveBalancesDto?> GetMyLeaveBalancesAsync()
    {
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, "api/leave/balance"));
        return await UnwrapApiResponseAsync<MyLeaveBalancesDto>(response, "The leave balances did not load");
    }

    /// <summary>
    /// What a stretch of leave the signed-in person is thinking of would take.
    /// Null when the server does not know it.
    /// </summary>
    public async Task<LeavePreviewDto?> PreviewMyLeaveAsync(int? leaveTypeId, bool publicHoliday, DateTime start,
        DateTime end)
    {
        // Start and end are written to the second with no offset or zone, whatever their
        // DateTimeKind. 9:30 on 3 March of a year 2025 goes out as "2025-03-03T09:30:00", escaped.
        // Milliseconds are dropped.
        var url = "api/leave/preview?start=" +
                  Uri.EscapeDataString(start.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)) +
                  "&end=" +
                  Uri.EscapeDataString(end.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)) +
                  (leaveTypeId is { } t ? "&leaveTypeId=" + t.ToString(CultureInfo.InvariantCulture) : "") +
                  (publicHoliday ? "&publicHoliday=true" : "");
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // A 404 means the server does not know this leave, so the preview is null.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeavePreviewDto>(response, "The leave preview did not load");
    }

    /// <summary>
    /// What a person may be given leave of, and when to end something started in
    /// error, for one Leave form.
    /// </summary>
    /// <param name="recordId">The form.</param>
    /// <param name="whole">Categories the person chose to have off whole.</param>
    /// <returns>What is there for each category; null when the form or the person is no longer there.</returns>
    public async Task<LeavePreviewDto?> PreviewLeaveFormAsync(int recordId, IReadOnlyCollection<string>? whole = null)
    {
        // The chosen categories are joined with commas into one escaped value. Annual and Personal
        // give "whole=Annual%2CPersonal". A null or empty collection leaves the query off
        // entirely.
        var url = string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/preview", recordId) +
                  (whole is { Count: > 0 }
                      ? "?whole=" + Uri.EscapeDataString(string.Join(",", whole))
                      : "");
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // A 404 means the form or the person is no longer there, which returns null.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeavePreviewDto>(response, "The leave preview did not load");
    }

    /// <summary>
    /// What was made of a person's time off, for the Staff Member's own screen:
    /// what came off the balance, and what was kept as pay.
    /// </summary>
    /// <param name="recordId">The form.</param>
    /// <returns>The result, or null when the person cannot see it.</returns>
    public async Task<LeaveReportsDto?> GetLeaveReportsAsync(int recordId)
    {
        var url = string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/reports", recordId);
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // The server answers 404 when the person cannot see the result, and that is null here.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeaveReportsDto>(response, "Your reports did not load");
    }

    /// <summary>
    /// What leave a person may be given beyond the Leave form. Null when it has gone.
    /// </summary>
    public async Task<LeaveAdvanceDto?> GetLeaveAdvanceAsync(int recordId, DateTime? start = null)
    {
        // Only the date of start is sent and its time is dropped. No start means the server picks
        // the day.
        var url = string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/advance", recordId) +
                  (start is { } d ? "?start=" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "");
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // A 404 means the form has gone, so there is nothing to advance and the result is null.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeaveAdvanceDto>(response, "The leave available did not load");
    }

    /// <summary>A person starts the Leave form they need role-played from the form they were sent.</summary>
    /// <param name="advanceId">The form that ended unfinished.</param>
    /// <returns>A Leave form opened, a notice that there wasn&apos;t one, or what was said.</returns>
    /// <exception cref="ApiRequestException">When the form is not there.</exception>
    public async Task<LeaveAdvanceResultDto?> PutInLeaveFormFromAdvanceAsync(int advanceId)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/advance/leave", advanceId));
        var response = await _httpClient.SendAsync(request);
        // Any failure throws from UnwrapApiResponseAsync, including a form that is not there, as
        // the summary states.
        return await UnwrapApiResponseAsync<LeaveAdvanceResultDto>(response, "The Leave form was not started");
    }

    /// <summary>
    /// Asks for the leave in advance that has been role-played: a Leave form of
    /// leave due and none taken — today, since a role-played form has taken the leave
    /// already. What was written on it is what is asked.
    /// </summary>
    /// <param name="leaveId">The Leave form.</param>
    public async Task<LeaveAdvanceResultDto?> AskLeaveAdvanceAsync(int leaveId)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/advance/ask", leaveId));
        // No body is sent; what was written on the form is what is asked.
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<LeaveAdvanceResultDto>(response,
            "The leave in advance form was not started");
    }

    /// <summary>
    /// Links a report to a day of a Leave form. The linking rules are in the server.
    /// </summary>
    public async Task<LeaveReportResultDto?> SetLeaveReportAsync(int recordId, LeaveReportRequest request)
    {
        using var http = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/report", recordId));
        // The linking rules are checked by the server, not here.
        http.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(http);
        return await UnwrapApiResponseAsync<LeaveReportResultDto>(response, "The report was not linked");
    }

    /// <summary>
    /// Records time off by hand, outside a Leave form: types typed, a day and
    /// times. Payroll counts it as that much leave.
    /// </summary>
    public async Task<LeaveByHandResultDto?> AddLeaveByHandAsync(int recordId, LeaveByHandRequest request)
    {
        using var http = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/by-hand", recordId));
        http.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(http);
        return await UnwrapApiResponseAsync<LeaveByHandResultDto>(response, "The leave was not added");
    }

    /// <summary>
    /// Takes a record of time off by hand away from a person's form.
    /// </summary>
    public async Task<LeaveByHandResultDto?> RemoveLeaveByHandAsync(int recordId, int absenceId)
    {
        using var http = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/by-hand/{1}/remove", recordId, absenceId));
        var response = await _httpClient.SendAsync(http);
        return await UnwrapApiResponseAsync<LeaveByHandResultDto>(response, "The leave was not removed");
    }

    public async Task<LeaveEndEarlyPreviewDto?> PreviewLeaveEndEarlyAsync(int recordId, DateTime? back)
    {
        // "back" carries only a date. Without one, the preview is asked for with no return day.
        var path = string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/end-early", recordId) +
                   (back is { } d ? "?back=" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "");
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, path));
        // A 404 comes back as null, the same as the other form previews.
        return response.StatusCode == HttpStatusCode.NotFound
            ? null
            : await UnwrapApiResponseAsync<LeaveEndEarlyPreviewDto>(response, "What this would change did not load");
    }

    /// <summary>
    /// Asks for a Leave form to end early: the day the Staff Member is expected
    /// back, and why. The leave is not changed; the agency decides.
    /// </summary>
    public async Task<FormMoveResultDto?> AskLeaveEndEarlyAsync(int recordId, DateTime back, string reason)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/end-early", recordId));
        // The time part is cut off with back.Date, so the request carries a whole day of return.
        // 14:00 on a day asks for that day.
        request.Content = JsonContent.Create(new LeaveEndEarlyRequest(back.Date, reason));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(response, "The request was not sent");
    }

    /// <summary>
    /// The agency agrees or does not to a Leave form's end early. Agreeing
    /// hands the days past the new end back; changing them takes the forms made of it,
    /// which their holders answer for.
    /// </summary>
    public async Task<FormMoveResultDto?> DecideLeaveEndEarlyAsync(int recordId, bool approve, string? note)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/end-early/decide", recordId));
        // The decision is sent as a FormCancellationDecisionRequest, with approve and an optional
        // note.
        request.Content = JsonContent.Create(new FormCancellationDecisionRequest(approve, note));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(response, "The decision was not saved");
    }

    /// <summary>
    /// The Staff Member takes back an unanswered request to end a Leave form early.
    /// </summary>
    public async Task<FormMoveResultDto?> WithdrawLeaveEndEarlyAsync(int recordId)
    {
        using var request = CreateAuthenticatedRequest(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/leave/forms/{0}/end-early/withdraw", recordId));
        // No body is needed; the record id alone names the request taken back.
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(response, "The request was not taken back");
    }
}
}
