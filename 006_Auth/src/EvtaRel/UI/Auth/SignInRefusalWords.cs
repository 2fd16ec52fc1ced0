using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Auth;

/// <summary>
/// Short words telling what the server reported.
/// </summary>
public static class SignInRefusalWords
{
    public const string CannotReach    = "Cannot reach the Raldalio service";
    public const string Paused         = "Sign-in is paused for this username";
    public const string DetailsDoNotMatch = "That username and password do not match";
    public const string NotAccepted    = "That was not accepted";

    /// <summary>The check did not get far enough to judge it - nothing wrong with what was typed.</summary>
    public const string NotChecked     = "Could not check that";

    /// <summary>
    /// Only this exact code counts as paused; any other or null code falls through to the mismatch
    /// wording.
    /// </summary>
    public static bool IsPaused(string? errorCode) => errorCode == "SIGN_IN_PAUSED";

    /// <summary>
    /// Order matters: a connection failure or an unjudged check outranks the paused code, so
    /// neither is reported as wrong details.
    /// </summary>
    public static string LoginTitle(LoginResponse response) =>
        response.IsConnectionError ? CannotReach
        : response.NotJudged       ? NotChecked
        : IsPaused(response.ErrorCode) ? Paused
        : DetailsDoNotMatch;

    /// <summary>
    /// A server message always wins; the fallback follows the same connection-then-paused order as
    /// the title.
    /// </summary>
    public static string LoginSays(LoginResponse response) =>
        response.ErrorMessage
        ?? (response.IsConnectionError ? "Nothing was sent. Check your connection and try again."
          : IsPaused(response.ErrorCode)    ? "Wait a few minutes, then try again."
          : "Check the details and try again.");

    /// <summary>True when the server judged the password - only then do the fields show as wrong.</summary>
    public static bool MarksFields(LoginResponse response) =>
        !response.IsConnectionError && !IsPaused(response.ErrorCode) && !response.NotJudged;

    /// <summary>
    /// When nameChanged is true, a paused code reads as not accepted instead of paused.
    /// </summary>
    public static string ChangeTitle(ChangePasswordResponse response, bool nameChanged = false) =>
        response.IsConnectionError ? CannotReach
        : response.NotJudged       ? NotChecked
        : IsPaused(response.ErrorCode) && !nameChanged ? Paused
        : NotAccepted;
}
