/*
 * Part of the API client: community staff and administrator calls, phone-approved sign-in on a
 * computer, funder contract writes, service-line costings, the constructor, and the account calls
 * (changing a password, starting a reset, the set-up steps, signing out). The community and
 * contract calls only build a path and a failure message and hand them to shared helpers. The
 * costing calls build an authenticated request, send it on the shared HttpClient, and then unwrap
 * or check the reply. The account calls never throw for a bad reply or a lost connection; they
 * return a response object, usually flagged IsConnectionError, and read bodies with the
 * case-insensitive JSON options. Session storage is shared state: a completed computer sign-in
 * writes it, and signing out clears it.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Community;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Staffing;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    // ============================================================
    // Membership administration (staff)
    // ============================================================

    public Task<CommunityResultDto> DeleteCommunityStaffMessageAsync(
        int roomId, long messageId, string? reason)
        => CommunityWriteAsync(HttpMethod.Delete,
            $"{Cs}rooms/{roomId}/messages/{messageId}"
                + Q(new (string, object?)[] { ("reason", reason) }),
            null, "The message was not deleted");

    /// <summary>
    /// One POST serves both directions; the flag only picks the last path segment, so mute false
    /// for room 4 and participant 9 ends in rooms/4/members/9/unmute.
    /// </summary>
    public Task<CommunityResultDto> MuteCommunityStaffMemberAsync(
        int roomId, int participantId, bool mute)
        => CommunityWriteAsync(HttpMethod.Post,
            $"{Cs}rooms/{roomId}/members/{participantId}/{(mute ? "mute" : "unmute")}",
            null, "That was not done");

    // ============================================================
    // Administrator: changing a room's host
    // ============================================================

    public Task<List<CommunityHostChangeRoomDto>> FindCommunityRoomsForHostChangeAsync(
        string? search)
        => CommunityAsync<List<CommunityHostChangeRoomDto>>(HttpMethod.Get,
            Cs + "host-change/rooms" + Q(new (string, object?)[] { ("search", search) }),
            null, "Could not look for rooms", false, default);

    /// <summary>
    /// Unlike the room search above, this takes no search text; the room id is the only input.
    /// </summary>
    public Task<List<CommunityHostCandidateDto>> ListCommunityHostCandidatesAsync(int roomId)
        => CommunityAsync<List<CommunityHostCandidateDto>>(HttpMethod.Get,
            $"{Cs}host-change/rooms/{roomId}/candidates",
            null, "Could not read the members", false, default);

    /// <summary>
    /// The request body is sent as is, and the reply comes back as the same kind of result object
    /// the staff writes use.
    /// </summary>
    public Task<CommunityResultDto> ChangeCommunityHostAsync(
        int roomId, ChangeCommunityHostRequest request)
        => CommunityWriteAsync(HttpMethod.Post,
            $"{Cs}host-change/rooms/{roomId}", request, "The host was not changed");

    // ============================================================
    // Audit log
    // ============================================================

    public Task<CommunityAuditPageDto> ListCommunityAuditAsync(
        DateTime? from, DateTime? to, string? staff, string? type, string? room, int limit)
        => CommunityAsync<CommunityAuditPageDto>(HttpMethod.Get,
            Cs + "audit" + Q(new (string, object?)[]
            {
                ("from", from),
                ("to", to),
                ("staff", staff),
                ("type", type),
                ("room", room),
                ("limit", limit)
            }),
            null, "Could not read the audit log", false, default);

    // ============================================================
    // Appeals
    // ============================================================

    public Task<List<CommunityAppealRowDto>> ListCommunityAppealsAsync()
        => CommunityAsync<List<CommunityAppealRowDto>>(HttpMethod.Get,
            Cs + "appeals", null, "Could not read the appeals", false, default);

    /// <summary>
    /// Goes through CommunityOrNullAsync, so the result type is nullable and callers must handle a
    /// null detail.
    /// </summary>
    public Task<CommunityAppealDetailDto?> GetCommunityAppealAsync(int id)
        => CommunityOrNullAsync<CommunityAppealDetailDto>(HttpMethod.Get,
            $"{Cs}appeals/{id}", "Could not read the appeal", false, default);

    /// <summary>
    /// The decision travels in the request body, posted to the appeal's decision path.
    /// </summary>
    public Task<CommunityResultDto> DecideCommunityAppealAsync(
        int id, DecideCommunityAppealRequest request)
        => CommunityWriteAsync(HttpMethod.Post,
            $"{Cs}appeals/{id}/decision", request, "The decision was not sent");

    // ============================================================
    // Sent notices and settings
    // ============================================================

    public Task<CommunitySentNoticesDto> ListCommunitySentNoticesAsync()
        => CommunityAsync<CommunitySentNoticesDto>(HttpMethod.Get,
            Cs + "notices", null, "Could not read the notices", false, default);

    /// <summary>
    /// Like the appeal detail, this may give back null, which the caller must handle.
    /// </summary>
    public Task<CommunitySentNoticeDetailDto?> GetCommunitySentNoticeAsync(int id)
        => CommunityOrNullAsync<CommunitySentNoticeDetailDto>(HttpMethod.Get,
            $"{Cs}notices/{id}", "Could not read the notice", false, default);

    /// <summary>
    /// Neither this nor the support call below sends a body; the notice id in the path is the whole
    /// request.
    /// </summary>
    public Task<CommunityResultDto> RemindAboutCommunityNoticeAsync(int id)
        => CommunityWriteAsync(HttpMethod.Post,
            $"{Cs}notices/{id}/remind", null, "The reminder was not sent");

    /// <summary>
    /// Same shape as the reminder, posted to a different path.
    /// </summary>
    public Task<CommunityResultDto> AskSupportAboutCommunityNoticeAsync(int id)
        => CommunityWriteAsync(HttpMethod.Post,
            $"{Cs}notices/{id}/ask-support", null, "The support worker was not asked");

    /// <summary>
    /// Read with GET; the matching save below uses PUT with the whole settings request as the body.
    /// </summary>
    public Task<CommunitySettingsDto> GetCommunitySettingsAsync()
        => CommunityAsync<CommunitySettingsDto>(HttpMethod.Get,
            Cs + "settings", null, "Could not read the settings", false, default);

    /// <summary>
    /// PUT sends the full request, so the settings are replaced as a whole.
    /// </summary>
    public Task<CommunityResultDto> SaveCommunitySettingsAsync(SaveCommunitySettingsRequest request)
        => CommunityWriteAsync(HttpMethod.Put,
            Cs + "settings", request, "The settings were not saved");

    // ============================================================
    // Admin: community staff
    // ============================================================

    public Task<List<CommunityModeratorRowDto>> ListCommunityModeratorsAsync(string? search)
        => CommunityAsync<List<CommunityModeratorRowDto>>(HttpMethod.Get,
            Cs + "moderators" + Q(new (string, object?)[] { ("search", search) }),
            null, "Could not read the staff", false, default);

    /// <summary>
    /// The flag is written by hand as the literal "true" or "false"; user 12 made a moderator gives
    /// moderators/12?moderator=true.
    /// </summary>
    public Task<CommunityResultDto> SetCommunityModeratorAsync(int userId, bool moderator)
        => CommunityWriteAsync(HttpMethod.Put,
            $"{Cs}moderators/{userId}?moderator={(moderator ? "true" : "false")}",
            null, "That was not saved");

    /// <summary>
    /// The search text goes into the query the same way as in the moderator list.
    /// </summary>
    public Task<List<CommunityClientLoginRowDto>> ListCommunityClientLoginsAsync(string? search)
        => CommunityAsync<List<CommunityClientLoginRowDto>>(HttpMethod.Get,
            Cs + "logins" + Q(new (string, object?)[] { ("search", search) }),
            null, "Could not read the clients", false, default);

    /// <summary>
    /// Uses CommunityAsync rather than CommunityWriteAsync because the reply is a login result, not
    /// a plain outcome.
    /// </summary>
    public Task<CommunityLoginResultDto> CreateCommunityClientLoginAsync(int userId)
        => CommunityAsync<CommunityLoginResultDto>(HttpMethod.Post,
            $"{Cs}logins/{userId}", null, "The login was not made", false, default);

    /// <summary>
    /// Same reply type as making a login; only the path differs, ending in /reset.
    /// </summary>
    public Task<CommunityLoginResultDto> ResetCommunityClientLoginAsync(int userId)
        => CommunityAsync<CommunityLoginResultDto>(HttpMethod.Post,
            $"{Cs}logins/{userId}/reset", null, "The password was not reset", false, default);

    /// <summary>
    /// The active flag is written into the query by hand in the same way as the moderator flag.
    /// </summary>
    public Task<CommunityResultDto> SetCommunityClientSignInAsync(int userId, bool active)
        => CommunityWriteAsync(HttpMethod.Put,
            $"{Cs}logins/{userId}/active?active={(active ? "true" : "false")}",
            null, "That was not saved");

    // ============================================================
    // Signing in on a computer with a phone
    // ============================================================

    public Task<PhoneCall<PhoneChallengeResponse>> GetComputerChallengeAsync(
        Guid id, CancellationToken cancellationToken = default)
        => SendComputerAsync<PhoneChallengeResponse>(HttpMethod.Get,
            "api/auth/computer/{0}/challenge", id, null, cancellationToken);

    /// <summary>
    /// The template and id are handed to Route to form the path; all five computer calls share this
    /// pattern through SendComputerAsync.
    /// </summary>
    public Task<PhoneCall<ComputerSetUpResponse>> SetUpComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendComputerAsync<ComputerSetUpResponse>(HttpMethod.Post,
            "api/auth/computer/{0}/set-up", id, body, cancellationToken);

    /// <summary>
    /// Signs in on this computer; once the call is done, the session it
    /// hands back is kept as this client's own.
    /// </summary>
    public async Task<PhoneCall<ComputerSignInResponse>> SignInOnComputerAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
    {
        // The signed body from the phone is sent like the other computer calls; the session is
        // only touched after the call has come back.
        var call = await SendComputerAsync<ComputerSignInResponse>(HttpMethod.Post,
            "api/auth/computer/{0}/sign-in", id, body, cancellationToken);

        // Only a call that ended Done changes anything here; any other ending leaves the stored
        // session as it was.
        if (call != null && call.Ending == PhoneCallEnding.Done)
        {
            // A Done call can still carry no value, and then nothing is stored.
            var signedIn = call.Value;
            if (signedIn != null)
            {
                // The session id, account id, sign-in name and tenant from the reply become this
                // client's session for the calls that follow.
                _sessionStorage.SetSession(signedIn.SessionId, signedIn.UserAccountId,
                    signedIn.SignInName, signedIn.TenantId);
            }
        }
        // The call is handed back unchanged whatever its ending, so the caller reads the outcome
        // itself.
        return call!;
    }

    /// <summary>
    /// Renewing uses the same signed-body shape as signing in, but the session is not stored here.
    /// </summary>
    public Task<PhoneCall<ComputerRenewedResponse>> RenewComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendComputerAsync<ComputerRenewedResponse>(HttpMethod.Post,
            "api/auth/computer/{0}/renew", id, body, cancellationToken);

    /// <summary>
    /// Removing goes through the same path as the other computer calls; local session storage is
    /// not cleared here.
    /// </summary>
    public Task<PhoneCall<ComputerRemovedResponse>> RemoveComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendComputerAsync<ComputerRemovedResponse>(HttpMethod.Post,
            "api/auth/computer/{0}/remove", id, body, cancellationToken);

    /// <summary>
    /// Each computer call passes through here: SendPhoneAsync sends it, with null as its last
    /// argument, and ComputerCallReading.Read turns the raw result into the PhoneCall the callers
    /// get.
    /// </summary>
    private async Task<PhoneCall<T>> SendComputerAsync<T>(
        HttpMethod method, string template, Guid id, PhoneSignedBody? body,
        CancellationToken cancellationToken) where T : class
        => ComputerCallReading.Read<T>(
            await SendPhoneAsync<T>(method, Route(template, id), body, cancellationToken, null));

    // ============================================================
    // Contracts with the funders' own conditions about pay
    // ============================================================

    public Task<GovWriteResultDto> SaveGovContractAsync(SaveGovContractRequest request)
        => GovWriteAsync("api/governance/contracts", request, "The contract was not saved");

    /// <summary>
    /// Each contract write is a POST through GovWriteAsync, with its own path and failure message.
    /// </summary>
    public Task<GovWriteResultDto> ChangeGovContractRateAsync(GovContractRateRequest request)
        => GovWriteAsync("api/governance/contracts/rates", request, "The rate was not saved");

    /// <summary>
    /// Same helper as the contract and rate saves; only the path and message differ.
    /// </summary>
    public Task<GovWriteResultDto> AddGovContractDocumentAsync(GovContractDocumentRequest request)
        => GovWriteAsync("api/governance/contracts/documents", request,
            "The signed contract was not saved");

    // ============================================================
    // Service-line costings
    // ============================================================

    private static string CostingAt(string format, int id)
        => string.Format(CultureInfo.InvariantCulture, format, id);

    /// <summary>
    /// Lists the costings on a service line.
    /// </summary>
    public async Task<List<FundingCostingDto>?> GetFundingCostingsAsync(
        int serviceLineId)
    {
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get, CostingAt("api/servicelines/{0}/costings", serviceLineId));
        // Sent on the shared HttpClient with no cancellation token, so it is bound only by the
        // client's own timeout.
        var response = await _httpClient.SendAsync(request);
        // The unwrap helper turns the reply into the list or applies the failure message; the
        // return type allows null.
        return await UnwrapApiResponseAsync<List<FundingCostingDto>>(
            response, "The costings did not load");
    }

    /// <summary>
    /// Creates a costing on a service line and returns the new costing's id.
    /// </summary>
    public async Task<int> CreateFundingCostingAsync(
        int serviceLineId, SaveFundingCostingRequest body)
    {
        // Costings are created under their service line but updated and deleted by costing id
        // alone, as the later paths show.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post, CostingAt("api/servicelines/{0}/costings", serviceLineId));
        // The body is sent as JSON content on the authenticated request.
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        // The unwrapped payload is the new costing's id as an int.
        return await UnwrapApiResponseAsync<int>(response, "The costing was not saved");
    }

    /// <summary>
    /// Replaces a costing with the given one.
    /// </summary>
    public async Task UpdateFundingCostingAsync(
        int costingId, SaveFundingCostingRequest body)
    {
        // The id here is the costing's, not the service line's.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Put, CostingAt("api/servicelines/costings/{0}", costingId));
        // The whole costing is sent, so the server receives every field, not just the changed
        // ones.
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        // There is no payload to unwrap, so the reply is only checked, with this message used on
        // failure.
        await ValidateApiResponseAsync(response, "The costing was not saved");
    }

    /// <summary>
    /// Removes a costing.
    /// </summary>
    public async Task DeleteFundingCostingAsync(int costingId)
    {
        // Same costing path as the update, with DELETE and no body.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Delete, CostingAt("api/servicelines/costings/{0}", costingId));
        var response = await _httpClient.SendAsync(request);
        // Nothing is returned; a failed reply is dealt with by the check helper, using this
        // message.
        await ValidateApiResponseAsync(response, "The costing was not deleted");
    }

    /// <summary>
    /// Copies a costing into the planned purchases and returns what the
    /// copy did.
    /// </summary>
    public async Task<CostingCopyResultDto> CopyCostingToPlannedPurchasesAsync(
        int costingId)
    {
        // A POST with no body; the costing id in the path names what is copied.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Post,
            CostingAt("api/servicelines/costings/{0}/copy-to-planned-purchases", costingId));
        // Sent like the other costing calls, on the shared HttpClient with no cancellation token.
        var response = await _httpClient.SendAsync(request);
        // The reply is unwrapped into a result object that describes what the copy did.
        return await UnwrapApiResponseAsync<CostingCopyResultDto>(response,
            "The costing was not copied to planned purchases");
    }

    /// <summary>
    /// The diagnostics sink is optional and may be null; the other two are stored as given.
    /// </summary>
    public RaldalioApiClient(HttpClient httpClient, ISessionStorage sessionStorage, IApiDiagnosticsSink? diagnostics = null)
    {
        // The same HttpClient carries every call in the class, so its base address and timeout
        // apply to all of them.
        _httpClient = httpClient;
        _sessionStorage = sessionStorage;
        _diagnostics = diagnostics;
        // Case-insensitive names let a reply field such as "success" fill Success; the account
        // calls below pass these options when reading.
        _jsonOptions = new System.Text.Json.JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    // ============================================================
    // Authentication
    // ============================================================

    public async Task<ChangePasswordResponse> ChangePasswordAsync(
        ChangePasswordRequest request)
    {
        // Every path out of this method returns a response object, so callers never have to catch
        // an exception.
        try
        {
            // Posted as plain JSON on the HttpClient, not through CreateAuthenticatedRequest.
            var response = await _httpClient.PostAsJsonAsync(
                "api/auth/change-password", request);

            // Status 500 or above, such as 503, returns the server-fault answer at once, flagged
            // as a connection error, and the body is not read.
            if ((int)response.StatusCode >= 500)
                return new ChangePasswordResponse(false,
                    PasswordServerFault, false, null, IsConnectionError: true);

            // Starts null so a body that fails to parse falls through to the generic answer below.
            ChangePasswordResponse? result = null;
            try
            {
                // A JsonException from a body that is not the expected JSON is swallowed, leaving
                // result null.
                result = await response.Content
                    .ReadFromJsonAsync<ChangePasswordResponse>(_jsonOptions);
            }
            catch (JsonException) { }

            // A parsed reply is trusted only if it reports success or carries a non-blank refusal;
            // a 400 with refusal text is returned as is.
            if (result != null
                && (result.Success || !string.IsNullOrWhiteSpace(result.Refusal)))
                return result;

            // Any other reply, such as a 404 with an empty body, gets a message chosen from the
            // status code and is marked NotJudged.
            return new ChangePasswordResponse(false,
                ErrorMessages.ForHttpError(response.StatusCode), false, null)
                { NotJudged = true };
        }
        catch (ConnectivityException reached)
        {
            // OutcomeUnknown means the change may have gone through, so the answer says so,
            // passing on whether it timed out; any other connectivity kind means it did not.
            return new ChangePasswordResponse(false,
                reached.Kind == ConnectivityKind.OutcomeUnknown
                    ? PasswordMayBeInPlace(request, reached.TimedOut)
                    : PasswordNotChanged,
                false, null, IsConnectionError: true);
        }
        catch (Polly.CircuitBreaker.BrokenCircuitException)
        {
            // An open Polly circuit breaker rejects the call before it is sent, so the password is
            // reported as unchanged.
            return new ChangePasswordResponse(false, PasswordNotChanged,
                false, null, IsConnectionError: true);
        }
        catch (HttpRequestException)
        {
            // A request that never reached the server: the courier that found
            // no computer, or a connection that refused to be made.
            return new ChangePasswordResponse(false, PasswordNotChanged,
                false, null, IsConnectionError: true);
        }
        catch (TaskCanceledException)
        {
            // Cancellation arrives after the request may have been sent, so the change is treated
            // as possibly made; timedOut is false here.
            return new ChangePasswordResponse(false,
                PasswordMayBeInPlace(request, false), false, null, IsConnectionError: true);
        }
        catch
        {
            // Any other failure is also treated as possibly applied, using the default timedOut of
            // false.
            return new ChangePasswordResponse(false,
                PasswordMayBeInPlace(request), false, null, IsConnectionError: true);
        }
    }

    /// <summary>
    /// Like the password change, this never throws; every failure comes back as the same
    /// not-reached answer.
    /// </summary>
    public async Task<StartPasswordResetResponse> StartPasswordResetAsync(StartPasswordResetRequest request)
    {
        try
        {
            // Posted as plain JSON without a session header.
            var response = await _httpClient.PostAsJsonAsync("api/auth/password-reset/start", request);
            // A 5xx skips the body entirely and falls through to the not-reached answer.
            if ((int)response.StatusCode < 500)
            {
                try
                {
                    // Read with the shared case-insensitive options.
                    var reply = await response.Content.ReadFromJsonAsync<Raldalio.Application.DTOs.Auth.StartPasswordResetResponse>(_jsonOptions);
                    // Only a reply carrying text in Says counts as an answer. Anything else is
                    // shown as Raldalio not being reached.
                    if (reply is { Says.Length: > 0 })
                    {
                        // Returned exactly as the server sent it, with IsConnectionError left as
                        // the reply set it.
                        return reply;
                    }
                }
                catch (JsonException)
                {
                    // A reply that did not come back as the words it should.
                }
            }

            // Reached for a 5xx, a body that fails to parse, or a reply with empty or missing
            // Says; the Guid.Empty id goes with the connection-error flag.
            return new Raldalio.Application.DTOs.Auth.StartPasswordResetResponse(false, Guid.Empty, ResetNotReached)
            { IsConnectionError = true };
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // A connection that never answered — Raldalio is not reachable,
            // and the screen says so.
            return new Raldalio.Application.DTOs.Auth.StartPasswordResetResponse(false, Guid.Empty, ResetNotReached)
            { IsConnectionError = true };
        }
    }

    /// <summary>
    /// The answer when the change to the sign-in may already have gone
    /// through on Raldalio's computer, or may be about to: the reply was cut
    /// short, or did not come in time. Honest about both chances, and — when
    /// the name was being changed too — about which name to sign in with.
    /// </summary>
    private static string PasswordMayBeInPlace(ChangePasswordRequest request,
        bool timedOut = false)
    {
        // Only the requested new name matters here; the password itself never appears in the text.
        var newName = request.NewUsername;

        // A null or empty new name falls to the password-only wording below.
        if (newName is { Length: > 0 })
        {
            // timedOut picks between a reply that never came, where the change may still take
            // effect later, and one cut off part way.
            return timedOut
                ? "Raldalio did not answer in time, so your new sign-in name " +
                  "and password may already be in place, or may take over in the " +
                  "next few minutes. Sign in as “" + newName + "” with the new " +
                  "password; if that is refused, use your old ones, and try the " +
                  "new ones again next time."
                : "Raldalio stopped answering part way through, so your new " +
                  "password may already be in place. Sign in as “" + newName +
                  "” with it; if that is refused, use your old sign-in name and " +
                  "password.";
        }

        // The same two cases, worded for a change of password alone.
        return timedOut
            ? "Raldalio did not answer in time, so your new password may already be in " +
              "place, or may take over in the next few minutes. Sign in with it; if it is " +
              "refused, use the one you had, and try the new one again next time."
            : "Raldalio stopped answering part way through, so your new password may " +
              "already be in place. Sign in with it; if it is refused, use the one you had.";
    }

    /// <summary>
    /// Each set-up step supplies its own test of a real answer and its own fallback; here a reply
    /// counts if it is Ok or carries refusal text.
    /// </summary>
    public async Task<SetUpCodeResponse> CheckSetUpCodeAsync(SetUpCodeRequest request)
        => await PostSetUpAsync("api/auth/set-up/check", request,
            r => r.Ok || r.Refusal is { Length: > 0 },
            new SetUpCodeResponse(false, null, null, null, null, null, SetUpNotReached)
                { IsConnectionError = true });

    /// <summary>
    /// A name check counts as answered when the name is free or a problem is given.
    /// </summary>
    public async Task<SetUpNameResponse> CheckSetUpNameAsync(SetUpNameRequest request)
        => await PostSetUpAsync("api/auth/set-up/name", request,
            r => r.Free || r.Problem is { Length: > 0 },
            new SetUpNameResponse(false, SetUpNotReached, null)
                { IsConnectionError = true });

    /// <summary>
    /// The only evidence of an answer here is non-empty Says text.
    /// </summary>
    public async Task<SetUpEmailResponse> SendSetUpEmailCodeAsync(SetUpEmailRequest request)
        => await PostSetUpAsync("api/auth/set-up/email-code", request,
            r => r.Says is { Length: > 0 },
            new SetUpEmailResponse(false, ResetNotReached)
                { IsConnectionError = true });

    /// <summary>
    /// Right, or explanatory text in Says, marks a real answer.
    /// </summary>
    public async Task<SetUpEmailCheckResponse> CheckSetUpEmailCodeAsync(SetUpEmailCheckRequest request)
        => await PostSetUpAsync("api/auth/set-up/email-check", request,
            r => r.Right || r.Says is { Length: > 0 },
            new SetUpEmailCheckResponse(false, SetUpNotReached)
                { IsConnectionError = true });

    /// <summary>
    /// The fallback text tells the user the account may exist, because the finish may have gone
    /// through before the connection was lost.
    /// </summary>
    public async Task<SetUpFinishResponse> FinishSetUpAsync(SetUpFinishRequest request)
        => await PostSetUpAsync("api/auth/set-up/finish", request,
            r => r.Done || r.Refusal is { Length: > 0 },
            new SetUpFinishResponse(false, null,
                "Raldalio could not be reached, so your account may not be set up. " +
                "Try signing in with the name and password you chose. If that does " +
                "not work, finish again.", null)
                { IsConnectionError = true });

    /// <summary>
    /// One reading of the set-up endpoints, all the same: the reply
    /// either owns up to the refusal, or it never came — a connection
    /// that never answered, or a server that could not be reached, and
    /// both belong to the same answer.
    /// </summary>
    private async Task<T> PostSetUpAsync<T>(
        string url, object request, Func<T, bool> isAnswer, T unreached)
    {
        // Both failure routes below return the same fallback object the caller built for this
        // call.
        try
        {
            // Posted as plain JSON, in the same way as the password calls.
            var response = await _httpClient.PostAsJsonAsync(url, request);
            // A 5xx is never read and goes straight to the fallback.
            if ((int)response.StatusCode < 500)
            {
                try
                {
                    // Parsed into the caller's own response type with the shared options.
                    var reply = await response.Content.ReadFromJsonAsync<T>(_jsonOptions);
                    // The caller's predicate decides; a parsed reply that fails it, such as an
                    // empty one, is treated as no answer.
                    if (reply is not null && isAnswer(reply))
                        return reply;
                }
                catch (JsonException) { }
            }
            // Reached for a 5xx, a JSON error, or a reply the predicate rejected.
            return unreached;
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Every exception except OutOfMemoryException ends here, including timeouts and
            // refused connections.
            return unreached;
        }
    }

    /// <summary>
    /// Signs out the given session; the local clear and the server call are independent.
    /// </summary>
    public async Task LogoutAsync(Guid sessionId)
    {
        // Forget the session on this side first, whatever happens next.
        if (_sessionStorage.SessionId == sessionId)
        {
            // Cleared only when the id matches the stored session, so signing out some other
            // session leaves this client's own in place.
            _sessionStorage.ClearSession();
        }

        try
        {
            // The session id goes in an X-Session-Id header added by hand, not through
            // CreateAuthenticatedRequest.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/logout");
            request.Headers.Add("X-Session-Id", sessionId.ToString());
            // The response is disposed without its status being checked, so a refused sign-out
            // looks the same as a successful one.
            using var response = await _httpClient.SendAsync(request);
        }
        catch
        {
            // The sign-out timed out, or the connection dropped — the session
            // on this side is already cleared.
        }
    }
}
