/*
 * Wraps the phone, passkey and password-reset calls so that most of them hand back a PhoneCall
 * with an ending instead of throwing. Nearly every public method picks a route and a body and
 * passes them to SendPhoneAsync. SendPhoneAsync sends once with retrying off, sends a signed body
 * byte for byte with its nonce and signature headers, and reads the answer through
 * PhoneCallReading. An optional dress action adds extra headers last. Phone and passkey sign-ins
 * and tenant choice write the returned session into the shared _sessionStorage, but only when the
 * call succeeded. FinishPasswordResetAsync takes its own path and folds every failure into an
 * answer.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace Raldalio.Client;

// Signing in with a phone or a passkey, and finishing a password reset: the calls whose answer
// is read as a PhoneCall (done, refused, withdrawn, not checked) rather than thrown.
public partial class RaldalioApiClient
{
    public Task<PhoneCall<PhoneChallengeResponse>> GetPhoneChallengeAsync(Guid phoneId, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneChallengeResponse>(HttpMethod.Get, PhoneSignInRoutes.Challenge(phoneId), null, cancellationToken, null);

    /// <summary>
    /// Same route as GetPhoneChallengeAsync; the only difference is the set-up pass header the
    /// dress action adds after the request is built.
    /// </summary>
    public Task<PhoneCall<PhoneChallengeResponse>> GetPhoneChallengeForSetUpAsync(Guid phoneId, string setUpPass, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneChallengeResponse>(HttpMethod.Get, PhoneSignInRoutes.Challenge(phoneId), null, cancellationToken, SetUpPass(setUpPass));

    public Task<PhoneCall<PhoneEnrolResponse>> EnrolPhoneAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneEnrolResponse>(HttpMethod.Post, PhoneSignInRoutes.Enrol(phoneId), body, cancellationToken, null);

    /// <summary>
    /// Same route and signed body as EnrolPhoneAsync, with the set-up pass header added on top.
    /// </summary>
    public Task<PhoneCall<PhoneEnrolResponse>> EnrolPhoneWithPassAsync(Guid phoneId, PhoneSignedBody body, string setUpPass, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneEnrolResponse>(HttpMethod.Post, PhoneSignInRoutes.Enrol(phoneId), body, cancellationToken, SetUpPass(setUpPass));

    /// <summary>
    /// Both sign-ins go through PhoneSignInAsync, so a Done answer replaces the stored session; the
    /// PIN and biometric variants differ only in route.
    /// </summary>
    public Task<PhoneCall<PhoneSignInResponse>> SignInWithPhonePinAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => PhoneSignInAsync(PhoneSignInRoutes.SignIn(phoneId), body, cancellationToken);

    public Task<PhoneCall<PhoneSignInResponse>> SignInWithPhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => PhoneSignInAsync(PhoneSignInRoutes.BiometricSignIn(phoneId), body, cancellationToken);

    /// <summary>
    /// These signed calls keep nothing from the answer; the stored session is left as it is and the
    /// value is only handed back.
    /// </summary>
    public Task<PhoneCall<PhonePinChangedResponse>> ChangePhonePinAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhonePinChangedResponse>(HttpMethod.Post, PhoneSignInRoutes.Pin(phoneId), body, cancellationToken, null);

    public Task<PhoneCall<PhoneBiometricRegisteredResponse>> RegisterPhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneBiometricRegisteredResponse>(HttpMethod.Post, PhoneSignInRoutes.Biometric(phoneId), body, cancellationToken, null);

    public Task<PhoneCall<PhoneBiometricRemovedResponse>> RemovePhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneBiometricRemovedResponse>(HttpMethod.Post, PhoneSignInRoutes.BiometricRemove(phoneId), body, cancellationToken, null);

    public Task<PhoneCall<PhoneOfflineGrant>> ArmPhoneOfflineAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneOfflineGrant>(HttpMethod.Post, PhoneSignInRoutes.Offline(phoneId), body, cancellationToken, null);

    public Task<PhoneCall<PhoneRemovedResponse>> RemoveThisPhoneAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneRemovedResponse>(HttpMethod.Post, PhoneSignInRoutes.Remove(phoneId), body, cancellationToken, null);

    /// <summary>
    /// The setup code and carry-over requests are not PhoneSignedBody, so SendPhoneAsync sends them
    /// as ordinary JSON with no device headers.
    /// </summary>
    public Task<PhoneCall<PhoneSetupCodeResponse>> TakePhoneSetupCodeAsync(string code, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneSetupCodeResponse>(HttpMethod.Post, PhoneSignInRoutes.SetupCode, new PhoneSetupCodeRequest(code), cancellationToken, null);

    public Task<PhoneCall<PhoneSetupCodeResponse>> CarryOverOldPhoneAsync(int oldUserId, string oldDeviceId, CancellationToken cancellationToken = default)
        => SendPhoneAsync<PhoneSetupCodeResponse>(HttpMethod.Post, PhoneSignInRoutes.CarryOver, new PhoneCarryOverRequest(oldUserId, oldDeviceId), cancellationToken, null);

    /// <summary>
    /// The caller's account id is used for the X-User-Id header and for the stored session.
    /// </summary>
    public Task<SelectTenantResponse> SelectTenantOnPhoneAsync(Guid userAccountId, SelectTenantRequest request)
        => PhoneTenantAsync(PhoneSignInRoutes.SelectTenant, request, userAccountId);

    /// <summary>
    /// Switching uses whatever account id session storage holds now; PhoneTenantAsync skips the
    /// header and the session write when that id is null.
    /// </summary>
    public Task<SelectTenantResponse> SwitchTenantOnPhoneAsync(SelectTenantRequest request)
        => PhoneTenantAsync(PhoneSignInRoutes.SwitchTenant, request, _sessionStorage.UserAccountId);

    // ---------- passkeys ----------

    public Task<PhoneCall<List<PasskeyDto>>> GetMyPasskeysAsync(CancellationToken cancellationToken = default)
        => SendPhoneAsync<List<PasskeyDto>>(HttpMethod.Get, "api/auth/passkeys", null, cancellationToken, null);

    /// <summary>
    /// Even these GETs go out once, because SendPhoneAsync sets NoRetryOption on every request.
    /// </summary>
    public Task<PhoneCall<PasskeyOptionsResponse>> GetPasskeySetUpOptionsAsync(CancellationToken cancellationToken = default)
        => SendPhoneAsync<PasskeyOptionsResponse>(HttpMethod.Get, "api/auth/passkeys/set-up/options", null, cancellationToken, null);

    public Task<PhoneCall<PasskeyOptionsResponse>> GetPasskeySignInOptionsAsync(CancellationToken cancellationToken = default)
        => SendPhoneAsync<PasskeyOptionsResponse>(HttpMethod.Get, "api/auth/passkeys/sign-in/options", null, cancellationToken, null);

    /// <summary>
    /// The browser header is added by the dress action after the JSON body is set.
    /// </summary>
    public Task<PhoneCall<ComputerSetUpResponse>> SetUpPasskeyAsync(PasskeyAnswerRequest answer, string browser, CancellationToken cancellationToken = default)
        => SendPhoneAsync<ComputerSetUpResponse>(HttpMethod.Post, "api/auth/passkeys/set-up", answer, cancellationToken, Browser(browser));

    /// <summary>
    /// Signs in with a passkey; as with a computer sign-in, the session it hands back becomes
    /// this client's own once the call is done.
    /// </summary>
    public async Task<PhoneCall<ComputerSignInResponse>> SignInWithPasskeyAsync(PasskeyAnswerRequest answer, string browser, CancellationToken cancellationToken = default)
    {
        // The raw PhoneCall goes through ComputerCallReading.Read first, and the session is taken
        // from that read result, not from the raw one.
        var call = ComputerCallReading.Read(await SendPhoneAsync<ComputerSignInResponse>(
            HttpMethod.Post, "api/auth/passkeys/sign-in", answer, cancellationToken, Browser(browser)));
        // A refused, withdrawn or unchecked call, or a Done call with no value, leaves any
        // existing session untouched.
        if (call.Ending == PhoneCallEnding.Done && call.Value is { } signedIn)
            _sessionStorage.SetSession(signedIn.SessionId, signedIn.UserAccountId, signedIn.SignInName, signedIn.TenantId);
        return call;
    }

    /// <summary>
    /// Route formats the id in "D" form, i.e. 32 hex digits in hyphenated 8-4-4-4-12 groups with no
    /// braces.
    /// </summary>
    public async Task<PhoneCall<ComputerRemovedResponse>> RemovePasskeyAsync(Guid id, CancellationToken cancellationToken = default)
        => ComputerCallReading.Read(await SendPhoneAsync<ComputerRemovedResponse>(
            HttpMethod.Post, Route("api/auth/passkeys/{0}/remove", id), null, cancellationToken, null));

    // ---------- password reset ----------

    /// <summary>
    /// Never throws: a reply that did not come, or came cut short, is folded into an answer that
    /// says the new password may already be in place.
    /// </summary>
    public async Task<FinishPasswordResetResponse> FinishPasswordResetAsync(FinishPasswordResetRequest request)
    {
        // Declared outside the try so that the status and body handling can follow the send once
        // the catch is past.
        HttpResponseMessage response;
        try
        {
            var message = new HttpRequestMessage(HttpMethod.Post, "api/auth/password-reset/finish")
            {
                Content = JsonContent.Create(request, options: _jsonOptions)
            };
            // Setting a password twice is not harmless to the code it uses up.
            message.Options.Set(HttpConfig.NoRetryOption, true);
            // No cancellation token is passed, so only the client's own timeout can end this send.
            response = await _httpClient.SendAsync(message);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Nothing is known to have reached Raldalio unless the request may have gone.
            return new FinishPasswordResetResponse(false, exception is ConnectivityException { NothingSent: true }
                ? ResetNotReached : ResetMayBeInPlace) { IsConnectionError = true };
        }

        // A 5xx status skips reading and goes straight to the may-be-in-place answer; any status
        // below 500, including 4xx, has its body read.
        if ((int)response.StatusCode < 500)
        {
            try
            {
                // A null reply matches neither pattern below. For example, a 200 with Success
                // false and an empty Refusal falls through as well.
                var reply = await response.Content.ReadFromJsonAsync<FinishPasswordResetResponse>(_jsonOptions);
                // Only a success, or a refusal with words to read, is an answer.
                if (reply is { Success: true } or { Refusal.Length: > 0 })
                    return reply;
            }
            catch (JsonException)
            {
                // The reply was cut short or was not the answer it should be.
            }
        }

        // Reached on a 5xx, a JsonException, or a reply that was neither success nor refusal.
        // IsConnectionError is set here even though a response did arrive.
        return new FinishPasswordResetResponse(false, ResetMayBeInPlace) { IsConnectionError = true };
    }

    // ---------- plan ----------

    public Task<PlanWriteUpDraftResult> DraftPlanFromWriteUpAsync(int assessmentId, PlanWriteUpDraftRequest request)
        => PostDraftAsync<PlanWriteUpDraftResult>(
            "api/plan/assessments/{0}/draft-from-write-up", assessmentId, request, "Raldalio could not draft the plan from the write-up");

    // ---------- helpers ----------

    /// <summary>Fills {0} in the template with the id, in its plain "D" form.</summary>
    private static string Route(string template, Guid id)
        => string.Format(CultureInfo.InvariantCulture, template, id.ToString("D"));

    /// <summary>
    /// The closure holds the pass and adds it only when SendPhoneAsync invokes it.
    /// TryAddWithoutValidation returns false instead of throwing if the header cannot be added.
    /// </summary>
    private static Action<HttpRequestMessage> SetUpPass(string setUpPass)
        => message => message.Headers.TryAddWithoutValidation(PhoneSignInRoutes.SetUpPassHeader, setUpPass);

    private static Action<HttpRequestMessage> Browser(string browser)
        => message => message.Headers.TryAddWithoutValidation(BrowserHeader, browser);

    private async Task<PhoneCall<PhoneSignInResponse>> PhoneSignInAsync(string path, PhoneSignedBody body, CancellationToken cancellationToken)
    {
        var call = await SendPhoneAsync<PhoneSignInResponse>(HttpMethod.Post, path, body, cancellationToken, null);
        // Unlike the passkey sign-in, the raw answer is checked directly without
        // ComputerCallReading.
        if (call.Ending == PhoneCallEnding.Done && call.Value is { } signedIn)
            _sessionStorage.SetSession(signedIn.SessionId, signedIn.UserAccountId, signedIn.SignInName, signedIn.TenantId);
        return call;
    }

    /// <summary>
    /// Sends one call about a phone, a computer or a passkey, once, and reads the answer as a
    /// PhoneCall. A signed body goes byte for byte with its signature; anything else goes as JSON.
    /// A call that never got an answer ends NotChecked: nothing was used up.
    /// </summary>
    private async Task<PhoneCall<T>> SendPhoneAsync<T>(
        HttpMethod method, string path, object? body, CancellationToken cancellationToken,
        Action<HttpRequestMessage>? dress) where T : class
    {
        var message = CreateAuthenticatedRequest(method, path);
        // A signed call carries a nonce that is good once; a repeat would be refused as a replay.
        message.Options.Set(HttpConfig.NoRetryOption, true);
        // A signed body must reach the server exactly as it was signed, so it is never
        // re-serialised.
        if (body is PhoneSignedBody signed)
        {
            message.Content = new ReadOnlyMemoryContent(signed.Body);
            // The raw bytes carry no media type of their own, so JSON and UTF-8 are declared here.
            message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            // These three headers carry the nonce, the signing time and the signature that match
            // the body bytes above.
            message.Headers.TryAddWithoutValidation("X-Raldalio-Device-Nonce", signed.Signature.Nonce);
            message.Headers.TryAddWithoutValidation("X-Raldalio-Device-Signed-At", signed.Signature.SignedAt);
            message.Headers.TryAddWithoutValidation("X-Raldalio-Device-Signature", signed.Signature.Signature);
        }
        else if (body is not null)
        {
            // Passing the runtime type makes the body serialise by its actual type rather than as
            // object.
            message.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);
        }
        // Dress runs after the content and signature headers, so its headers are added last.
        dress?.Invoke(message);

        try
        {
            using var response = await _httpClient.SendAsync(message, cancellationToken);
            // The whole answer is read into memory before its size is checked.
            var answer = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            // An answer over PhoneCallReading.MaximumAnswer is not parsed; it ends NotChecked but
            // still carries the status code.
            if (answer.Length > PhoneCallReading.MaximumAnswer)
                return PhoneCall<T>.NotChecked((int)response.StatusCode);
            // Along with the status and bytes, the reader is told whether ConnectivityHandler
            // takes the response for a gateway page.
            return PhoneCallReading.Read<T>((int)response.StatusCode, answer, ConnectivityHandler.IsGatewayPage(response));
        }
        catch (Exception ex) when (ex is HttpRequestException or ApiException or Polly.CircuitBreaker.BrokenCircuitException
                                       || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Caught here are transport failures, ApiException, an open circuit, and a
            // cancellation not raised by the caller's token, such as a timeout. A cancellation the
            // caller asked for, or any other exception, propagates.
            return PhoneCall<T>.NotChecked();
        }
    }

    /// <summary>Chooses or switches the organisation on a phone; the session it hands back is kept.</summary>
    private async Task<SelectTenantResponse> PhoneTenantAsync(string path, SelectTenantRequest request, Guid? userAccountId)
    {
        // This path does not use SendPhoneAsync and sets no retry option; failures surface through
        // UnwrapApiResponseAsync.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, path);
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        // Headers.Add validates the value, unlike the TryAddWithoutValidation calls above.
        if (userAccountId is { } user) message.Headers.Add("X-User-Id", user.ToString());
        var response = await _httpClient.SendAsync(message);
        var result = await UnwrapApiResponseAsync<SelectTenantResponse>(response, "The organisation was not chosen");
        // The session is stored only when both a session id came back and an account id is known;
        // the sign-in name is stored as null.
        if (result.SessionId is { } sessionId && userAccountId is { } account)
            _sessionStorage.SetSession(sessionId, account, null, request.TenantId);
        return result;
    }
}
