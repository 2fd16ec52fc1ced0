namespace Raldalio.Core;

/// <summary>
/// The phone-based sign-in service's routes, shared with the portal which fetches them.
/// One place keeps the two from drifting apart.
/// </summary>
public static class PhoneSignInRoutes
{
    // Single-segment routes, so no parameter needed.
    public const string SelectTenant = "api/auth/phone/select-tenant";
    /// <summary>
    /// These routes carry no phone id. The portal and the service both read these constants, so a
    /// path renamed here changes on both sides at once.
    /// </summary>
    public const string SwitchTenant = "api/auth/phone/switch-tenant";
    public const string SetupCode = "api/auth/phone/setup-code";
    public const string CarryOver = "api/auth/phone/carry-over";

    /// <summary>
    /// Sent on the forced re-fetch that accompanies a just-entered setup code, so the server's
    /// owner check passes. A header rather than a query string, so it appears in no URL, log line
    /// or browser history.
    /// </summary>
    public const string SetUpPassHeader = "X-Raldalio-Phone-Setup";

    /// <summary>A person's sign-in choices.</summary>
    public static string Challenge(Guid phoneId) => $"api/auth/phone/{phoneId:D}/challenge";
    /// <summary>
    /// The "D" format writes the id as lower-case hex with hyphens and no braces, so every
    /// per-phone path has the same shape whichever route builds it.
    /// </summary>
    public static string Enrol(Guid phoneId) => $"api/auth/phone/{phoneId:D}/enrol";
    public static string SignIn(Guid phoneId) => $"api/auth/phone/{phoneId:D}/sign-in";
    public static string Pin(Guid phoneId) => $"api/auth/phone/{phoneId:D}/pin";
    public static string Biometric(Guid phoneId) => $"api/auth/phone/{phoneId:D}/biometric";
    public static string BiometricRemove(Guid phoneId) => $"api/auth/phone/{phoneId:D}/biometric/remove";
    public static string BiometricSignIn(Guid phoneId) => $"api/auth/phone/{phoneId:D}/biometric-sign-in";
    public static string Remove(Guid phoneId) => $"api/auth/phone/{phoneId:D}/remove";
    public static string Offline(Guid phoneId) => $"api/auth/phone/{phoneId:D}/offline";

    /// <summary>The signed credential kit between two of the owner's phones.</summary>
    public static string CopySync(Guid phoneId) => $"api/auth/phone/{phoneId:D}/copy/sync";
    /// <summary>
    /// The acknowledgement sits under the same phone id and copy segment as the sync it answers.
    /// </summary>
    public static string CopyAck(Guid phoneId) => $"api/auth/phone/{phoneId:D}/copy/ack";
}
