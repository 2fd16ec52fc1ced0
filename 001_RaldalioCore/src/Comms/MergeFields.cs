using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Comms;

/// <summary>
/// The named gaps in a pre-written message, filled when it is sent - the same
/// person's name instead of a placeholder someone has to remember to retype.
///
/// The set is small and fixed. One of the fields, [[me]], is the sender rather than
/// anybody the message is about.
/// </summary>
public static partial class MergeFields
{
    /// <summary>
    /// Offered in this order, and Find and UsedFields search it in this order. A key that has no
    /// case in ValueOf gets an empty value and is therefore always a blank.
    /// </summary>
    public static readonly IReadOnlyList<MergeField> All =
    [
        new(First,      "First name",        "The person it goes to"),
        new(Full,       "Full name",         "The person it goes to"),
        new(ClientName,       "Client's name",      "The client"),
        new(ClientFull,       "Client's full name", "The client"),
        new(Worker,           "Key worker",        "The client"),
        new(Service,          "Service type",      "The client"),
        new(Team,       "Team",              "Either"),
        new(Me,         "Your name",         "You"),
    ];

    /// <summary>
    /// These are the keys between the double brackets. The token pattern matches letters only, so a
    /// key containing a digit or underscore would never be recognised in a body.
    /// </summary>
    public const string First = "first";
    public const string Full = "full";
    public const string ClientName = "clientName";
    public const string ClientFull = "clientFull";
    public const string Worker = "worker";
    public const string Service = "service";
    public const string Team = "team";
    public const string Me = "me";

    /// <summary>
    /// What to offer beside the message. A signed message leaves out the sender's own
    /// name, which the signature already carries.
    /// </summary>
    public static IReadOnlyList<MergeField> ChipsFor(bool signature) =>
        signature ? All.Where(f => f.Key != Me).ToList() : All;

    /// <summary>
    /// Ordinal and case-sensitive: [[First]] matches the pattern but is not a field, so Fill leaves
    /// it in the text as typed.
    /// </summary>
    public static MergeField? Find(string key) => All.FirstOrDefault(f => f.Key == key);

    /// <summary>The token as stored in the message body.</summary>
    public static string Token(string key) => "[[" + key + "]]";

    /// <summary>The image token as stored in the message body.</summary>
    public static string ImageToken(int imageId) => "[[img:" + imageId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]]";

    /// <summary>
    /// Group 1 is either a letters-only key or "img:" followed by digits. Anything else, such as
    /// [[first name]] or [[img:]], is not a match and stays in the text unchanged.
    /// </summary>
    [GeneratedRegex(@"\[\[([A-Za-z]+|img:[0-9]+)\]\]")]
    private static partial Regex TokenPattern();

    /// <summary>
    /// One field's value for one person, or the sender's name for [[me]]; empty for a
    /// key that is not a field.
    /// </summary>
    public static string ValueOf(string key, MergePerson person, string sender) => key switch
    {
        First        => person.FirstName,
        Full   => person.FullName,
        ClientName       => person.ClientFirstName,
        ClientFull => person.ClientFullName,
        Worker      => person.KeyWorker,
        Service       => person.ServiceType,
        Team   => person.Team,
        Me   => sender,
        _    => "",
    };

    /// <summary>
    /// The message as runs, with each recognised token swapped for the person's value.
    /// A field with no value - or no person to take it from - becomes a blank run
    /// carrying the field's label; an image token becomes an image run; a token that
    /// is not a field is left in the text as typed.
    /// </summary>
    public static List<MergeSegment> Fill(string text, MergePerson? person, string sender)
    {
        var runs = new List<MergeSegment>();
        if (string.IsNullOrEmpty(text)) return runs;

        var at = 0;
        foreach (Match hit in TokenPattern().Matches(text))
        {
            var key = hit.Groups[1].Value;
            MergeSegment? run = null;

            if (key.StartsWith("img:", StringComparison.Ordinal))
            {
                // The digits are ASCII only, but a run long enough to pass int.MaxValue makes
                // int.Parse throw here, while ImagesIn skips it.
                run = new MergeSegment(MergeSegmentKind.Image, "Image", "Image", int.Parse(key[4..], System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (Find(key) is { } field)
            {
                // Trimmed so that a value made only of spaces counts as missing and is shown as a
                // blank.
                var value = person is null ? "" : ValueOf(key, person, sender)?.Trim() ?? "";
                run = value.Length > 0
                    ? new MergeSegment(MergeSegmentKind.Token, value, field.Label)
                    : new MergeSegment(MergeSegmentKind.Blank, field.Label, field.Label);
            }

            // An unrecognised token is skipped without moving "at", so its text becomes part of
            // the next plain run.
            if (run is null) continue;

            // Only a non-empty gap gets a plain run, so two adjacent tokens produce no empty run
            // between them.
            if (hit.Index > at) runs.Add(new MergeSegment(MergeSegmentKind.Text, text[at..hit.Index]));
            runs.Add(run);
            at = hit.Index + hit.Length;
        }
        // This also covers a message with no recognised tokens, which comes back as one plain run
        // holding the whole text.
        if (at < text.Length) runs.Add(new MergeSegment(MergeSegmentKind.Text, text[at..]));
        return runs;
    }

    /// <summary>
    /// The fields this message - subject or body - is missing a value for.
    /// </summary>
    public static List<MergeField> Blanks(string subject, string body, MergePerson person, string sender) =>
        UsedFields(subject, body)
            .Where(field => string.IsNullOrWhiteSpace(ValueOf(field.Key, person, sender)))
            .ToList();

    /// <summary>
    /// The gaps either piece of the message uses, each once, in the order they appear.
    /// </summary>
    public static List<MergeField> UsedFields(string subject, string body)
    {
        var used = new List<MergeField>();
        // The newline keeps a token from being formed across the join. For example, "[[fi"
        // followed by "rst]]" cannot make [[first]]. Both pieces are searched, so a gap used in
        // either one counts once.
        foreach (Match hit in TokenPattern().Matches(subject + "\n" + body))
        {
            // Image tokens are not found as fields, so they never appear among the used fields.
            if (Find(hit.Groups[1].Value) is { } field && !used.Contains(field)) used.Add(field);
        }
        return used;
    }

    /// <summary>The image resources this body refers to, each once, in the order used.</summary>
    public static List<int> ImagesIn(string body)
    {
        var ids = new List<int>();
        if (string.IsNullOrEmpty(body)) return ids;
        foreach (Match hit in TokenPattern().Matches(body))
        {
            var key = hit.Groups[1].Value;
            // TryParse here means a number too large for an int is silently dropped rather than
            // throwing.
            if (key.StartsWith("img:", StringComparison.Ordinal) && int.TryParse(key[4..], out var id) && !ids.Contains(id))
                ids.Add(id);
        }
        return ids;
    }

    /// <summary>
    /// The runs as the text they read as, leaving images out.
    /// </summary>
    public static string Plain(IEnumerable<MergeSegment> runs)
    {
        var text = new System.Text.StringBuilder();
        foreach (var run in runs)
        {
            if (run.Kind != MergeSegmentKind.Image) text.Append(run.Text);
        }
        return text.ToString();
    }

    /// <summary>
    /// The body with its gaps named in single angle quotes instead of filled, on one
    /// line, for where it has to travel as plain text and be read rather than looked at.
    /// </summary>
    public static string Outline(string body) =>
        Regex.Replace(LetterMarkup.Plain(Fill(body, null, ""),
                run => "‹" + (run.Label ?? run.Text) + "›"), @"\s+", " ").Trim();
}
