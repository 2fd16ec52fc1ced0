/*
 * Builds relative route strings for calls to the service, grouped by area in nested static
 * classes. Fixed routes are constants. Routes that carry ids are methods that format each id
 * through Id, so numbers always print in invariant digits whatever the current culture. Free text,
 * such as a mail kind, authority level, permission key, search term or sheet name, goes through
 * Uri.EscapeDataString before it joins the path or query. The global using makes these classes
 * visible across the client without an import.
 */
global using Raldalio.Client.ApiContracts;
using System.Globalization;
using Raldalio.Core.Payroll;

namespace Raldalio.Client.ApiContracts;

/// <summary>
/// The service's routes that more than one call shares, in one place. Ids go in as invariant
/// digits; free text is escaped.
/// </summary>
public static class ApiEndpoints
{
    /// <summary>
    /// Formats with the invariant culture so a path never picks up culture-specific digits or
    /// signs. For example, 42 gives "42" and -5 gives "-5".
    /// </summary>
    private static string Id(int id) => id.ToString(CultureInfo.InvariantCulture);

    public static class AccessRequests
    {
        public const string Queue = "api/access-requests";
        /// <summary>
        /// Per-person record access sits under api/users by user id, while queue actions sit under
        /// api/access-requests by request id. ForPerson(7) gives api/users/7/record-access, and
        /// Send(7) appends /requests to that.
        /// </summary>
        public static string ForPerson(int userId) => $"api/users/{Id(userId)}/record-access";
        public static string Send(int userId) => $"api/users/{Id(userId)}/record-access/requests";
        public static string Decide(int requestId) => $"api/access-requests/{Id(requestId)}/decide";
        public static string End(int requestId) => $"api/access-requests/{Id(requestId)}/end";
        public static string Withdraw(int requestId) => $"api/access-requests/{Id(requestId)}/withdraw";
        public static string GiveBack(int requestId) => $"api/access-requests/{Id(requestId)}/give-back";
    }

    public static class AppFeedback
    {
        /// <summary>
        /// ById and Screen address any report. The Mine routes address the caller's own reports
        /// under api/app-feedback/mine: MineOne(3) gives api/app-feedback/mine/3, and the others
        /// append an action segment to that path.
        /// </summary>
        public static string ById(int reportId) => $"api/app-feedback/{Id(reportId)}";
        public static string Screen(int reportId) => $"api/app-feedback/{Id(reportId)}/screen";
        public static string MineOne(int reportId) => $"api/app-feedback/mine/{Id(reportId)}";
        public static string MineOneSeen(int reportId) => $"api/app-feedback/mine/{Id(reportId)}/seen";
        public static string MineNotes(int reportId) => $"api/app-feedback/mine/{Id(reportId)}/notes";
        public static string MineStillHappening(int reportId) => $"api/app-feedback/mine/{Id(reportId)}/still-happening";
        public static string MineWithdraw(int reportId) => $"api/app-feedback/mine/{Id(reportId)}/withdraw";
        public static string MineSendAgain(int reportId) => $"api/app-feedback/mine/{Id(reportId)}/send-again";
    }

    public static class AppointmentCentre
    {
        public static string TypeSetting(int id) => $"api/appointment-centre/settings/types/{Id(id)}";
        /// <summary>
        /// Puts the literal segment tags before the id, so TypeTag(2) gives
        /// api/appointment-centre/settings/types/tags/2, while TypeSetting(2) gives .../types/2.
        /// </summary>
        public static string TypeTag(int id) => $"api/appointment-centre/settings/types/tags/{Id(id)}";
        public static string TimesRequestClose(int id) => $"api/appointment-centre/times-requests/{Id(id)}/close";
        public static string AvailabilityAskWithdraw(int id) => $"api/appointment-centre/availability/ask/{Id(id)}/withdraw";
        public static string AvailabilityAskDecline(int id) => $"api/appointment-centre/availability/ask/{Id(id)}/decline";
    }

    public static class ClaimReadReports
    {
        public static string ById(int reportId) => $"api/claim-read-reports/{Id(reportId)}";
        public static string AnswersFromClaim(int reportId) => $"api/claim-read-reports/{Id(reportId)}/answers-from-claim";
        public static string Check(int reportId) => $"api/claim-read-reports/{Id(reportId)}/check";
    }

    public static class Funding
    {
        public static string ContractorIdentity(int contractorId) => $"api/funding/contractors/{Id(contractorId)}/identity";
        public static string ContractorContact(int contractorId) => $"api/funding/contractors/{Id(contractorId)}/contact";
        public static string ContractorClaims(int contractorId) => $"api/funding/contractors/{Id(contractorId)}/claims";
    }

    public static class Help
    {
        public static string Rate(int conversationId) => $"api/help/conversations/{Id(conversationId)}/rate";
    }

    public static class JournalReview
    {
        public const string Queue = "api/journal-review";
        /// <summary>
        /// Carries no journal id in the path, unlike Detail, Return and Pin, which each name one
        /// journal.
        /// </summary>
        public const string Approve = "api/journal-review/approve";
        public static string Detail(int journalId) => $"api/journal-review/{Id(journalId)}";
        public static string Return(int journalId) => $"api/journal-review/{Id(journalId)}/return";
        public static string Pin(int journalId) => $"api/journal-review/{Id(journalId)}/pin";
        /// <summary>
        /// Takes a note id rather than a journal id and places it under notes: PinNote(9) gives
        /// api/journal-review/notes/9/pin.
        /// </summary>
        public static string PinNote(int noteId) => $"api/journal-review/notes/{Id(noteId)}/pin";
    }

    public static class LeaveBalances
    {
        public static string Person(int userId) => $"api/leave-balances/{Id(userId)}";
        /// <summary>
        /// The LeaveBalanceType goes into the path through its default ToString, which is the
        /// member name, so renaming an enum member changes the route. A value with no named member
        /// prints as its number.
        /// </summary>
        public static string History(int userId, LeaveBalanceType type) => $"api/leave-balances/{Id(userId)}/{type}/history";
        public static string Adjust(int userId, LeaveBalanceType type) => $"api/leave-balances/{Id(userId)}/{type}/adjust";
    }

    public static class LeaveCover
    {
        public const string Board = "api/leave-cover";
        public const string AskOptions = "api/leave-cover/ask/options";
        public const string Ask = "api/leave-cover/ask";
        /// <summary>
        /// Board, AskOptions and Ask are fixed routes. Accept, Decline and End each act on one
        /// cover by id.
        /// </summary>
        public static string Accept(int id) => $"api/leave-cover/{Id(id)}/accept";
        public static string Decline(int id) => $"api/leave-cover/{Id(id)}/decline";
        public static string End(int id) => $"api/leave-cover/{Id(id)}/end";
    }

    public static class Mail
    {
        public static string File(int id) => $"api/mail/files/{Id(id)}";
        public static string FilePreview(int id) => $"api/mail/files/{Id(id)}/preview";
        /// <summary>
        /// Kind is escaped so a space or slash stays inside one segment. For example, kind "a b"
        /// with id 4 gives api/mail/groups/a%20b/4/people.
        /// </summary>
        public static string GroupPeople(string kind, int id) => $"api/mail/groups/{Uri.EscapeDataString(kind)}/{Id(id)}/people";
        public static string OwnGroup(int id) => $"api/mail/groups/mine/{Id(id)}";
        public static string PlanPeople(int clientId) => $"api/mail/plan-people/{Id(clientId)}";
    }

    public static class MeetingPlaces
    {
        public static string AccessCodes(int placeId) => $"api/meeting-places/{Id(placeId)}/access-codes";
        /// <summary>
        /// Both ids go through Id, so RevealAccessCode(3, 8) gives
        /// api/meeting-places/3/access-codes/8/reveal.
        /// </summary>
        public static string RevealAccessCode(int placeId, int codeId) => $"api/meeting-places/{Id(placeId)}/access-codes/{Id(codeId)}/reveal";
    }

    public static class Payments
    {
        /// <summary>
        /// Claim actions take a claim id and credit actions a credit id. BankFile, Run,
        /// UpdateDirectCredit and CancelBankFile all hang off the same direct credit id, with
        /// CancelBankFile one segment below BankFile.
        /// </summary>
        public static string Advance(int claimId) => $"api/payments/claims/{Id(claimId)}/advance";
        public static string Hold(int claimId) => $"api/payments/claims/{Id(claimId)}/hold";
        public static string Release(int claimId) => $"api/payments/claims/{Id(claimId)}/release";
        public static string Deny(int claimId) => $"api/payments/claims/{Id(claimId)}/deny";
        public static string Correct(int claimId) => $"api/payments/claims/{Id(claimId)}/correct";
        public static string ApplyCredit(int creditId) => $"api/payments/credits/{Id(creditId)}/apply";
        public static string RemoveCredit(int creditId) => $"api/payments/credits/{Id(creditId)}/remove";
        public static string ReviewRule(int paymentInformationId) => $"api/payments/payment-information/{Id(paymentInformationId)}/review-rule";
        public static string DirectCredit(int id) => $"api/payments/direct-credits/{Id(id)}";
        public static string UpdateDirectCredit(int directCreditId) => $"api/payments/direct-credits/{Id(directCreditId)}/update";
        public static string BankFile(int directCreditId) => $"api/payments/direct-credits/{Id(directCreditId)}/bank-file";
        public static string Run(int directCreditId) => $"api/payments/direct-credits/{Id(directCreditId)}/run";
        public static string CancelBankFile(int directCreditId) => $"api/payments/direct-credits/{Id(directCreditId)}/bank-file/cancel";
    }

    public static class PlanAlerts
    {
        /// <summary>
        /// Takes a client id, so the route addresses a client's alerts rather than a single alert.
        /// </summary>
        public static string Dismiss(int clientId) => $"api/plan/alerts/{Id(clientId)}/dismiss";
    }

    public static class PlanSettings
    {
        public const string ReviewSettings = "api/plan/settings/review";
        public const string AlertSettings = "api/plan/settings/alerts";
    }

    public static class Roles
    {
        public const string RecordAccess = "api/roles/record-access";
        public const string WhoSeesWhat = "api/roles/who-sees-what";
        public const string WhoSeesWhatPeople = "api/roles/who-sees-what/people";
        public static string WhoSeesWhatPerson(int userId) => $"api/roles/who-sees-what/people/{Id(userId)}";
        public static string Administers(int roleId) => $"api/roles/{Id(roleId)}/administers";
        public static string Holders(int roleId) => $"api/roles/{Id(roleId)}/holders";
        public static string Bundles(int roleId) => $"api/roles/{Id(roleId)}/bundles";
        /// <summary>
        /// The authority level and the permission key are escaped text, so a value holding a space
        /// or slash stays one segment. The other role routes take a numeric id.
        /// </summary>
        public static string BandDefaults(string authorityLevel) => $"api/roles/band-defaults/{Uri.EscapeDataString(authorityLevel)}";
        public static string KeepPermissionWithAdministrators(string key) => $"api/roles/permissions/{Uri.EscapeDataString(key)}/keep-with-administrators";
    }

    public static class SystemTeams
    {
        /// <summary>
        /// A null, empty or all-space search gives the bare route with no query. Otherwise the term
        /// is trimmed and then escaped, so "  ann lee " gives
        /// api/system-teams/staff?search=ann%20lee.
        /// </summary>
        public static string Staff(string? search) => string.IsNullOrWhiteSpace(search)
            ? "api/system-teams/staff"
            : "api/system-teams/staff?search=" + Uri.EscapeDataString(search.Trim());
        /// <summary>
        /// Takes the same int role that SystemTeamDto carries, not a team id.
        /// </summary>
        public static string Members(int role) => $"api/system-teams/{Id(role)}/members";
    }

    public static class Teams
    {
        public static string Archive(int teamId) => $"api/teams/{Id(teamId)}/archive";
        public static string Unarchive(int teamId) => $"api/teams/{Id(teamId)}/unarchive";
    }

    public static class WhatsNew
    {
        /// <summary>
        /// Uses concatenation rather than interpolation, with the same escaping. For("a/b") gives
        /// api/whats-new/a%2Fb.
        /// </summary>
        public static string For(string sheet) => "api/whats-new/" + Uri.EscapeDataString(sheet);
    }
}
