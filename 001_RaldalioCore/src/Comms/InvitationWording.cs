using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Comms;

/// <summary>
/// The words of an invitation: the standard and client templates for the subject, the
/// email and the text, the parts they may contain, and how they are checked and filled in.
/// </summary>
public static partial class InvitationWording
{
    /// <summary>
    /// The words an invitation's subject, email and text may contain, as they are typed
    /// inside braces. "button" belongs in the email only, since a text cannot hold one.
    /// </summary>
    public static readonly IReadOnlyList<string> Parts =
        new[] { FirstName, Organisation, SentBy, Code, Link, Until, Button };

    /// <summary>
    /// These values are the words typed between braces. Name() lower-cases and trims what it finds,
    /// so "{ First Name }" matches.
    /// </summary>
    public const string FirstName = "first name";
    public const string Organisation = "organisation";
    public const string SentBy = "sent by";
    public const string Code = "code";
    public const string Link = "link";
    public const string Until = "until";
    public const string Button = "button";

    /// <summary>
    /// The lengths are counted after line endings become "\n" and outer whitespace is trimmed.
    /// </summary>
    public const int SubjectMax = 200;
    public const int EmailMax = 4000;
    public const int TextMax = 480;

    /// <summary>The caption of the button the word inserts in the email version.</summary>
    public const string ButtonLabel = "Set up your account";

    /// <summary>The standard invitation, to the organisation's own people.</summary>
    public const string StandardSubject = "Set up your Raldalio account for {organisation}";

    /// <summary>
    /// Keep() compares saved words against this constant exactly, so any change here makes earlier
    /// saved copies count as custom.
    /// </summary>
    public const string StandardEmail =
        "Hello {first name},\n\n{sent by} at {organisation} has invited you to set up your Raldalio account.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.\n\n{organisation}";

    public const string StandardText =
        "{organisation} has invited you to set up your Raldalio account. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.";

    /// <summary>The client version says who asked and that their organisation uses the app.</summary>
    public const string ClientSubject = "{sent by} has invited you to Raldalio";

    public const string ClientEmail =
        "Hello {first name},\n\n{sent by} has invited you to Raldalio, the app {organisation} uses for their support.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.";

    public const string ClientText =
        "{sent by} has invited you to Raldalio, the app {organisation} uses for their support. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.";

    /// <summary>What each word means, shown beside it.</summary>
    public static string Meaning(string part) => part switch
    {
        FirstName    => "their first name",
        Organisation => "your organisation's name",
        SentBy       => "who sent the invitation",
        Code         => "their code, like K7MP4XR9",
        Link         => "the set-up page, with their code already in it",
        Until        => "when the code stops working",
        Button       => "a Set up your account button (email only)",
        _            => part,
    };

    /// <summary>The sender's name as the recipient sees it.</summary>
    public static string ClientFromName(string sentBy) => sentBy + " via Raldalio";

    /// <summary>The example values shown beside the editors.</summary>
    public static IReadOnlyDictionary<string, string> Example(
        string organisation, string sentBy, string link) =>
        new Dictionary<string, string>
        {
            [FirstName]    = "Nina",
            [Organisation] = organisation,
            [SentBy]       = sentBy,
            [Code]         = "K7MP4XR9",
            [Link]         = link + "?code=K7MP4XR9",
            [Until]        = "13 Nov 2026, 10:42am",
        };

    /// <summary>
    /// Everything wrong with the words, returned rather than thrown. A blank field is
    /// not checked.
    /// </summary>
    public static IReadOnlyList<string> Problems(string? subject, string? email, string? text)
    {
        // Every check runs, so the user sees all the problems at once rather than only the first.
        var problems = new List<string>();
        Add(subject, subject =>
        {
            if (subject.Length > SubjectMax)
                problems.Add($"The subject is too long: use at most {SubjectMax} characters.");
            // Only the first unknown word is named, so a second one shows after the first is
            // fixed.
            if (Unknown(subject) is { } unknown)
                problems.Add("The subject has " + unknown + ", which is not one of the parts.");
            if (Has(subject, Button))
                problems.Add("The button can only go in the email, not the subject.");
            // The code is left out of the subject so it never shows where the subject appears,
            // such as in lists or on lock screens.
            if (Has(subject, Code))
                problems.Add("Keep the code out of the subject: it shows in To do list rowss and on lock screens.");
        });
        Add(email, email =>
        {
            if (email.Length > EmailMax)
                problems.Add($"The email is too long: use at most {EmailMax} characters.");
            // The email and text must each hold {code}. An invitation without it cannot be used.
            if (!Has(email, Code))
                problems.Add("The email must include {code}, or nobody could use it.");
            if (Unknown(email) is { } unknown)
                problems.Add("The email has " + unknown + ", which is not one of the parts.");
        });
        Add(text, text =>
        {
            if (text.Length > TextMax)
                problems.Add($"The text is too long: use at most {TextMax} characters.");
            if (!Has(text, Code))
                problems.Add("The text must include {code}, or nobody could use it.");
            if (Has(text, Button))
                problems.Add("A text cannot hold a button. Use {link} instead.");
            if (Unknown(text) is { } unknown)
                problems.Add("The text has " + unknown + ", which is not one of the parts.");
        });
        return problems;

        // A null or blank field is skipped. It falls back to the standard template, which is known
        // to be valid.
        static void Add(string? words, Action<string> check)
        {
            if (Blank(words) is { } value) check(value);
        }
    }

    /// <summary>The standard words are stored as nothing.</summary>
    public static string? Keep(string? words, string standard)
    {
        // Blank or standard words are stored as null, so a later change to the standard still
        // reaches this organisation.
        var value = Blank(words);
        return value is null || Same(value, standard) ? null : value;
    }

    /// <summary>The three templates, filled in: a subject is one line, the other two keep theirs.</summary>
    public static string Subject(string? template, IReadOnlyDictionary<string, string> values) =>
        Plain(Blank(template) ?? StandardSubject, values).ReplaceLineEndings(" ");

    /// <summary>
    /// Text and email keep their line breaks. Only the subject is made into one line.
    /// </summary>
    public static string Text(string? template, IReadOnlyDictionary<string, string> values) =>
        Plain(Blank(template) ?? StandardText, values);

    public static string EmailPlain(string? template, IReadOnlyDictionary<string, string> values) =>
        Plain(Blank(template) ?? StandardEmail, values);

    /// <summary>
    /// The email as HTML. The button is a table, the code shows in a monospace box, the
    /// link becomes an anchor, and a word with no value keeps its braces.
    /// </summary>
    public static string EmailHtml(string? template, IReadOnlyDictionary<string, string> values)
    {
        var words = Blank(template) ?? StandardEmail;
        var text = new StringBuilder(
            "<div style=\"font-family:Arial,Helvetica,sans-serif;font-size:15px;line-height:1.5;color:#1d2430;max-width:600px\">");
        // place marks where the last placeholder ended. The template text between placeholders is
        // encoded through Lines.
        var place = 0;
        foreach (Match match in PartPattern().Matches(words))
        {
            text.Append(Lines(words[place..match.Index]));
            var name = Name(match);
            // A missing link gives an empty href rather than null. The button and the anchor still
            // render.
            var link = values.GetValueOrDefault(Link) ?? "";
            if (name == Button)
                text.Append(ButtonHtml(link));
            else if (name == Code)
                text.Append(CodeHtml(values.GetValueOrDefault(Code) ?? ""));
            else if (name == Link)
                text.Append(Anchor(link, link));
            else
                text.Append(values.TryGetValue(name, out var replacement)
                    ? Lines(replacement) : Lines(match.Value));
            // Matches come in order and never overlap, so place only ever moves forward.
            place = match.Index + match.Length;
        }
        // The trailing text after the last placeholder is added before the div is closed.
        text.Append(Lines(words[place..])).Append("</div>");
        return text.ToString();
    }

    /// <summary>The code in a monospace box that selects as a whole.</summary>
    private static string CodeHtml(string code) =>
        "<span style=\"display:inline-block;padding:8px 14px;border:1px solid #c9d3de;border-radius:6px;background:#f4f7fa;font-family:Consolas,'Courier New',monospace;font-size:22px;font-weight:700;letter-spacing:3px;-webkit-user-select:all;user-select:all\">"
        + WebUtility.HtmlEncode(code) + "</span>";

    /// <summary>A link in a table stays a button where a div gets flattened to text.</summary>
    private static string ButtonHtml(string link) =>
        $"<table role=\"presentation\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"margin:4px 0\"><tr><td style=\"border-radius:6px;background:#1f5f8b\"><a href=\"{WebUtility.HtmlEncode(link)}\" style=\"display:inline-block;padding:12px 24px;font-family:Arial,Helvetica,sans-serif;font-size:16px;font-weight:700;color:#ffffff;text-decoration:none;border-radius:6px\">{ButtonLabel}</a></td></tr></table>";

    /// <summary>
    /// The href and the shown words are both encoded, so a quote in the link cannot end the
    /// attribute.
    /// </summary>
    private static string Anchor(string href, string words) =>
        $"<a href=\"{WebUtility.HtmlEncode(href)}\" style=\"color:#1f5f8b\">{WebUtility.HtmlEncode(words)}</a>";

    /// <summary>
    /// How many text messages a text of this length takes: one up to 160 characters,
    /// then one per 153.
    /// </summary>
    public static int TextMessages(int length) =>
        length <= 160 ? 1 : (int)Math.Ceiling(length / 153.0);

    /// <summary>
    /// In plain output, {button} becomes "Set up your account: &lt;link&gt;". Any other word
    /// without a value keeps its braces.
    /// </summary>
    private static string Plain(string words, IReadOnlyDictionary<string, string> values) =>
        PartPattern().Replace(words, m =>
        {
            var name = Name(m);
            return name == Button
                ? ButtonLabel + ": " + values.GetValueOrDefault(Link)
                : values.TryGetValue(name, out var replacement) ? replacement : m.Value;
        });

    /// <summary>Encoded first, so what they typed cannot act as markup; line breaks become breaks.</summary>
    private static string Lines(string text) =>
        WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");

    /// <summary>
    /// Group 1 is the text inside the braces, normalised so that spacing and case do not matter.
    /// </summary>
    private static string Name(Match m) => m.Groups[1].Value.Trim().ToLowerInvariant();

    private static bool Has(string words, string part) =>
        PartPattern().Matches(words).Any(m => Name(m) == part);

    /// <summary>
    /// Any brace word that is not in Parts counts, so "{frist name}" is reported as it was typed.
    /// </summary>
    private static string? Unknown(string words) =>
        PartPattern().Matches(words).FirstOrDefault(m => !Parts.Contains(Name(m)))?.Value;

    /// <summary>
    /// Line endings become "\n" before the lengths are checked, so CRLF input is not counted twice.
    /// </summary>
    private static string? Blank(string? words) =>
        string.IsNullOrWhiteSpace(words) ? null : words.Trim().ReplaceLineEndings("\n");

    /// <summary>
    /// Only the standard is normalised. The other side has already been through Blank.
    /// </summary>
    private static bool Same(string a, string b) => a == b.ReplaceLineEndings("\n");

    /// <summary>A word in braces, so a mistyped word is still found for Problems.</summary>
    [GeneratedRegex(@"\{([^{}\n]{1,30})\}")]
    private static partial Regex PartPattern();
}
/// <summary>One run of letter source text and the run of style beneath it.</summary>
public sealed record LetterSpan(MergeSegment Run, bool Bold = false, bool Italic = false);

/// <summary>One laid-out paragraph, bullet point, or numbered item of a letter.</summary>
public sealed record LetterLine(
    LetterLineKind Kind, IReadOnlyList<LetterSpan> Spans, int Number = 0, string? Url = null)
{
    /// <summary>Bullet and numbered items step in beneath the paragraphs around them.</summary>
    public bool IsList => Kind is LetterLineKind.Bullet or LetterLineKind.Numbered;
}
