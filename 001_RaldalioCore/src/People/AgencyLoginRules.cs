using System;
using System.Linq;

namespace Raldalio.Core.People;

/// <summary>The rules for an **agency** sign-in — one login for a whole team,
/// used at the site terminal.</summary>
public static class AgencyLoginRules
{
    /// <summary>The user agent the site terminal sends.</summary>
    public const string TerminalUserAgent = "RaldalioResidentialTerminal";

    /// <summary>What the terminal sends as its app header.</summary>
    public const string TerminalApp = "terminal";

    /// <summary>A name on a sheet. Sized for a long name and a hyphenated one.</summary>
    public const int NameMax = 100;

    /// <summary>The error code when an agency login is tried anywhere but the
    /// terminal.</summary>
    public const string TerminalOnlyCode = "AGENCY_TERMINAL_ONLY";

    /// <summary>The sentence shown with it. ASCII.</summary>
    public const string TerminalOnlySays = "This is an agency login. It signs in on the site terminal only.";

    /// <summary>The error code when a write comes before anyone has said who is
    /// signing in.</summary>
    public const string NameNeededCode = "AGENCY_NAME_NEEDED";
    public const string NameNeededSays = "Say who is signing in before anything is saved.";

    /// <summary>Shown when an agency has no email address to log in with.</summary>
    public const string NoEmailSays = "Add the agency's email address first. A login needs one.";

    /// <summary>**Is this request made by the agency terminal?** Yes when its app
    /// header names the terminal, or its user agent starts with
    /// <see cref="TerminalUserAgent"/>. Both are trimmed first.</summary>
    public static bool IsTerminal(string? userAgent, string? appHeader = null) =>
        string.Equals(appHeader?.Trim(), TerminalApp, StringComparison.OrdinalIgnoreCase)
        || (userAgent?.TrimStart().StartsWith(TerminalUserAgent, StringComparison.OrdinalIgnoreCase) ?? false);

    /// <summary>Whether a request may go through before anyone has said who is
    /// signing in: any read, the agency sign-in itself, and logging out.</summary>
    public static bool AllowedBeforeName(string method, string path)
    {
        // GET, HEAD and OPTIONS always pass, whatever the path.
        if (HttpMethodIsRead(method)) return true;
        // A null path counts as empty, and a trailing slash is ignored, so "/api/auth/logout/"
        // matches.
        var page = (path ?? "").TrimEnd('/');
        return page.EndsWith("/api/agency-signins", StringComparison.OrdinalIgnoreCase)
            || page.Equals("/api/agency-signins", StringComparison.OrdinalIgnoreCase)
            || page.EndsWith("/api/auth/logout", StringComparison.OrdinalIgnoreCase)
            || page.Equals("/api/auth/logout", StringComparison.OrdinalIgnoreCase);
    }
    private static bool HttpMethodIsRead(string method) =>
        method.Equals("GET", StringComparison.OrdinalIgnoreCase)
        || method.Equals("HEAD", StringComparison.OrdinalIgnoreCase)
        || method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase);

    /// <summary>Trim the ends and collapse the middle into single spaces, then refuse
    /// what a name cannot be.
    ///
    /// Both parts must be given, at most <see cref="NameMax"/> characters each, and
    /// hold letters **plus** spaces, hyphens, apostrophes and full stops only.</summary>
    public static (string First, string Last, string? Problem) Typed(string? first, string? last)
    {
        // Only spaces are collapsed. Tabs and other whitespace stay in place and then fail the
        // character check.
        var f = Tidy(first);
        var l = Tidy(last);
        if (f.Length == 0 || l.Length == 0)
            return (f, l, "Type your first name and your last name.");
        // The limit applies after tidying, so padding and repeated spaces do not count against it.
        if (f.Length > NameMax || l.Length > NameMax)
            return (f, l, $"A name is {NameMax} characters at most.");
        if (!Allowed(f) || !Allowed(l))
            return (f, l, "A name has letters, spaces, hyphens and apostrophes only.");
        return (f, l, null);
    }

    /// <summary>The two lines of the terminal's banner: the agency account, and who
    /// has typed their name.</summary>
    /// <returns>`(the account, the person — or a line saying nobody has said so)`.</returns>
    public static (string Agency, string WhoTyped) Band(string agencyName, string typedName) =>
        ("Agency: " + agencyName,
         string.IsNullOrWhiteSpace(typedName) ? "Nobody has said who is signing in" : "Signed in as " + typedName);

    /// <summary>The stamp on a sheet: the typed first and last name.</summary>
    public static string Stamp(string first, string last) => (first + " " + last).Trim();

    /// <summary>
    /// "  Anne   Marie " becomes "Anne Marie"; null and all-space input become empty.
    /// </summary>
    private static string Tidy(string? s) =>
        string.Join(' ', (s ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// Both the straight and the curly apostrophe are accepted, so names typed on either keyboard
    /// style pass.
    /// </summary>
    private static bool Allowed(string s) => s.All(c => char.IsLetter(c) || c is ' ' or '-' or '\'' or '’' or '.');
}
