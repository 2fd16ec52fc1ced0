using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Forms;

/// <summary>Sends forms out to people, and works out where each one stands.</summary>
public static class FormSending
{
    /// <summary>How long a code works for.</summary>
    public const int CodeMinutes = 10;

    /// <summary>Wrong codes in a row before a code stops working.</summary>
    public const int MaxCodeMisses = 3;

    /// <summary>How long a code stays locked out after too many wrong guesses.</summary>
    public const int LockMinutes = 15;

    /// <summary>How long a person has to answer once the code checks out.</summary>
    public const int SessionMinutes = 60;

    /// <summary>How soon a new code may follow the last one.</summary>
    public const int CodeResendSeconds = 60;

    /// <summary>Codes one link may have written in an hour.</summary>
    public const int MaxCodesPerHour = 5;

    /// <summary>The message kinds.</summary>
    public const string InviteEmail = "invEmail";
    /// <summary>An invitation sent as a text.</summary>
    public const string InviteText = "invText";
    /// <summary>The email a person is sent, where they have one and no mobile.</summary>
    public const string InviteEmailOnly = "invEmailOnly";
    /// <summary>The text a person is sent, where they have one and no email.</summary>
    public const string InviteTextOnly = "invTextOnly";
    /// <summary>The message that carries a code.</summary>
    public const string CodeText = "code";

    /// <summary>The application's address while it is still being worked on.</summary>
    public const string DevelopmentPageBase = "https://localhost:5031";
    /// <summary>
    /// 62 letters, so each character of a link token carries about 5.95 bits; 16 of them give about
    /// 95 bits.
    /// </summary>
    private const string TokenLetters =
        "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    /// <summary>How many characters a link token has.</summary>
    public const int LinkTokenLength = 16;

    /// <summary>Induction placeholders, replaced when it is sent.</summary>
    public const string InductionDate = "{induction date}";
    /// <summary>See <see cref="InductionDate"/>.</summary>
    public const string InductionTime = "{induction time}";
    /// <summary>See <see cref="InductionDate"/>.</summary>
    public const string InductionPlace = "{induction place}";

    /// <summary>The longest a link may be asked to work for, in days.</summary>
    public const int MaxLinkDays = 60;

    /// <summary>
    /// Email carries the code only where there is an email and either no mobile or the setting is
    /// exactly CodeByEmail; any other setting string means text whenever there is a mobile.
    /// </summary>
    public static bool CodeByEmailTo(string codeSetting, bool hasEmail, bool hasMobile)
        => hasEmail && (!hasMobile || codeSetting == CodeByEmail);

    public const string CodeByText = "Text, with email if there is no mobile";
    public const string CodeByEmail = "Email only";

    /// <summary>
    /// Whether a form is filled in without signing in, or is sent out to people.
    /// </summary>
    public static bool SendsOutside(FormDefinitionBody body)
        => body.Settings.Start == FormStart.NoLogin || body.Sending != null;

    /// <summary>
    /// A blank setting falls back to the development address; the trailing slash is trimmed so
    /// links never hold "//p/".
    /// </summary>
    public static string PageBase(string configured)
        => (string.IsNullOrWhiteSpace(configured) ? DevelopmentPageBase : configured).TrimEnd('/');

    /// <summary>
    /// What a person clicks: the page, the organisation, and the token after a <c>#</c>.
    /// </summary>
    public static string LinkUrl(string pageBase, Guid tenantId, string token)
        => $"{pageBase.TrimEnd('/')}/p/{tenantId:N}#{token}";

    /// <summary>
    /// The organisation is put in the path as given, with no escaping.
    /// </summary>
    public static string LinkUrl(string pageBase, string organisation, string token)
        => $"{pageBase.TrimEnd('/')}/p/{organisation}#" + token;

    /// <summary>
    /// A message's link, labelled by what it leads to: the form's own name, lower-cased;
    /// "the form" only where there isn't one.
    /// </summary>
    public static string LinkLabel(string formName)
    {
        // A null or blank name falls back to the generic label.
        var noun = (formName ?? "").Trim();
        if (noun.Length == 0)
            return "Open the form";
        noun = noun.ToLowerInvariant();
        // Avoids "the feedback form form" when the name already ends in "form"; the check is on
        // the lower-cased name.
        return noun.EndsWith("form", StringComparison.Ordinal)
            ? "Open the " + noun
            : "Open the " + noun + " form";
    }

    /// <summary>
    /// An unguessable token for a link, of <see cref="LinkTokenLength"/> base-62 characters.
    /// </summary>
    public static string NewLinkToken()
    {
        var token = new char[LinkTokenLength];
        for (var i = 0; i < token.Length; i++)
            token[i] = TokenLetters[RandomNumberGenerator.GetInt32(TokenLetters.Length)];
        return new string(token);
    }

    /// <summary>An unguessable token for a form.</summary>
    public static string NewToken()
        => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>A six-digit code.</summary>
    public static string NewCode()
    {
        // The upper bound is exclusive, so 0 to 999999; D6 pads with zeros, so 42 becomes
        // "000042".
        var n = RandomNumberGenerator.GetInt32(0, 1_000_000);
        return n.ToString("D6");
    }

    /// <summary>The token that goes in the link, as stored (sha256 hex).</summary>
    public static string Hash(string token)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();

    /// <summary>
    /// A code as stored: an HMAC of the invitation and the code, under a key nothing
    /// outside the server holds (<see cref="CodeKey"/>).
    /// </summary>
    public static string HashCode(int invitationId, string code)
        => KeyedHash($"{invitationId}:{code.Trim()}");

    /// <summary>Hashes one approval code, with its own context.</summary>
    public static string HashAcceptCode(int offerId, string code)
        => KeyedHash($"accept:{offerId}:{code.Trim()}");

    /// <summary>The HMAC both codes are kept as (<see cref="CodeKey"/>).</summary>
    private static string KeyedHash(string text)
        => Convert.ToHexString(HMACSHA256.HashData(CodeKey, Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    /// <summary>What both codes are keyed with: made fresh each time the program starts.</summary>
    private static readonly byte[] CodeKey = RandomNumberGenerator.GetBytes(32);

    /// <summary>Compares two hashes without short-circuiting on the first difference.</summary>
    public static bool Same(string a, string b)
        => a is not null && b is not null
           && a.Length == b.Length
           && CryptographicOperations.FixedTimeEquals(
               Encoding.ASCII.GetBytes(a), Encoding.ASCII.GetBytes(b));

    /// <summary>
    /// Keeps only the digits of a typed code, so <c>089&nbsp;965</c>, <c>089-965</c> and
    /// <c>089965</c> are the same thing rather than three.
    /// </summary>
    public static string CleanCode(string typed)
        => new([.. (typed ?? "").Where(char.IsDigit)]);

    /// <summary>
    /// Where a person's link stands.
    /// </summary>
    /// <remarks>
    /// "Submitted" ignores everything else about them, and a withdrawn link ignores
    /// everything but that.
    /// </remarks>
    public static InvitationState StateOf(
        DateTime? sentAt, DateTime? openedAt, DateTime? submittedAt, DateTime? revokedAt,
        DateTime expiresAt, DateTime now)
    {
        // Order sets precedence: a submitted link stays Submitted even if later revoked or
        // expired, and a revoked one is Revoked even if it was never sent or has run out.
        if (submittedAt is not null)
            return InvitationState.Submitted;
        if (revokedAt is not null)
            return InvitationState.Revoked;
        if (sentAt is null)
            return InvitationState.NotSent;
        // Expiry is inclusive: at exactly expiresAt the link is already Expired.
        if (now >= expiresAt)
            return InvitationState.Expired;
        return openedAt is null ? InvitationState.Sent : InvitationState.Opened;
    }

    /// <summary>The word shown for a state.</summary>
        public static string Word(InvitationState s) => s switch
        {
            InvitationState.NotSent => "Not sent",
            InvitationState.Sent => "Sent",
            InvitationState.Opened => "Opened",
            InvitationState.Submitted => "Submitted",
            InvitationState.Expired => "Expired",
            _ => "Revoked",
        };

        /// <summary>Whether a person can still fill this in.</summary>
        public static bool Live(InvitationState s)
            => s is InvitationState.Sent or InvitationState.Opened;

    /// <summary>What an invitation or code is filled in with.</summary>
    /// <remarks>
    /// Unknown braces are left exactly as typed, so a typo is visible in the message itself
    /// rather than vanishing.
    /// </remarks>
    public sealed record Values(
        string FirstName, string Tenant, string Link, string Code,
        DateTime ExpiresAt, string Mobile, string Sender, int Days = 0,
        DateTime? StartsOn = null, InductionValues Induction = null,
        bool ExpiryChosen = false);

    /// <summary>When and where an induction is, for the induction placeholders.</summary>
    public sealed record InductionValues(DateTime? On, TimeSpan? From, TimeSpan? To, string Place);

    /// <summary>Fills in what an invitation or code says.</summary>
    public static string Render(string template, Values v)
    {
        // {start date} is only replaced when StartsOn is given; otherwise the placeholder stays in
        // the text as typed.
        var text = v.StartsOn is { } startsOn
            ? template.Replace("{start date}", StartWords(startsOn), StringComparison.OrdinalIgnoreCase)
            : template;
        // Induction placeholders are filled first, so an induction place that itself contains,
        // say, {first name} is then filled in by the later replacements.
        return Induct(text, v.Induction)
            .Replace("{first name}", v.FirstName, StringComparison.OrdinalIgnoreCase)
            .Replace("{tenant}", v.Tenant, StringComparison.OrdinalIgnoreCase)
            .Replace("{link}", v.Link, StringComparison.OrdinalIgnoreCase)
            .Replace("{code}", v.Code ?? "", StringComparison.OrdinalIgnoreCase)
            .Replace("{expiry}",
                v.ExpiryChosen ? ChosenExpiryWords(v.ExpiresAt, v.Days) : ExpiryWords(v.ExpiresAt, v.Days),
                StringComparison.OrdinalIgnoreCase)
            .Replace("{mobile}", MessageMobile(v.Mobile) ?? "your mobile", StringComparison.OrdinalIgnoreCase)
            .Replace("{sender}", v.Sender, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Fills in whichever induction placeholders there is something for.</summary>
    private static string Induct(string text, InductionValues i)
    {
        if (i?.On is { } on)
            text = text.Replace(InductionDate, StartWords(on), StringComparison.OrdinalIgnoreCase);
        if (InductionTimeWords(i) is { } time)
            text = text.Replace(InductionTime, time, StringComparison.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(i?.Place))
            text = text.Replace(InductionPlace, i.Place.Trim(), StringComparison.OrdinalIgnoreCase);
        return text;
    }

    /// <summary>The induction's time, or its start and finish; nothing without a start.</summary>
    public static string InductionTimeWords(InductionValues i)
    {
        // Without a start no time is written, even if a finish is set.
        if (i?.From is not { } from)
            return null;
        return i.To is { } to
            ? ClockWords(from) + " to " + ClockWords(to)
            : ClockWords(from);
    }

    /// <summary>A time of day as it is written in a message, such as <c>9:30 am</c>.</summary>
    public static string ClockWords(TimeSpan t)
        => DateTime.MinValue.Add(t).ToString("h:mm tt", CultureInfo.InvariantCulture).ToLowerInvariant();

    /// <summary>The induction placeholders a message uses that there is nothing to fill in with.</summary>
    public static List<string> UnfilledInduction(string template, InductionValues i)
    {
        var unfilled = new List<string>();
        if (string.IsNullOrEmpty(template))
            return unfilled;
        if (i?.On is null && template.Contains(InductionDate, StringComparison.OrdinalIgnoreCase))
            unfilled.Add(InductionDate);
        if (i?.From is null && template.Contains(InductionTime, StringComparison.OrdinalIgnoreCase))
            unfilled.Add(InductionTime);
        if (string.IsNullOrWhiteSpace(i?.Place) && template.Contains(InductionPlace, StringComparison.OrdinalIgnoreCase))
            unfilled.Add(InductionPlace);
        return unfilled;
    }

    /// <summary>What is wrong with an induction's times, if anything.</summary>
    public static string InductionProblem(TimeSpan? from, TimeSpan? to)
    {
        // A finish with no start is a problem, but a start alone is fine; equal times count as
        // finishing before starting.
        if (to is null)
            return null;
        if (from is null)
            return "Give the time the induction starts, or clear the time it finishes.";
        return to <= from
            ? "The induction finishes before it starts. Check the times."
            : null;
    }

    /// <summary>A date as it is written in a message.</summary>
    public static string StartWords(DateTime startsOn)
        => startsOn.ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>How long a link works for, as it is written in a message.</summary>
    public static string ExpiryWords(DateTime expiresAt, int days = 0)
        => (days <= 0 ? "" : $"{days} {(days == 1 ? "day" : "days")}, ")
           + "until " + expiresAt.ToString("d MMM", CultureInfo.InvariantCulture);

    /// <summary>How long a link works for, where the sender chose when it stops.</summary>
    public static string ChosenExpiryWords(DateTime expiresAt, int days)
        => (days <= 0 ? "less than a day" : $"{days} {(days == 1 ? "day" : "days")}")
           + ", until " + ClockWords(expiresAt.TimeOfDay) + " on " + StartWords(expiresAt);

    /// <summary>Whole days left before a link stops working.</summary>
    public static int DaysLeft(DateTime expiresAt, DateTime now)
        => Math.Max(0, (int)Math.Floor((expiresAt - now).TotalDays));

    /// <summary>What is wrong with a chosen time for a link to stop, if anything.</summary>
    public static string LinkStopsProblem(DateTime? stopsAt, DateTime now)
    {
        if (stopsAt is not { } stops)
            return null;
        // The link must outlast the next hour by any margin; exactly one hour ahead is refused.
        if (stops <= now.AddHours(1))
            return "The link would stop working before they could use it. Choose a time at least an hour from now, or leave it blank to use the form's setting.";
        // Exactly 60 days ahead is allowed; a moment later is not.
        if (stops > now.AddDays(MaxLinkDays))
            return $"A link can work for at most {MaxLinkDays} days. Choose an earlier date, or leave it blank to use the form's setting.";
        return null;
    }

    /// <summary>A mobile shown by its last three digits only.</summary>
    public static string MaskMobile(string mobile)
    {
        var digits = new string((mobile ?? "").Where(char.IsDigit).ToArray());
        // Fewer than three digits gives null so callers fall back to their own wording, as Render
        // does with "your mobile".
        return digits.Length >= 3
            ? "your mobile ending " + digits[^3..]
            : null;
    }

    /// <summary>A mobile as it is written in a message.</summary>
    public static string MessageMobile(string mobile)
        => (mobile ?? "").Count(char.IsDigit) >= 3
            ? "your mobile " + mobile.Trim()
            : null;

    /// <summary>A link with its token cut down to the last four characters.</summary>
    public static string MaskLink(string link)
    {
        // The token is taken to follow the last '/' or '#'; a tail under five characters is left
        // unmasked.
        var at = Math.Max(link.LastIndexOf('/'), link.LastIndexOf('#'));
        return at >= 0 && link.Length - at >= 6
            ? link[..(at + 1)] + "…" + link[^4..]
            : link;
    }

    /// <summary>The first word of a name.</summary>
    public static string FirstName(string name)
        => name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name.Trim();

    /// <summary>Whether something could be an email address.</summary>
    public static bool LooksLikeEmail(string email)
    {
        // Length bounds are checked before anything else, so null and very short or very long
        // input are refused at once.
        if (email is not { Length: >= 5 and <= 254 })
            return false;
        var at = email.IndexOf('@');
        // Needs text before the '@', at least three characters after it, and a dot that is not
        // right after the '@'.
        return at > 0 && at < email.Length - 3
            && email.IndexOf('.', at) > at + 1
            && !email.Any(char.IsWhiteSpace);
    }

    /// <summary>Whether something could be a mobile number.</summary>
    public static bool LooksLikeMobile(string mobile)
    {
        var digits = new string((mobile ?? "").Where(char.IsDigit).ToArray());
        // Separators are ignored; only the count of digits, 8 to 15, decides.
        return digits.Length is >= 8 and <= 15;
    }

    /// <summary>
    /// An approval survives only where the prior body had a template with the same key that was
    /// approved and whose channel, subject and body are unchanged; anything else loses its approval
    /// and the send-without-review flag. A null prior clears every approval.
    /// </summary>
    public static FormDefinitionBody KeepApprovals(FormDefinitionBody prior, FormDefinitionBody next)
        => next with
        {
            Templates = next.Templates.Select(t =>
                prior?.Templates.FirstOrDefault(p => p.Key == t.Key) is { } was
                && was.Approved && SameWords(was, t)
                    ? t with { Approved = true, ApprovedBy = was.ApprovedBy, ApprovedAt = was.ApprovedAt }
                    : t with { Approved = false, ApprovedBy = null, ApprovedAt = null, SendWithoutReview = false }
            ).ToList(),
        };

    /// <summary>Whether two messages say exactly the same thing.</summary>
    public static bool SameWords(FormMessageTemplateDef a, FormMessageTemplateDef b)
        => a.Channel == b.Channel
           && (a.Subject ?? "") == (b.Subject ?? "")
           && a.Body == b.Body;

    /// <summary>The invitation templates a form gets, by the mobile and email it can be sent to.</summary>
    public static IReadOnlyList<string> InvitationTemplates(bool hasEmail, bool hasMobile)
        => hasEmail && hasMobile ? [InviteEmail, InviteText]
        : hasEmail ? [InviteEmailOnly]
        : hasMobile ? [InviteTextOnly]
        : [];

    /// <summary>
    /// Only the four invitation keys count; the code message is not an invitation.
    /// </summary>
    public static bool IsInvitation(string key)
        => key is InviteEmail or InviteText or InviteEmailOnly or InviteTextOnly;

    /// <summary>
    /// Adds the one-way invitations to a form that has the two-way ones but not these,
    /// from the seed where it has them and otherwise written from the form's name.
    /// </summary>
    /// <remarks>
    /// What is added is never approved, so a person reviews it before it is sent.
    /// </remarks>
    public static FormDefinitionBody WithInvitationMessages(FormDefinitionBody body, string formName, FormDefinitionBody seed)
    {
        // Only forms that already have a two-way invitation get the one-way ones; others come back
        // unchanged.
        if (!body.Templates.Any(t => t.Key is InviteEmail or InviteText))
            return body;

        var added = new List<FormMessageTemplateDef>();
        foreach (var key in new[] { InviteEmailOnly, InviteTextOnly }.Where(k => body.Templates.All(t => t.Key != k)))
        {
            // A seed template is reused as written but still has its approval cleared, so a
            // reviewer sees it before it goes out.
            added.Add((seed?.Templates.FirstOrDefault(t => t.Key == key)
                       ?? OneWayIn(key, formName))
                      with { Approved = false, ApprovedBy = null, ApprovedAt = null, SendWithoutReview = false });
        }
        if (added.Count == 0)
            return body;

        // After the two that are sent now, before the one that asks for a code.
        var templates = body.Templates.ToList();
        // With no code template the new ones go at the end.
        var at = templates.FindIndex(t => t.Key == CodeText);
        templates.InsertRange(at < 0 ? templates.Count : at, added);
        return body with { Templates = templates };
    }

    private static FormMessageTemplateDef OneWayIn(string key, string formName)
    {
        // Throws on a null form name, unlike LinkLabel.
        var noun = formName.Trim().ToLowerInvariant();
        return key == InviteEmailOnly
            ? new(){ Key = key, Name = "Invitation email, no mobile", Channel = "Email",
                Subject = "{tenant}: your " + noun + " form", Body =
            "Kia ora {first name},\n\nPlease fill in the " + noun + " form for {tenant}. The link works" +
            " for {expiry}.\n\n{link}\n\nWe will email you a code when you open it.\n\n{sender}" }
            : new(){ Key = key, Name = "Invitation text, no email", Channel = "Text",
                Body = "{tenant}: please fill in the " + noun +
            " form. The link works for {expiry}: {link} We will " +
            "text you a code when you open it. {sender}" };
    }

    /// <summary>Where a person's link stands.</summary>
    public enum InvitationState
    {
        /// <summary>
        /// Explicit values keep each state's number fixed where it is stored.
        /// </summary>
        NotSent = 0,
        Sent = 1,
        Opened = 2,
        Submitted = 3,
        Expired = 4,
        Revoked = 5,
    }
}
