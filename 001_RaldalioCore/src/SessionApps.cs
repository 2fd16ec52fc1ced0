namespace Raldalio.Core;

// Which of Raldalio's own kinds a signed-in agent is running, read from the User-Agent the
// client sent when it signed in.
//
//   EvtaRel-Hybrid           Desktop      version after the slash
//   EvtaRel-Phone            Phone        version after the slash
//   Raldalio-Desktop              Desktop
//   Raldalio-Web                  Web
//   RaldalioResidentialTerminal   Terminal
//   RaldalioVisitorLog            Visitor log
//
// Nothing here draws or looks up anything. The kind is the product token; the version, where
// the product carries one, is the text after its slash.
public static class SessionApps
{
    public const string Desktop = "Desktop";
    public const string Phone = "Phone";
    public const string Web = "Web";
    public const string Terminal = "Terminal";
    public const string VisitorLog = "Visitor log";
    public const string Unknown = "Unknown";

    // The kinds Raldalio itself sends. Any other token means another computer, phone or tool
    // signed in.
    private static readonly (string Product, string App, bool VersionedAfterSlash)[] Products =
        [
            ("EvtaRel-Hybrid", Desktop, true),
            ("EvtaRel-Phone", Phone, true),
            ("Raldalio-Desktop", Desktop, false),
            ("Raldalio-Web", Web, false),
            ("RaldalioResidentialTerminal", Terminal, false),
            ("RaldalioVisitorLog", VisitorLog, false),
        ];

    /// <summary>
    /// A null, blank or foreign agent gives Unknown rather than null, so every session has a kind
    /// to show.
    /// </summary>
    public static string App(string? userAgent) => Find(userAgent)?.App ?? Unknown;

    // The build that signed in, or nothing where the client had none or its product carries no
    // version after the slash.
    public static string? Version(string? userAgent)
    {
        // Only the two NEXT products carry a version; the others return null even when text
        // follows their slash.
        if (Find(userAgent) is not { } found || !found.VersionedAfterSlash)
            return null;

        var product = found.Product;
        // Find matched case-insensitively, so the search for the product's position must ignore
        // case too, or IndexOf would return -1 and the slice would throw.
        var after = userAgent![userAgent!.IndexOf(product + "/", StringComparison.OrdinalIgnoreCase)..];
        // Skips the product name and its slash: "EvtaRel-Phone/3.2 (x)" leaves "3.2 (x)".
        var rest = after[(product.Length + 1)..];
        // A space, semicolon or opening bracket ends the version, so "3.2 (x)" gives "3.2".
        var end = rest.IndexOfAny([' ', ';', '(']);
        var version = (end < 0 ? rest : rest[..end]).Trim();
        // A slash with nothing after it is no version, not an empty one.
        return version.Length == 0 ? null : version;
    }

    // What a browser signed in from, as the client named it. Null for a client that named no
    // device.
    public static string? WebDevice(string? userAgent) =>
        string.IsNullOrWhiteSpace(userAgent) ? null
        : userAgent.Contains("(Mobile)", StringComparison.OrdinalIgnoreCase) ? "Mobile"
        : userAgent.Contains("(Desktop)", StringComparison.OrdinalIgnoreCase) ? Desktop
        : null;

    /// <summary>
    /// Returns the first product in Products order whose token with a slash appears, so a token
    /// without its slash never matches.
    /// </summary>
    private static (string Product, string App, bool VersionedAfterSlash)? Find(string? userAgent)
    {
        if (string.IsNullOrWhiteSpace(userAgent))
            return null;

        // Contains rather than equality: a client that later appends a word must still be the app
        // it always was.
        foreach (var product in Products)
            if (userAgent.Contains(product.Product + '/', StringComparison.OrdinalIgnoreCase))
                return product;

        return null;
    }
}
