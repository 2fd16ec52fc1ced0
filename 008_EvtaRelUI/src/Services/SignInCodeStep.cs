using Raldalio.Application.DTOs.Auth;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Services
{
    /// <summary>One organisation waiting on its six digit code, and every answer <see cref="SelectTenantResponse"/> gives about it.</summary>
    public sealed class SignInCodeStep
    {
        public const string RememberHint = "Leave it unticked on a computer other people use under your sign-in. Then you are asked again tomorrow.";
        public const string NeverAsked = "Nobody from your organisation will ever ask you for this code.";

        public SignInCodeStep(TenantDto tenant, SelectTenantResponse asked)
        {
            Tenant = tenant;
            Take(asked);
        }

        public TenantDto Tenant { get; }
        public string Says { get; private set; } = string.Empty;
        public string Code { get; private set; } = string.Empty;
        public bool Remember { get; set; } = true;
        public string? ErrorCode { get; private set; }
        public string? SentTo { get; private set; }
        public bool Busy { get; set; }
        public string? Trouble { get; set; }

        /// <summary>
        /// Any error code except CODE_NEEDED, including null, shows as a problem.
        /// </summary>
        public bool SaysIsBad => ErrorCode != "CODE_NEEDED";

        public string Title => ErrorCode switch
        {
            "CODE_WRONG" => "That code is not right",
            "CODE_NOT_SENT" => "No code could be sent",
            "CODE_PAUSED" => "Too many codes",
            "CODE_START_AGAIN" => "Sign in again",
            _ => "Check it is you",
        };

        /// <summary>
        /// These cannot be answered with a code, so the box is closed.
        /// </summary>
        public bool Ended => ErrorCode is "CODE_START_AGAIN" or "CODE_PAUSED";

        /// <summary>The steps that can still be answered with the box below.</summary>
        public bool Waiting => ErrorCode is "CODE_NEEDED" or "CODE_WRONG";

        public bool CanContinue => Waiting && !Busy && Code.Length == 6;

        public string? CodeError => ErrorCode == "CODE_WRONG" ? Says : null;

        /// <summary>The channel that is not the one already sent.</summary>
        public PasswordResetChannel OtherChannel =>
            SentTo?.StartsWith("texted", StringComparison.OrdinalIgnoreCase) == true
                ? PasswordResetChannel.Email : PasswordResetChannel.Text;

        public string OtherChannelLabel => OtherChannel == PasswordResetChannel.Email ? "Email me a code instead" : "Text me a code instead";

        /// <summary>On a Site Terminal the person is remembered, elsewhere the device.</summary>
        public static string RememberLabel(bool siteTerminal) => siteTerminal
            ? "Remember me on this terminal for 90 days"
            : "Remember this device for 90 days";

        /// <summary>Keeps only the digits actually typed, six at most, so pasting a whole email is safe.</summary>
        public void TypeCode(string typed)
        {
            var digits = SignInCodeRules.CleanCode(typed);
            // Example: "code 123-4567" cleans to "1234567" and is kept as "123456", assuming
            // CleanCode keeps only the digits.
            Code = digits.Length > 6 ? digits.Substring(0, 6) : digits;
        }

        /// <summary>What to send when they give the code.</summary>
        public SelectTenantRequest WithCode(string? deviceToken) =>
            new(Tenant.Id, deviceToken, Code, null, Remember);

        /// <summary>What to send to have the code sent another way.</summary>
        public SelectTenantRequest SendBy(PasswordResetChannel channel, string? deviceToken)
        {
            // The old code belongs to the code being replaced, so it is cleared.
            Code = string.Empty;
            return new SelectTenantRequest(Tenant.Id, deviceToken, null, channel, Remember);
        }

        public void Take(SelectTenantResponse response)
        {
            Trouble = null;
            ErrorCode = response.ErrorCode;
            Says = response.ErrorMessage
                ?? "Raldalio could not send you a code, so this device cannot open the organisation yet. Ask your administrator to check your email address and mobile number, or sign in on a device you used before.";
            // An empty destination keeps the last known one, so OtherChannel stays correct.
            if (response.CodeSentTo is { Length: > 0 } sentTo) SentTo = sentTo;
            // A wrong code is kept so they can correct it rather than type it all again.
            if (ErrorCode != "CODE_WRONG") Code = string.Empty;
        }

        public static bool IsStep(SelectTenantResponse response)
            => SignInCodeCodes.IsCodeStep(response.ErrorCode);
    }

    /// <summary>The long token a device earned, kept in localStorage so it can say "last time was you".</summary>
    public static class RememberedDeviceStore
    {
        public static async Task<string?> ReadAsync(IJSRuntime js, Guid accountId)
        {
            // Keyed per account, so people sharing a browser each keep their own token.
            try { return await js.InvokeAsync<string?>("localStorage.getItem", SignInCodeRules.StorageKey(accountId)); }
            catch { return null; } // private browsing, locked storage, or no storage
        }

        public static async Task WriteAsync(IJSRuntime js, Guid accountId, string? token)
        {
            // A missing token never overwrites a stored one.
            if (string.IsNullOrEmpty(token)) return;
            try { await js.InvokeVoidAsync("localStorage.setItem", SignInCodeRules.StorageKey(accountId), token); }
            catch { /* storage is best effort: the device is asked again tomorrow, which is safe */ }
        }
    }
}
