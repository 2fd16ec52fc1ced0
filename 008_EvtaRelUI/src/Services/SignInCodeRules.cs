namespace EvtaRel.UI.Services
{
    /// <summary>The small rules of the sign-in code step: what a typed code keeps, and where a device's token is kept.</summary>
    public static class SignInCodeRules
    {
        /// <summary>Only the digits of what was typed or pasted: "code 123-456" gives "123456".</summary>
        public static string CleanCode(string? typed) => new((typed ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

        /// <summary>The localStorage key of the token a device earned for one account.</summary>
        public static string StorageKey(Guid accountId) => "raldalio.signin-device." + accountId.ToString("N");
    }

    /// <summary>The answers of organisation selection that belong to the sign-in code step.</summary>
    public static class SignInCodeCodes
    {
        public const string Needed = "CODE_NEEDED";
        public const string Wrong = "CODE_WRONG";
        public const string StartAgain = "CODE_START_AGAIN";
        public const string Paused = "CODE_PAUSED";

        /// <summary>Whether an error code asks for (or about) a sign-in code rather than refusing the organisation.</summary>
        public static bool IsCodeStep(string? errorCode) => errorCode is Needed or Wrong or StartAgain or Paused;
    }
}
