using System.Net.Http;
using Raldalio.Application.DTOs.Visitors;

namespace Raldalio.Client.Visitors;

/// <summary>
/// The Raldalio web site's sign-in, the front door kiosk and their pages — what the
/// home page, the "I'm here to see", the clipboard and the screen a kiosk keeps show and
/// send.
///
/// These are server services rather than company UI, so a call to one carries no
/// company; the employee's own Raldalio address does the work. The few that are asked by
/// a kiosk or a card rather than by somebody signed in take their office as a parameter,
/// because there is no one signed in to say whose office it is.
/// </summary>
public static class VisitorLogApi
{
    /// <summary>
    /// Everybody a visitor can be here to see, by full name. What office-bound sign-in
    /// asks is the overload with an office.
    /// </summary>
    public static Task<List<VisitorHostDto>> GetVisitorHostsAsync(this IRaldalioApiClient api)
        => api.SendJsonAsync<List<VisitorHostDto>>(HttpMethod.Get,
            "api/visitors/hosts", null, "The staff list could not be loaded");

    /// <summary>
    /// Who a visitor signed in at that office can be here to see.
    /// </summary>
    public static Task<List<VisitorHostDto>> GetVisitorHostsAsync(this IRaldalioApiClient api, int officeId)
        => api.SendJsonAsync<List<VisitorHostDto>>(HttpMethod.Get,
            $"api/visitors/hosts?office={officeId}", null, "Who can be visited here could not be loaded");

    /// <summary>
    /// The people at the office matching <paramref name="name"/> — what a kiosk gives
    /// its reception as they are typed, rather than the whole list at once.
    /// </summary>
    public static Task<List<VisitorHostDto>> FindVisitorHostsAsync(this IRaldalioApiClient api,
        int officeId, string name)
        => api.SendJsonAsync<List<VisitorHostDto>>(HttpMethod.Get,
            $"api/visitors/hosts?office={officeId}&name={Uri.EscapeDataString(name)}", null,
            "The person could not be looked up");

    /// <summary>
    /// The visitors on the site now — at the office when <paramref name="officeId"/> is
    /// given, at every office otherwise.
    /// </summary>
    public static Task<List<VisitorLogEntryDto>> GetVisitorsOnSiteAsync(this IRaldalioApiClient api,
        int? officeId = null)
        => api.SendJsonAsync<List<VisitorLogEntryDto>>(HttpMethod.Get,
            officeId is int office ? $"api/visitors/on-site?office={office}" : "api/visitors/on-site",
            null, "The list of visitors on site could not be loaded");

    /// <summary>
    /// Visitors between the two moments, for the log's history; callers give both as UTC.
    /// </summary>
    public static Task<List<VisitorLogEntryDto>> GetVisitorHistoryAsync(this IRaldalioApiClient api, DateTime fromUtc, DateTime toUtc)
        => api.SendJsonAsync<List<VisitorLogEntryDto>>(HttpMethod.Get,
            "api/visitors/history?from=" + Uri.EscapeDataString(fromUtc.ToString("O")) +
            "&to=" + Uri.EscapeDataString(toUtc.ToString("O")), null,
            "The visitor history could not be loaded");

    /// <summary>Signs a visitor in from the home page.</summary>
    public static Task<VisitorLogEntryDto> VisitorSignInAsync(this IRaldalioApiClient api,
        VisitorSignInRequest request)
        => api.SendJsonAsync<VisitorLogEntryDto>(HttpMethod.Post, "api/visitors/sign-in", request,
            "You could not be signed in");

    /// <summary>
    /// Signs a visitor in on their behalf, for a member of staff at the front desk, rather than
    /// from the home page. The request is the same shape the home page sends, but it goes to its
    /// own endpoint, so the server can tell the two apart and apply its own checks to each. Its
    /// failure text speaks of "the visitor" rather than "you", because the person reading it is the
    /// member of staff.
    /// </summary>
    public static Task<VisitorLogEntryDto> VisitorSignInByStaffAsync(this IRaldalioApiClient api,VisitorSignInRequest request)
        => api.SendJsonAsync<VisitorLogEntryDto>(HttpMethod.Post, "api/visitors/sign-in-by-staff", request,
            "The visitor could not be signed in");

    /// <summary>
    /// Signs out the visitor log entry with this id, for a member of staff. It differs from the
    /// sign-out by name, which works from whatever a visitor typed. The id is only placed in the
    /// path, so it has to be an entry the server knows. Its failure text is worded for the member
    /// of staff rather than the visitor.
    /// </summary>
    public static Task<VisitorLogEntryDto> VisitorSignOutByStaffAsync(this IRaldalioApiClient api,int id)
        => api.SendJsonAsync<VisitorLogEntryDto>(HttpMethod.Put,$"api/visitors/{id}/sign-out-by-staff",null,
         "The visitor could not be signed out");

    /// <summary>Signs somebody out from the home page, by the name they were signed in under.</summary>
    public static Task<VisitorLogEntryDto> VisitorSignOutByNameAsync(this IRaldalioApiClient api,VisitorSignOutByNameRequest request)
        => api.SendJsonAsync<VisitorLogEntryDto>(HttpMethod.Post, "api/visitors/sign-out-by-name", request,
            "You could not be signed out");

    /// <summary>What a host's message to a visitor on site says.</summary>
    public static Task<VisitorHostReplyDto> GetVisitorHostReplyAsync(this IRaldalioApiClient api, int id)
        => api.SendJsonAsync<VisitorHostReplyDto>(HttpMethod.Get,
            $"api/visitors/{id}/reply",null, "The host's reply could not be read");

    /// <summary>The host tells a visitor on site that they are on the way.</summary>
    public static Task<VisitorHostReplyDto> VisitorHostComingAsync(this IRaldalioApiClient api, int id)
        => api.SendJsonAsync<VisitorHostReplyDto>(HttpMethod.Put, $"api/visitors/{id}/coming",
            null, "Your visitor could not be told");

    /// <summary>
    /// Reads a card's code for a page that stays open and sends what it means or how
    /// much longer to wait.
    /// </summary>
    public static Task<VisitorScanStart> ReadVisitorScanAsync(this IRaldalioApiClient api, string code)
        => api.SendJsonAsync<VisitorScanStart>(HttpMethod.Post, "api/visitors/scan/read",
            new VisitorScanRequest { Code = code }, "The code could not be read");

    /// <summary>
    /// Reads a card's code at the office and signs whoever owns it in, with the host
    /// they are here to see and whether they need assistance.
    /// </summary>
    public static Task<VisitorScanResult> VisitorScanAsync(this IRaldalioApiClient api,
        string code, int? hostUserId = null, bool needsAssistance = false)
        => api.SendJsonAsync<VisitorScanResult>(HttpMethod.Post, "api/visitors/scan",
            new VisitorScanRequest { Code = code, HostUserId = hostUserId, NeedsAssistance = needsAssistance },
            "You could not be signed in at the office");

    /// <summary>
    /// The offices — the bare list a kiosk is being set up against and a card is read
    /// against.
    /// </summary>
    public static Task<List<VisitorOfficeDto>> GetVisitorOfficesAsync(this IRaldalioApiClient api)
        => api.SendJsonAsync<List<VisitorOfficeDto>>(HttpMethod.Get, "api/visitors/offices", null,
            "The offices could not be loaded");

    /// <summary>
    /// The offices in detail, for the web site's offices page and its office screen.
    /// </summary>
    public static Task<List<VisitorOfficeDto>> GetVisitorOfficeDetailAsync(this IRaldalioApiClient api)
        => api.SendJsonAsync<List<VisitorOfficeDto>>(HttpMethod.Get, "api/visitors/offices/detail", null,
            "The offices could not be loaded");

    /// <summary>Adds an office.</summary>
    public static Task<VisitorOfficeDto> CreateVisitorOfficeAsync(this IRaldalioApiClient api,
        SaveVisitorOfficeRequest request)
        => api.SendJsonAsync<VisitorOfficeDto>(HttpMethod.Post, "api/visitors/offices", request,
            "The office could not be saved");

    /// <summary>What the web site's office screen says when its Save button is clicked.</summary>
    public static Task<VisitorOfficeDto> UpdateVisitorOfficeAsync(this IRaldalioApiClient api,
        int id, SaveVisitorOfficeRequest request)
        => api.SendJsonAsync<VisitorOfficeDto>(HttpMethod.Put, $"api/visitors/offices/{id}",
            request, "The office could not be saved");

    /// <summary>
    /// What a kiosk keeps for its office. <paramref name="version"/> is the version of
    /// the screen a kiosk has, sent only when it is known.
    /// </summary>
    public static Task<VisitorKioskStateDto> GetVisitorKioskStateAsync(this IRaldalioApiClient api,
        int officeId, string? version = null)
        => api.SendJsonAsync<VisitorKioskStateDto>(HttpMethod.Get,
            string.IsNullOrEmpty(version) ? $"api/visitors/offices/{officeId}/kiosk-state"
                : $"api/visitors/offices/{officeId}/kiosk-state?version={Uri.EscapeDataString(version)}", null,
            "The kiosk could not reach Raldalio");

    /// <summary>
    /// Whether the password unlocks the office's kiosk.
    /// </summary>
    public static Task<VisitorKioskUnlockResult> UnlockVisitorKioskAsync(this IRaldalioApiClient api,
        int officeId, string password)
        => api.SendJsonAsync<VisitorKioskUnlockResult>(HttpMethod.Post, $"api/visitors/offices/{officeId}/unlock",
            new VisitorKioskUnlockRequest { Password = password }, "The kiosk password could not be checked");

    /// <summary>
    /// Sets this computer up as an office's kiosk.
    /// </summary>
    public static Task<VisitorKioskSetUpResponse> SetUpVisitorKioskAsync(this IRaldalioApiClient api,
        VisitorKioskSetUpRequest request)
        => api.SendJsonAsync<VisitorKioskSetUpResponse>(HttpMethod.Post, "api/visitors/kiosks",
            request, "This computer could not be set up as the kiosk");

    /// <summary>
    /// A kiosk's own start: it checks Raldalio is behind it.
    /// </summary>
    public static Task<VisitorKioskStartResponse> StartVisitorKioskAsync(this IRaldalioApiClient api,
        VisitorKioskStartRequest request)
        => api.SendJsonAsync<VisitorKioskStartResponse>(HttpMethod.Post, "api/visitor-kiosks/start",
            request, "The kiosk could not reach Raldalio");

    /// <summary>
    /// Makes a code that lets a kiosk be connected to the office.
    /// </summary>
    public static Task<VisitorKioskCodeDto> CreateVisitorKioskCodeAsync(this IRaldalioApiClient api, int officeId)
        => api.SendJsonAsync<VisitorKioskCodeDto>(HttpMethod.Post, $"api/visitors/offices/{officeId}/kiosk-code", null,
            "A code for the kiosk could not be made");

    /// <summary>
    /// Takes the office's kiosk code back before it is used.
    /// </summary>
    public static Task<bool> CancelVisitorKioskCodeAsync(this IRaldalioApiClient api, int officeId)
        => api.SendJsonAsync<bool>(HttpMethod.Delete, $"api/visitors/offices/{officeId}/kiosk-code", null,
            "The code could not be taken back");

    /// <summary>
    /// A kiosk connecting itself with the code a person typed.
    /// </summary>
    public static Task<VisitorKioskConnectResponse> ConnectVisitorKioskAsync(this IRaldalioApiClient api,
        VisitorKioskConnectRequest request)
        => api.SendJsonAsync<VisitorKioskConnectResponse>(HttpMethod.Post, "api/visitor-kiosks/connect",
            request, "The kiosk could not reach Raldalio");

    /// <summary>
    /// Removes a kiosk.
    /// </summary>
    public static Task<bool> RemoveVisitorKioskAsync(this IRaldalioApiClient api, Guid kioskId)
        => api.SendJsonAsync<bool>(HttpMethod.Delete, $"api/visitors/kiosks/{kioskId}", null,
            "The kiosk could not be removed");
}
