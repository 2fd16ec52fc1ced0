/*
 * Decides whether a request made under a pharmacy login may go ahead, returning null to allow it
 * or a code and message to refuse it. Auth routes always pass, feedback routes pass only once a
 * person has signed in, and every path outside the Pharmacy app routes is refused. Inside those
 * routes, OpenBeforePerson keeps a short list of sign-in and request routes open before a person
 * signs in.
 */
namespace Raldalio.Core.People;

public static class PharmacyLoginRules
{
  private const string App = "/api/pharmacy-app";

  private const string Feedback = "/api/app-feedback";

  public static (string Code, string Message)? Refusal(string method, string path, bool personSignedIn)
  {
    // Trailing slashes are trimmed so "/api/auth/" matches "/api/auth"; a null path becomes empty
    // and is refused as app-only.
    var p = (path ?? "").TrimEnd('/');
    if (p.Equals("/api/auth", StringComparison.OrdinalIgnoreCase) || p.StartsWith("/api/auth/", StringComparison.OrdinalIgnoreCase))
    {
      return null;
    }

    if (IsFeedback(method, p))
    {
      return personSignedIn ? null : (PersonNeededCode, PersonNeededSays);
    }

    if (!IsApp(p))
    {
      return (PharmacyAppOnlyCode, PharmacyAppOnlySays);
    }
    // The cast gives both branches of the conditional the same nullable tuple type.
    return personSignedIn || OpenBeforePerson(method, p)
      ? null
      : ((string Code, string Message)?)(PersonNeededCode, PersonNeededSays);
  }
  private static bool IsApp(string p)
  {
    return p.Equals(App, StringComparison.OrdinalIgnoreCase) || p.StartsWith(App + "/", StringComparison.OrdinalIgnoreCase);
  }

  public const string PharmacyAppOnlyCode = "PHARMACY_APP_ONLY";

  public const string PharmacyAppOnlySays = "This is a pharmacy login. It can only be used in the Pharmacy app.";
  public const string PersonNeededCode = "PHARMACY_PERSON_NEEDED";

  public const string PersonNeededSays = "Sign in as yourself before anything is saved.";
  /// <summary>
  /// GET passes only for "/urgent". POST passes for the bare path or for a number followed by
  /// "screen", so POST /api/app-feedback/12/screen passes and /abc/screen does not.
  /// </summary>
  private static bool IsFeedback(string method, string p)
  {
    if (!p.StartsWith(Feedback, StringComparison.OrdinalIgnoreCase))
    {
      return false;
    }

    var rest = p[Feedback.Length..];
    if (method.Equals("GET", StringComparison.OrdinalIgnoreCase))
    {
      return rest.Equals("/urgent", StringComparison.OrdinalIgnoreCase);
    }

    if (!method.Equals("POST", StringComparison.OrdinalIgnoreCase))
    {
      return false;
    }

    if (rest.Length == 0)
    {
      return true;
    }

    var parts = rest.Split('/', StringSplitOptions.RemoveEmptyEntries);
    return parts.Length == 2 && int.TryParse(parts[0], out _) && parts[1].Equals("screen", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// GET and HEAD reach only "/sitting", while other methods are not checked further, so POST
  /// …/requests/7/verify is open but GET …/sign-in is not.
  /// </summary>
  private static bool OpenBeforePerson(string method, string p)
  {
    var rest = p.Length > App.Length ? p[App.Length..] : "";
    if (method.Equals("GET", StringComparison.OrdinalIgnoreCase) || method.Equals("HEAD", StringComparison.OrdinalIgnoreCase))
    {
      return rest.Equals("/sitting", StringComparison.OrdinalIgnoreCase);
    }

    // A route not on this list stays open before sign-in only if it is "/sign-out".
    if (!rest.Equals("/requests", StringComparison.OrdinalIgnoreCase) && !(rest.StartsWith("/requests/", StringComparison.OrdinalIgnoreCase) && (rest.EndsWith("/code", StringComparison.OrdinalIgnoreCase) || rest.EndsWith("/verify", StringComparison.OrdinalIgnoreCase))) && !rest.Equals("/sign-in", StringComparison.OrdinalIgnoreCase) && !rest.Equals("/sign-in/code", StringComparison.OrdinalIgnoreCase) && !rest.Equals("/password-reset", StringComparison.OrdinalIgnoreCase) && !rest.Equals("/password-reset/confirm", StringComparison.OrdinalIgnoreCase))
    {
      return rest.Equals("/sign-out", StringComparison.OrdinalIgnoreCase);
    }

    return true;
  }
}
