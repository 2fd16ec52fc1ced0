using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Raldalio.Core.Governance;

namespace Raldalio.Core.Forms;

/// <summary>
/// The job offer and the employment agreement: the employer's own documents, with the
/// words an employer wrote, shown to the person they are about.
///
/// They are Governance pieces, so changing what is promised is an edit to a block. The
/// offer is fields the administrator wrote, values someone typed, and the employee's
/// own answers.
///
/// The marks. A block refers to one of the figures it asks for by writing the word the
/// form calls it inside [[ ]], which is <see cref="Label"/> of the field:
/// "Pay the [[Pay rate]] for the hours worked." A form that makes someone type
/// who they are writes [[Full name]]. There is no second list to drift against the form.
/// </summary>
public static class EmploymentDocuments
{
    /// <summary>
    /// Three statements the signer confirms, in this order, before signing.
    /// </summary>
    public static readonly IReadOnlyList<string> Confirmations = ["I have read the job offer and the agreement, including the part about signing electronically.", "I was told I can get independent advice, and I have had time to get it and ask questions.", "I agree to sign electronically, and I mean Agree and sign to be my signature on these versions."];

    /// <summary>The words of the accepting button.</summary>
    public const string AcceptWords = "Agree and sign electronically";

    /// <summary>How long anyone is given to look at it.</summary>
    public const int MaxOpenDays = 60;

    public const int QuestionMax = 2000;

    /// <summary>
    /// Every field one of these forms can fill. They are here and nowhere else, because
    /// the form has to write them and the preview has to show the same ones, and two
    /// spellings of [[Pay rate]] are the same field for a day and a complaint after.
    /// </summary>
    public static readonly IReadOnlyList<EmploymentField> Fields = System.Enum.GetValues<EmploymentField>();

    /// <summary>
    /// The longest ReportsTo or PlaceOfWork accepted, in characters.
    /// </summary>
    public const int ValueMax = 200;

    /// <summary>
    /// A mark is only one to sixty characters with no bracket inside. Longer text in [[ ]] is
    /// neither filled nor reported as unknown, and is left as plain text.
    /// </summary>
    private static readonly Regex MarkPattern = new(@"\[\[([^\[\]]{1,60})\]\]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>The words a block may use for a figure no one typed: filled in from the invite.</summary>
    public static bool FromInvite(EmploymentField f) => f is EmploymentField.FullName or EmploymentField.FirstName or EmploymentField.Position or EmploymentField.Team or EmploymentField.StartDate;

    /// <summary>
    /// The default arm covers AcceptBy and any other value the enum may gain, so a new field would
    /// be labelled "Accept by" until it gets its own arm.
    /// </summary>
    public static string Label(EmploymentField f) => f switch
    {
        EmploymentField.FullName     => "Full name",
        EmploymentField.FirstName    => "First name",
        EmploymentField.Position     => "Position",
        EmploymentField.Team         => "Team",
        EmploymentField.StartDate    => "Start date",
        EmploymentField.PayRate      => "Pay rate",
        EmploymentField.HoursAWeek   => "Hours a week",
        EmploymentField.Kind         => "Kind of employment",
        EmploymentField.ReportsTo    => "Reports to",
        EmploymentField.PlaceOfWork  => "Place of work",
        _                            => "Accept by",
    };

    /// <summary>The mark, in the brackets the words take.</summary>
    public static string Mark(EmploymentField f) => "[[" + Label(f) + "]]";

    /// <summary>
    /// Any kind without its own arm, including an undefined value, reads as "Casual".
    /// </summary>
    public static string KindWord(EmploymentKind k) => k switch
    {
        EmploymentKind.PermanentFullTime => "Permanent full-time",
        EmploymentKind.PermanentPartTime => "Permanent part-time",
        EmploymentKind.FixedTerm         => "Fixed-term",
        _                                => "Casual",
    };

    /// <summary>The word for a kind of employment, against what was chosen. Case does not matter.</summary>
    public static EmploymentKind? KindNamed(string words) => System.Enum.GetValues<EmploymentKind>().Where(k => string.Equals(KindWord(k), words?.Trim(), StringComparison.OrdinalIgnoreCase)).Select(k => (EmploymentKind?)k).FirstOrDefault();

    /// <summary>"40 hours a week" is 40, with the word or without it.</summary>
    public static decimal? HoursIn(string words) => decimal.TryParse((words ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : null;

    /// <summary>
    /// The field a block's words name, if they name one. Case does not matter, so the
    /// administrator writing [[pay rate]] is the same reference as the one the form shows.
    /// </summary>
    public static EmploymentField? FieldNamed(string name)
    {
        // Surrounding spaces are ignored, so [[ Pay rate ]] names the pay rate.
        var n = name.Trim();
        foreach (var f in Fields)
        {
            // Fields are tried in enum order, and the first label that matches wins.
            if (string.Equals(Label(f), n, StringComparison.OrdinalIgnoreCase))
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// The words marked in the blocks that no field has, in the order they are first met,
    /// each once. They are the administrator's to correct, and not written into an offer.
    /// </summary>
    public static IReadOnlyList<string> UnknownMarks(IEnumerable<PolicyBlock> blocks) => blocks.SelectMany(b => MarkPattern.Matches(b.Text).Select(m => m.Groups[1].Value.Trim())).Where(n => FieldNamed(n) is null).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>The fields the body mentions at all, so the form asks for no more than it uses.</summary>
    public static IReadOnlySet<EmploymentField> Used(IEnumerable<PolicyBlock> blocks) => blocks.SelectMany(b => MarkPattern.Matches(b.Text).Select(m => FieldNamed(m.Groups[1].Value))).OfType<EmploymentField>().ToHashSet();

    /// <summary>
    /// The marks a body uses, filled in. A mark with no value is left as it stands rather
    /// than as nothing, so missing information shows on the page instead of vanishing.
    /// </summary>
    public static string Fill(string text, IReadOnlyDictionary<EmploymentField, string> values) =>
        MarkPattern.Replace(text, m => FieldNamed(m.Groups[1].Value) is { } f && values.TryGetValue(f, out var v) && v.Length > 0 ? v : m.Value);

    /// <summary>The figures a set of blocks mentions, each filled in wherever it says it.</summary>
    public static IReadOnlyList<PolicyBlock> Fill(IEnumerable<PolicyBlock> blocks, IReadOnlyDictionary<EmploymentField, string> values) => blocks.Select(b => b with { Text = Fill(b.Text, values) }).ToList();

    /// <summary>"3 September 2026", because a date is read before it is understood.</summary>
    public static string DayWords(DateTime d) => d.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>An hourly rate is what people are paid by.</summary>
    public static string PayWords(decimal perHour) => "$" + perHour.ToString("0.00", CultureInfo.InvariantCulture) + " an hour";

    /// <summary>"40 hours" and not "40.00 hours".</summary>
    public static string HoursWords(decimal hours) => hours.ToString("0.##", CultureInfo.InvariantCulture) + (hours == 1 ? " hour" : " hours");

    /// <summary>
    /// The figures the blocks can name, from what the administrator typed and what the
    /// invite already says. A blank value is left out, so its mark shows on the page.
    /// The first name is the first word of the full name.
    /// </summary>
    public static Dictionary<EmploymentField, string> Values(string fullName, string position, string team, DateTime? startsOn, Typed t)
    {
        var values = new Dictionary<EmploymentField, string>();
        // Values are trimmed. Null, empty or whitespace-only values are not stored, so Fill leaves
        // their marks in place and Problems reports them when used.
        void put(EmploymentField f, string? s) { if (!string.IsNullOrWhiteSpace(s)) { values[f] = s.Trim(); } }
        put(EmploymentField.FullName, fullName);
        // A blank full name gives "", which put drops, so First name is then missing too.
        put(EmploymentField.FirstName, FirstName(fullName));
        put(EmploymentField.Position, position);
        put(EmploymentField.Team, team);
        put(EmploymentField.StartDate, startsOn is { } d ? DayWords(d) : null);
        put(EmploymentField.PayRate, t.PayRate is { } r ? PayWords(r) : null);
        put(EmploymentField.HoursAWeek, t.HoursAWeek is { } h ? HoursWords(h) : null);
        put(EmploymentField.Kind, t.Kind is { } k ? KindWord(k) : null);
        put(EmploymentField.ReportsTo, t.ReportsTo);
        put(EmploymentField.PlaceOfWork, t.PlaceOfWork);
        put(EmploymentField.AcceptBy, t.AcceptBy is { } a ? DayWords(a) : null);
        return values;
    }

    /// <summary>
    /// Splits on the space character only, so a tab stays part of the first word.
    /// </summary>
    public static string FirstName(string fullName) => fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";

    /// <summary>Everything that stops the documents being sent, in words for the offer form.</summary>
    public static IReadOnlyList<string> Problems(IReadOnlySet<EmploymentField> used, IReadOnlyDictionary<EmploymentField, string> values, Typed t, DateTime today, IReadOnlyList<string> unknown)
    {
        var problems = new List<string>();
        foreach (var u in unknown)
        {
            problems.Add("The text has [[" + u + "]], which is not a field. Change it in Governance, or the documents cannot be sent.");
        }

        // Gives one problem for each used field that has no value, in enum order, not text order.
        foreach (var f in Fields.Where(used.Contains).Where(f => !values.ContainsKey(f)))
        {
            // Invite fields are filled higher on the form. The others are typed, so the message
            // asks for the value in lower case: "Give the pay rate."
            problems.Add(FromInvite(f) ? "The documents use " + Label(f) + ": fill it in above." : "Give the " + Label(f).ToLowerInvariant() + ".");
        }

        // The allowed range is above 0 up to 1000 inclusive. A missing rate is caught only by the
        // missing-field check, and only when the text uses it.
        if (t.PayRate is { } r && r is <= 0 or > 1000)
        {
            problems.Add("The pay rate is dollars an hour, more than nothing.");
        }

        // The allowed range is above 0 up to 80 inclusive, and fractional hours pass.
        if (t.HoursAWeek is { } h && h is <= 0 or > 80)
        {
            problems.Add("Hours a week are between 1 and 80.");
        }

        // An enum can hold any integer through a cast, so an undefined kind is reported here.
        // Otherwise KindWord would print "Casual".
        if (t.Kind is { } k && !System.Enum.IsDefined(k))
        {
            problems.Add("Pick the kind of employment.");
        }

        // Only these two free-text values are held to ValueMax. Names and position from the invite
        // are not checked here.
        if (t.ReportsTo?.Length > ValueMax || t.PlaceOfWork?.Length > ValueMax)
        {
            problems.Add("A value is too long.");
        }

        // Both ends are inclusive. With today on 1 March and 60 days open, 1 March to 30 April is
        // allowed.
        if (t.AcceptBy is { } a && (a.Date < today || a.Date > today.AddDays(MaxOpenDays)))
        {
            problems.Add($"Accept by is from today to {MaxOpenDays} days away.");
        }

        return problems;
    }

    /// <summary>
    /// The name typed, against the name the documents are made out to. Case and extra
    /// spaces do not matter.
    /// </summary>
    public static bool SameName(string typed, string name) => string.Equals(Squash(typed), Squash(name), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Splits only on the space character. TrimEntries drops other outer whitespace inside each
    /// piece, so "Ana  Lee" equals "ana lee".
    /// </summary>
    private static string Squash(string s) => string.Join(' ', (s ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// What signing names, and what is shown back against what was named. The blocks'
    /// own text and nothing else, so re-writing an offer and putting the old text back
    /// is the same offer again and an edit moves it.
    /// </summary>
    public static string Fingerprint(IReadOnlyList<PolicyBlock> offer, IReadOnlyList<PolicyBlock> agreement)
    {
        var sb = new StringBuilder();
        // The 'o' or 'a' prefix and the block kind go into the hashed text. Moving a block from
        // the offer to the agreement, or changing its kind with the same words, gives a different
        // fingerprint. The newline after each block keeps one block's end from running into the
        // next block's start.
        foreach (var b in offer)     { sb.Append('o').Append((int)b.Kind).Append('|').Append(b.Text).Append('\n'); }
        foreach (var b in agreement) { sb.Append('a').Append((int)b.Kind).Append('|').Append(b.Text).Append('\n'); }
        // SHA-256 gives 64 upper-case hex characters. Only the first sixteen are shown, so a match
        // by eye covers a prefix of the hash, not all of it.
        return FingerprintWords(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()))));
    }

    /// <summary>
    /// Sixteen hex characters in four groups, so the person signing can tell by eye that
    /// what they are agreeing to is the copy they were shown and not another one.
    /// </summary>
    public static string FingerprintWords(string hex) => string.Join(' ', Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));

    /// <summary>"PAY-0042": what the document is quoted by, so a dispute over it names one thing.</summary>
    public static string Reference(int formRecordId) => "PAY-" + formRecordId.ToString("D4", CultureInfo.InvariantCulture);

    /// <summary>
    /// New Zealand time. "Saturday 12 September 2026, 9:30:00am".
    /// </summary>
    public static string WhenWords(DateTime nzTime) => nzTime.ToString("dddd d MMMM yyyy, h:mm:ss", CultureInfo.InvariantCulture) + (nzTime.Hour < 12 ? "am" : "pm");

    /// <summary>
    /// The figures typed into the offer. The kind is typed so the agreement cannot be
    /// made for a kind that does not exist.
    /// </summary>
    public sealed record Typed(decimal? PayRate, decimal? HoursAWeek, EmploymentKind? Kind, string? ReportsTo, string? PlaceOfWork, DateTime? AcceptBy);
}
