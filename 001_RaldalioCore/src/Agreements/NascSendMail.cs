namespace Raldalio.Core.Agreements;

using System.Text.RegularExpressions;
using Raldalio.Core.Clauses;
using Raldalio.Core.Enums;

/// <summary>
/// The NASC email, end to end: the wording, the subject the Service Manager sees before sending, and
/// turning the edited text into the text the NASC receives.
/// </summary>
public static partial class NascSendMail
{
    /// <summary>The placeholders the subject and body may use, in the order put in front of the person.</summary>
    public static readonly IReadOnlyList<Token> Tokens =
    [
        new Token("Kind", "Agreement", "\"Initial\" the first time an agreement is sent, \"Review\" when it is sent again", "Initial"),
        new Token("Reference", "Agreement", "The agreement's reference", "SA-2026-0123"),
        new Token("SignedDate", "Agreement", "The day the agreement was signed", "28 September 2026"),
        new Token("ClientName", "Client and service", "The client's full name", "Jo Bloggs"),
        new Token("ClientFirstName", "Client and service", "The client's first name", "Jo"),
        new Token("ClientLastName", "Client and service", "The client's last name", "Bloggs"),
        new Token("ClientCode", "Client and service", "The client's ID code", "BLOJ"),
        new Token("ServiceType", "Client and service", "The service line's service type", "Supported Living"),
        new Token("Period", "Client and service", "The service line's dates", "1 July 2026 to 30 June 2027"),
        new Token("Nasc", "Client and service", "The NASC's name", "Taikura Trust"),
        new Token("Changes", "Changes", "\"Please note:\" and the hours or address changes, or nothing when there are none", "Please note:\nHours have increased — refer to the service agreement / support plan for details."),
        new Token("ServiceManager", "Who", "The client's service manager, or \"the coordinator\" where there is none", "Sam Carter"),
        new Token("Organisation", "Who", "Your organisation's name", "Your organisation"),
    ];

    /// <summary>The subject that fits the standard sending as first drafted.</summary>
    public const string StandardSubject = "{{{Kind}}} Service Agreement / Support Plan - {{{ClientLastName}}} {{{ClientCode}}}";

    /// <summary>The message that fits the standard sending as first drafted.</summary>
    public static readonly string StandardBody = string.Join("\n",
        "Please find attached service agreement / support plan for {{{ClientName}}} - {{{ClientCode}}}.",
        "If you have not already emailed a service authorisation, we look forward to receiving one by return email to ensure continuity of service.",
        "",
        "{{{Changes}}}",
        "",
        "If you have any queries, please contact {{{ServiceManager}}}.",
        "",
        "Regards",
        "Administration Team",
        "{{{Organisation}}}",
        "",
        "This communication is confidential and may contain privileged material. If you are not the intended recipient you must not use, disclose, copy or retain it. If you have received this email in error, please immediately notify us by return email and delete the emails and destroy any hard copies.");

    /// <summary>The longest subject accepted.</summary>
    public const int SubjectMaxLength = 300;

    /// <summary>The longest message accepted.</summary>
    public const int BodyMaxLength = 6000;

    /// <summary>
    /// The value each placeholder is filled with, taken from the facts of this email.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Values(Facts facts) => new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["Kind"] = facts.SentBefore ? "Review" : "Initial",
        ["ClientName"] = facts.ClientName.Trim(),
        ["ClientFirstName"] = facts.ClientFirstName?.Trim() ?? string.Empty,
        ["ClientLastName"] = facts.ClientLastName?.Trim() ?? string.Empty,
        ["ClientCode"] = facts.ClientCode?.Trim() ?? string.Empty,
        ["ServiceType"] = facts.ServiceType?.Trim() ?? string.Empty,
        ["Period"] = facts.LineStart is { } start && facts.LineEnd is { } end ? AgreementRules.LongDate(start) + " to " + AgreementRules.LongDate(end) : string.Empty,
        ["SignedDate"] = facts.SignedOn is { } signed ? AgreementRules.LongDate(signed) : string.Empty,
        ["Reference"] = facts.Reference,
        ["Nasc"] = facts.Nasc?.Trim() ?? string.Empty,
        ["ServiceManager"] = facts.ServiceManager?.Trim() is { Length: > 0 } manager ? manager : "the coordinator",
        ["Changes"] = Changes(facts.Hours, facts.Address),
        ["Organisation"] = facts.Organisation?.Trim() ?? string.Empty,
    };

    /// <summary>
    /// What the "Changes" placeholder says: "Please note:" followed by a line for each change in hours or
    /// address, or nothing when neither changed.
    /// </summary>
    public static string Changes(SaHoursStatus hours, SaAddressStatus address)
    {
        var items = new List<string>();
        // Hours is a single value, so at most one of the increased and decreased lines is added.
        if (hours == SaHoursStatus.HoursIncreased)
        {
            items.Add("Hours have increased — refer to the service agreement / support plan for details.");
        }

        if (hours == SaHoursStatus.HoursDecreased)
        {
            items.Add("Hours have decreased — refer to the service agreement / support plan for details.");
        }

        if (address == SaAddressStatus.AddressChanged)
        {
            items.Add("Address has changed — refer to the service agreement / support plan for details.");
        }

        // "Please note:" appears only with at least one change. An empty result lets RenderBody
        // drop a line holding only {{{Changes}}}. With increased hours and a changed address this
        // gives three lines: the heading and two items.
        return items.Count == 0 ? string.Empty : "Please note:\n" + string.Join("\n", items);
    }

    /// <summary>
    /// The subject the Service Manager sees and sends: the template filled in, with runs of whitespace
    /// collapsed to single spaces.
    /// </summary>
    public static string RenderSubject(string template, IReadOnlyDictionary<string, string> values) => Whitespace().Replace(Fill(template, values), " ").Trim();

    /// <summary>
    /// The message the Service Manager sees and sends: the template filled in, with CRLF line endings.
    /// </summary>
    public static string RenderBody(string template, IReadOnlyDictionary<string, string> values)
    {
        // Normalising to "\n" first means CRLF templates split cleanly, with no "\r" left on the
        // end of each line.
        var lines = template.Replace("\r\n", "\n").Split('\n');
        var body = new List<string>(lines.Length);
        // An indexed loop is needed, not foreach, because the emptied-line case advances the index
        // to drop the following blank line.
        for (var index = 0; index < lines.Length; index++)
        {
            var line = lines[index];
            // A line is dropped only when it held placeholders alone and they all filled to
            // whitespace. A line with typed words is kept even if its placeholders come out empty.
            // A line that was already blank is never dropped here.
            if (IsOnlyTokens(line) && Fill(line, values).Trim().Length == 0)
            {
                // A line that was nothing but placeholders, and which the data emptied, is gone, and when
                // it sat between two blank lines the one below it goes too, so no two blanks are left
                // behind. A line the writer typed is kept whatever it holds.
                if (body.Count > 0 && body[body.Count - 1].Trim().Length == 0 && index + 1 < lines.Length && lines[index + 1].Trim().Length == 0)
                {
                    // Skipping the next line as well keeps the blank lines around an emptied
                    // placeholder line from doubling up. In the standard body, the "",
                    // "{{{Changes}}}", "" lines become a single blank line when nothing changed.
                    // Without this skip they would become two blank lines.
                    index++;
                }

                continue;
            }

            body.Add(Fill(line, values));
        }

        // CRLF is collapsed to "\n" before expanding every "\n" to CRLF. Filled values may carry
        // either ending, and this order avoids producing "\r\r\n". The multi-line Changes value is
        // expanded here too.
        return string.Join("\n", body).Replace("\r\n", "\n").Replace("\n", "\r\n");
    }

    /// <summary>
    /// The placeholders a text uses that this email does not know, so a typing mistake or a token left
    /// from another email is caught here rather than sent as text.
    /// </summary>
    public static IReadOnlyList<string> UnknownTokens(string text) => (text is { Length: > 0 }
        ? TokenPattern().Matches(text).Select(m => m.Groups[1].Value).Where(key => Tokens.All(t => t.Key != key)).Distinct(StringComparer.Ordinal)
        : Enumerable.Empty<string>()).ToList();

    /// <summary>
    /// What needs saying to a person about what is about to be sent, or null when there is nothing: a
    /// stray placeholder, or a subject or message that is too long.
    /// </summary>
    public static string? Problem(string subject, string body)
    {
        // Null counts as empty. The checks run in order (subject length, then body length, then
        // placeholders), and only the first problem found is reported.
        if ((subject ?? string.Empty).Length > SubjectMaxLength)
        {
            return $"The subject is longer than {SubjectMaxLength} characters.";
        }

        if ((body ?? string.Empty).Length > BodyMaxLength)
        {
            return $"The message is longer than {BodyMaxLength} characters.";
        }

        // Distinct across both texts means a stray placeholder used in the subject and the body is
        // named once.
        var unknown = UnknownTokens(subject).Concat(UnknownTokens(body)).Distinct(StringComparer.Ordinal).ToList();
        return unknown.Count switch
        {
            0 => null,
            1 => ClauseRules.Token(unknown[0]) + " is not a placeholder this email knows. Pick one from the list, or remove it.",
            _ => string.Join(", ", unknown.Select(ClauseRules.Token)) + " are not placeholders this email knows. Pick them from the list, or remove them.",
        };
    }

    /// <summary>
    /// A placeholder with no value is left as typed, not blanked. This lets UnknownTokens and
    /// Problem still find it in the rendered text. Keys match case-sensitively, so "{{{kind}}}"
    /// stays unfilled.
    /// </summary>
    private static string Fill(string text, IReadOnlyDictionary<string, string> values) => TokenPattern().Replace(text, m => values.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);

    /// <summary>
    /// Whitespace-only lines return false, so blank lines the writer typed are never mistaken for
    /// emptied placeholder lines.
    /// </summary>
    private static bool IsOnlyTokens(string line) => line.Trim().Length > 0 && TokenPattern().Replace(line, string.Empty).Trim().Length == 0;

    /// <summary>
    /// Only word characters are allowed between the braces. "{{{ Kind }}}" with spaces is neither
    /// filled nor reported as unknown.
    /// </summary>
    [GeneratedRegex(@"\{\{\{(\w+)\}\}\}", RegexOptions.Compiled)]
    private static partial Regex TokenPattern();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    /// <summary>One placeholder the email sends with, for the list the Service Manager chooses from.</summary>
    public sealed record Token(string Key, string Group, string Label, string Example);

    /// <summary>The facts the email is filled from.</summary>
    public sealed record Facts(
        string ClientName,
        string? ClientFirstName,
        string? ClientLastName,
        string? ClientCode,
        string? ServiceType,
        DateTime? LineStart,
        DateTime? LineEnd,
        DateTime? SignedOn,
        string Reference,
        string? Nasc,
        string? ServiceManager,
        SaHoursStatus Hours,
        SaAddressStatus Address,
        string? Organisation,
        bool SentBefore);
}
