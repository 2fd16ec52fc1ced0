using Raldalio.Application.DTOs.Comms;
using Raldalio.Core.Comms;

namespace Raldalio.Client.Comms;

/// <summary>
/// The wording and the rules behind Comms: who can be ticked, what a send will do, and what
/// it reports, in the words the room uses.
/// </summary>
public static class CommsLetterRules
{
    /// <summary>
    /// Used for a letter with no owner, meaning everyone can use it.
    /// </summary>
    public const string WhoAll = "Everyone";
    public const string GoneNote = "Delivery and bounces show in Sent as they come back.";
    public const string JobWord = "Sending";
    public const string OpenSentLabel = "Open in Sent";
    /// <summary>
    /// The ready, waiting and progress lines all ask for Raldalio to stay open, because copies are
    /// handed to Outlook one at a time from here.
    /// </summary>
    public const string OutlookReady = "Keep Raldalio open. Getting the copies ready for Outlook";
    public const string OutlookTestSend = "Send the test through Outlook";
    public const string OutlookWaiting = "Waiting for Outlook. If Outlook asks whether to allow another program to send email, choose Allow.";
    public const string LinkedWaiting = "Waiting for Microsoft to take the copy. Keep Raldalio open.";
    /// <summary>
    /// The 10 MB here must match TooBig and SizeLine.
    /// </summary>
    public const string TooBigLine = "An email can carry up to 10 MB of pictures and files. Remove one to add this.";
    public const string DraftHint = "What is the letter for? Say who it is to and what it must tell them: the dates, the times, who to call.";
    public const string AdjustHint = "Or say it in your own words: split it into points, explain the change first.";
    public const string AssistChangingVersion = "Changing the version Raldalio wrote. It is not in the message until you use it.";
    public const string UnusedTitle = "Raldalio's version is not in the letter";
    public const string UnusedBody = "The version Raldalio wrote is still in its panel, waiting for Use it. Saving now keeps the message in the box as it is.";
    public const string UnusedUse = "Use it and save";
    public const string UnusedKeep = "Save without it";
    /// <summary>
    /// IsPicture decides which dropped files go into the message.
    /// </summary>
    public const string DropHint = "Drop to add: pictures go into the message, other files are attached";

    /// <summary>The culture numbers are written in.</summary>
    static readonly System.Globalization.CultureInfo Words =
        System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>The kinds of recipient, in the order they are shown.</summary>
    public static readonly IReadOnlyList<string> WhoOrder = ["Client", "Next of kin", "Staff"];
    /// <summary>How long to wait between copies handed to Outlook.</summary>
    public static readonly TimeSpan OutlookPace = TimeSpan.FromSeconds(2.5);
    /// <summary>The word for a kind of recipient, for a row or a title.</summary>
    public static string KindWord(CommsRecipientKind kind) => kind switch
    {
        CommsRecipientKind.Client => "Client",
        CommsRecipientKind.NextOfKin => "Next of kin",
        _ => "Staff",
    };

    /// <summary>The word for a channel: Email or Text.</summary>
    public static string ChannelWord(CommsChannel channel) =>
        channel == CommsChannel.Sms ? "Text" : "Email";

    /// <summary>One, or many.</summary>
    public static string Unit(CommsChannel channel, int n) =>
        channel == CommsChannel.Sms ? n == 1 ? "text" : "texts" : n == 1 ? "email" : "emails";

    /// <summary>A count with its word, in the plain English the page talks in.</summary>
    static string Count(int n, string one, string many) =>
        $"{n.ToString("N0", Words)} {(n == 1 ? one : many)}";
    /// <summary>The address or mobile, trimmed; null when there isn't one.</summary>
    public static string? Contact(CommsPersonDto person, CommsChannel channel) =>
        Clean(channel == CommsChannel.Sms ? person.Mobile : person.Email);
    /// <summary>
    ///Whether a box can be ticked: someone can only be chosen when there is somewhere to
    /// send what is written.
    /// </summary>
    public static bool CanTick(CommsPersonDto person, CommsChannel channel) =>
        Contact(person, channel) is not null && !Declines(person, channel);
    /// <summary>Whether the person has said to leave them out for this channel.</summary>
    public static bool Declines(CommsPersonDto person, CommsChannel channel) =>
        channel == CommsChannel.Sms ? person.DeclinesText : person.DeclinesEmail;
    /// <summary>Why a box is locked: the channel has nothing to send to.</summary>
    public static string NoContact(CommsChannel channel) =>
        channel == CommsChannel.Sms ? "No mobile" : "No email";
    /// <summary>Why a box cannot be ticked though there is an address.</summary>
    public static string DeclinedWord(CommsChannel channel) =>
        channel == CommsChannel.Sms ? "Does not want texts" : "Does not want emails";
    /// <summary>What the Email or Mobile cell says about itself, in plain words.</summary>
    public static string ContactCell(CommsPersonDto person, CommsChannel channel) =>
        Contact(person, channel) is null ? NoContact(channel)
        : Declines(person, channel) ? DeclinedWord(channel)
        : Contact(person, channel)!;
    /// <summary>
    /// Who the email address on a row belongs to, when it is someone else's. Null for a
    /// mobile, or when there is nothing to say.
    /// </summary>
    public static string? ContactOwner(CommsPersonDto person, CommsChannel channel) =>
        channel == CommsChannel.Email && Contact(person, channel) is not null
            ? Clean(person.EmailOf) is { } owner ? $"Primary contact: {owner}" : null
            : null;
    /// <summary>What leaving them out for mail merge means, as the person would say it.</summary>
    public static string MergesWord(CommsPersonDto person) =>
        (person.DeclinesEmail, person.DeclinesText) switch
        {
            (false, false) => "Wanted",
            (false, true) => "No texts",
            (true, false) => "No emails",
            _ => "Not wanted",
        };
    /// <summary>What the menu says will happen to whoever is asked about.</summary>
    public static string OptOutAction(CommsPersonDto person, CommsChannel channel) =>
        (Declines(person, channel) ? "Wants" : "Does not want") + " mail merge " + Unit(channel, 2)
        + (Declines(person, channel) ? " again" : "");
    /// <summary>Who a copy of the letter is addressed to, in a few words.</summary>
    public static string Sub(CommsPersonDto person) =>
        person.Kind switch
        {
            CommsRecipientKind.NextOfKin =>
                string.IsNullOrEmpty(person.ClientName)
                    ? person.Role : person.Role + " of " + person.ClientName,
            CommsRecipientKind.Staff => person.Role,
            _ => Clean(person.ServiceType) ?? "Client",
        };
    /// <summary>The line above the letter while previewing: who it goes to, and where.</summary>
    public static string ToLine(CommsPersonDto person, CommsChannel channel)
    {
        // Without an address only the name is shown, and the owner is never looked at.
        var address = Contact(person, channel);
        if (address is null) return "To " + person.Name;
        // The owner phrase begins with a capital, so its first letter is lowered to read inside
        // the brackets: "Primary contact: Ann" becomes "primary contact: Ann". The phrase is never
        // empty, so owner[0] always exists.
        if (ContactOwner(person, channel) is { } owner)
            return $"To {person.Name} · {address} ({char.ToLowerInvariant(owner[0])}{owner[1..]})";
        // Without an owner, the address follows the name with no bracket.
        return "To " + person.Name + " · " + address;
    }
    /// <summary>What the tickboxes will say about whoever has nowhere to send it to.</summary>
    public static string PickHint(int noContact, CommsChannel channel, int declined = 0)
    {
        // The word names the missing contact, matching the channel.
        var medium = channel == CommsChannel.Sms ? "mobile" : "email";
        // Four cases: neither count gives "", one count gives its own sentence, and both counts
        // share one sentence. Counts of zero or less are treated as none.
        return noContact <= 0 && declined <= 0 ? ""
            : noContact > 0 && declined <= 0
                ? $"{Count(noContact, "person has", "people have")} no {medium} and cannot be ticked"
            : noContact <= 0
                ? $"{Count(declined, "person does", "people do")} not want {Unit(channel, 2)} and cannot be ticked"
            : $"{Count(noContact, "person has", "people have")} no {medium} and "
                + $"{declined.ToString("N0", Words)} {(declined == 1 ? "does" : "do")} not want {Unit(channel, 2)}: "
                + "they cannot be ticked";
    }
    /// <summary>
    /// What is about to go, before it goes. Copies with the same key are sent once, so the
    /// count here is the count given, not the count written. <paramref name="copies"/> is
    /// (address, merged subject, body); texts also count their parts.
    /// </summary>
    public static CommsPlan Plan(IEnumerable<(string To, string Subject, string Body)> copies, CommsChannel channel)
    {
        // Ordinal comparison, so copies whose keys differ only in case count as different copies.
        var got = new HashSet<string>(StringComparer.Ordinal);
        var asked = 0;
        var shared = 0;
        var textParts = 0;
        foreach (var (to, subject, body) in copies)
        {
            asked++;
            // A repeat of an earlier key counts as shared, so its text parts are counted only
            // once. Example: three copies with two identical give asked 3, shared 1, and 2 copies
            // to send.
            if (!got.Add(CommsRules.CopyKey(to, subject, body))) shared++;
            else if (channel == CommsChannel.Sms) textParts += TextLengths.Of(body).Texts;
        }
        // Copies is asked less shared: what actually goes out, not how many people were given it.
        return new CommsPlan(asked - shared, asked, shared, textParts);
    }
    /// <summary>The confirmation's title, for sending it now or booking it.</summary>
    public static string ConfirmTitle(CommsPlan plan, CommsChannel channel, bool later) =>
        (later ? "Book " : "Send ") + Count(plan.Copies, Unit(channel, 1), Unit(channel, 2)) + (later ? "?" : " now?");
    /// <summary>What is in it for the administrator, in their words.</summary>
    public static IReadOnlyList<string> ConfirmLines(CommsPlan plan, CommsChannel channel)
    {
        var lines = new List<string>();
        // With no shared copies, people and copies are the same number, so only one count is
        // shown.
        lines.Add(plan.Shared == 0
            ? $"Each of the {Count(plan.People, "person", "people")} gets their own {Unit(channel, 1)}."
            : $"{Count(plan.Copies, Unit(channel, 1), Unit(channel, 2))} to {Count(plan.People, "person", "people")}: " +
              $"{Count(plan.Shared, "person shares", "people share")} one copy with someone at the same " +
              $"{(channel == CommsChannel.Sms ? "mobile" : "email")}.");
        // The parts line appears only when some text splits into more than one part; when every
        // copy fits in one text it adds nothing.
        if (channel == CommsChannel.Sms && plan.TextParts > plan.Copies)
            lines.Add(plan.TextParts.ToString("N0", Words) + " text parts in all, as the network counts them.");
        // This line is added for every confirmation, whatever the channel.
        lines.Add("It cannot be taken back once it has gone. Stop sending halts whatever has not gone yet.");
        return lines;
    }

    /// <summary>What a test send says once it has gone.</summary>
    public static string TestLine(string personName, CommsChannel channel, string to) =>
        $"A test copy of {personName}'s {Unit(channel, 1)} went to you at {to}.";

    /// <summary>
    /// When the single booking is, from the two choosers: a New Zealand day and an HH:mm time.
    /// Null while either is missing.
    /// </summary>
    public static DateTime? LaterAt(string day, string time) =>
        DateTime.TryParseExact(day, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d)
            && Raldalio.Core.Time.TimeFieldText.TryParse(time, out var t)
        ? d.Date + t : null;
    /// <summary>
    /// Why a booking time will not do, or "": missing, too soon, or too far off.
    /// </summary>
    public static string BookingProblem(DateTime? at, DateTime nzNow) =>
        at is not { } t ? "Pick a date and a time."
        : t < nzNow + CommsRules.SoonestBooking ? "Pick a time at least five minutes from now, or send it now."
        : t > nzNow + CommsRules.LatestBooking ? "Pick a time within the next 60 days." : "";
    /// <summary>
    /// The merge fields some people have no value for, named by their labels - or "" when
    /// there are none.
    /// </summary>
    public static string LeftOutProblem(IReadOnlyList<MergeField> blanks) =>
        blanks.Count == 0 ? ""
            : "No " + string.Join(" or ", blanks.Select(b => b.Label.ToLower(Words)));
    /// <summary>
    /// The three numbers under the tickboxes, in their columns: what is ticked, what will be
    /// sent from that, and who none of it reaches.
    /// </summary>
    public static IReadOnlyList<CommsFigure> Figures(int ticked, int willGetIt, int leftOut) =>
        new[]
        {
            new CommsFigure(ticked.ToString("N0", Words), "ticked"),
            new CommsFigure(willGetIt.ToString("N0", Words), "will get it"),
            new CommsFigure(leftOut.ToString("N0", Words), "left out"),
        };

    /// <summary>The line above Send: what the people next to the tickboxes are actually for.</summary>
    public static string EachLine(CommsChannel channel) =>
        "Each person gets their own " + Unit(channel, 1) + ", addressed to them alone.";
    /// <summary>Send, with what it will send under it - not how many people were ticked.</summary>
    public static string SendLabel(int willGetIt, CommsChannel channel) =>
        willGetIt <= 0 ? "Send"
            : "Send " + Count(willGetIt, Unit(channel, 1), Unit(channel, 2));

    /// <summary>Whether a channel carries anything this moment.</summary>
    public static bool ChannelOn(CommsChannel channel, CommsSendingDto sending) =>
        channel == CommsChannel.Sms ? sending.TextOn : sending.EmailOn;
    /// <summary>Why a card is off, in full sentences; null while it is on.</summary>
    public static string? OffLine(CommsChannel channel, CommsSendingDto sending) =>
        ChannelOn(channel, sending) ? null
            : Clean(channel == CommsChannel.Sms ? sending.TextNote : sending.EmailNote) is { } note
                ? (channel == CommsChannel.Sms ? "Texts cannot be sent." : "Email cannot be sent.")
                    + " " + note.TrimEnd('.') + "."
                : channel == CommsChannel.Sms ? "Texts cannot be sent." : "Email cannot be sent.";
    /// <summary>What a card says it does while it can be used.</summary>
    public static string? OnNote(CommsChannel channel, CommsSendingDto sending) =>
        ChannelOn(channel, sending) ? Clean(channel == CommsChannel.Sms ? sending.TextNote : sending.EmailNote) : null;
    /// <summary>
    /// A finished send, in its own words: "Letter has gone", "Letter is going out" for copies
    /// still being sent, or "Letter is booked".
    /// </summary>
    public static string DoneTitle(string letterName, bool sending = false, bool booked = false) =>
        !booked ? (sending ? letterName + " is going out" : letterName + " has gone")
            : letterName + " is booked";
    /// <summary>What a finished send says about itself.</summary>
    public static string DoneLine(CommsSendResultDto result, CommsChannel channel)
    {
        // Asked is the sum of every outcome, so the "of N" figure covers sent, still queued,
        // failed and stopped alike.
        var asked = result.Sent + result.Queued + result.Failed + result.Stopped;
        // A booking that has sent nothing yet reports its date; a partly worked queue reports
        // progress; otherwise everything counts as sent.
        var parts = new List<string> { result.ScheduledFor is { } at && result.Sent == 0
            ? Count(result.Queued, Unit(channel, 1), Unit(channel, 2)) + " go out "
                + Raldalio.Core.Time.NzStamp.ToStamp(at, "d MMM yyyy")
            : result.Queued > 0 ? result.Sent.ToString("N0", Words) + " of " + Count(asked, Unit(channel, 1), Unit(channel, 2)) + " sent"
            : Count(result.Sent, Unit(channel, 1), Unit(channel, 2)) + " sent one at a time" };
        // Each extra part appears only when its count is above zero, so a clean send reads as a
        // single phrase.
        if (result.Shared > 0) parts.Add(Count(result.Shared, "person shares", "people share") + " a copy");
        if (result.Stopped > 0) parts.Add(result.Stopped.ToString("N0", Words) + " stopped");
        if (result.LeftOut > 0) parts.Add(result.LeftOut.ToString("N0", Words) + " left out");
        if (result.Failed > 0) parts.Add(result.Failed.ToString("N0", Words) + " not sent");
        return string.Join(" · ", parts);
    }

    /// <summary>The line under the result while copies are still being worked off; null when there are none.</summary>
    public static string? SendingLine(CommsSendResultDto result) =>
        result.Queued == 0 ? null
            : result.ScheduledFor is { } && result.Sent == 0
                ? "It goes by itself. Stop sending here or in Sent cancels it before then."
            : result.Waiting?.TrimEnd('.') is { } note
                ? note + ". The rest are sent by themselves as soon as they can be."
                : "They keep going out if you leave this page.";
    /// <summary>
    /// How far through a send is, for a bar: everything asked less what is still queued, of
    /// everything asked.
    /// </summary>
    public static double JobProgress(CommsSendResultDto now, int total) =>
        total <= 0 ? 1 : Math.Clamp((double)(total - now.Queued) / total, 0, 1);
    /// <summary>How far through, in words: "14 of 30 emails".</summary>
    public static string JobCount(int done, int total, CommsChannel channel) =>
        Math.Clamp(done, 0, total).ToString("N0", Words) + " of " + Count(total, Unit(channel, 1), Unit(channel, 2));
    /// <summary>What the next step is sending, as the queue names it - or null when it is not.</summary>
    public static string? JobStep(CommsSendResultDto now) => now.Waiting?.TrimEnd('.');
    /// <summary>What an Outlook step says while it is sending.</summary>
    public static string OutlookJobStep(string name) =>
        "Keep Raldalio open. Outlook is sending " + name + "'s copy";
    /// <summary>The end of an Outlook send, in its own words.</summary>
    public static string OutlookDoneTitle(string letterName, int sent) =>
        sent == 0 ? letterName + " not sent" : letterName + " sent through Outlook";
    /// <summary>The end of a server send, in its own words.</summary>
    public static string JobDoneTitle(string letterName, CommsSendResultDto end) =>
        end.Sent == 0 && end.Stopped > 0 ? letterName + " stopped" : letterName + " has gone";
    /// <summary>What Stop sending found: the copies taken out, and that they will not go.</summary>
    public static string StoppedLine(int stopped, CommsChannel channel) =>
        Count(stopped, Unit(channel, 1), Unit(channel, 2)) + " stopped. " + (stopped == 1 ? "It" : "They") + " will not go.";
    /// <summary>The left-hand card: Outlook sends the mail itself through the account the administrator signs in with.</summary>
    public static string OutlookLine(string? account) =>
        "They go one at a time from " + (account is { Length: > 0 } a ? a + " in your Outlook"
            : "your Outlook") + " and land in its Sent Items. Keep Raldalio open until it says they have all gone.";
    /// <summary>The account Outlook sends from: the signature's address; otherwise yours, then the first.</summary>
    public static string? OutlookAccount(IReadOnlyList<string> accounts, string? own, string? signatureEmail, string? organisationAddress)
    {
        // The organisation's shared address is passed over first, so a person's own account is
        // preferred.
        var everyone = accounts.Where(a => !Same(a, organisationAddress)).ToList();
        // Preference order is the signature's address, then the administrator's own, then the
        // first account left. When every account is the organisation's, the first account of all
        // is used. An empty list gives null.
        return everyone.FirstOrDefault(a => Same(a, signatureEmail))
            ?? everyone.FirstOrDefault(a => Same(a, own)) ?? everyone.FirstOrDefault() ?? accounts.FirstOrDefault();
    }
    /// <summary>What an Outlook test is called.</summary>
    public static string OutlookTestTitle(string personName) =>
        "A test of " + personName + "'s copy, to you";
    /// <summary>What the Outlook test card says while nothing is being set up.</summary>
    public static string OutlookTestLine(string? account) =>
        "It goes from " + (account is { Length: > 0 } a ? a + " in your Outlook" : "your Outlook") + " and lands in its Sent Items. Nothing is recorded in Sent.";
    /// <summary>What is said once an Outlook test has gone.</summary>
    public static string OutlookTestSentLine(string personName, string to, string? from) =>
        "A test copy of " + personName + "'s email went to you at " + to + " through your Outlook"
        + (from is { Length: > 0 } a ? ", from " + a + "." : ".");
    /// <summary>The line while copies are handed to Outlook: how far through.</summary>
    public static string OutlookProgress(int at, int of, string name) =>
        "Handing " + name + "'s copy to Outlook (" + at.ToString("N0", Words) + " of " + of.ToString("N0", Words)
        + "). Keep Raldalio open.";
    /// <summary>What a finished Outlook handover says: how many went, and what to do about the rest.</summary>
    public static string OutlookDone(int sent, int failed, int waiting, string? problem)
    {
        // The sent count is always reported, even when it is zero.
        var parts = new List<string> { "Outlook sent " + Count(sent, "email", "emails") + "." };
        // A problem is attached to the failure line when there are failures; otherwise it stands
        // on its own. Its trailing full stop is trimmed so that only one is written.
        if (failed > 0)
            parts.Add(Count(failed, "was", "were") + " not sent" + (problem is { Length: > 0 } p ? ": " + p.TrimEnd('.') : "") + ".");
        else if (problem is { Length: > 0 } p) parts.Add(p.TrimEnd('.') + ".");
        // Copies still waiting need a stop before a resend, or the same people could get them
        // twice.
        if (waiting > 0) parts.Add(Count(waiting, "copy is", "copies are")
            + " still waiting. Stop sending, then send those people again.");
        return string.Join(" ", parts);
    }
    /// <summary>
    /// An empty or null b is never the same, so a missing own or signature address matches no
    /// account. The comparison trims both sides and ignores case.
    /// </summary>
    internal static bool Same(string a, string? b) =>
        b is { Length: > 0 } && string.Equals(a.Trim(), b.Trim(), System.StringComparison.OrdinalIgnoreCase);
    /// <summary>Which one is showing, of how many.</summary>
    public static string Position(int index, int count) =>
        count == 0 ? "" : (index + 1).ToString("N0", Words) + " of " + count.ToString("N0", Words);
    /// <summary>The character and text count of a message.</summary>
    public static string TextLine(TextLength length) =>
        Count(length.Characters, "character", "characters") + " · " + Count(length.Texts, "text", "texts") + " each";
    /// <summary>The count while previewing, for the person shown.</summary>
    public static string CharLine(TextLength length, string? sampleName) =>
        Clean(sampleName) is not { } name ? TextLine(length)
        : $"{Count(length.Characters, "character", "characters")} for {name} · {Count(length.Texts, "text", "texts")} each";
    /// <summary>What one attachment weighs, in the words the room uses: KB until 1 MB, then MB.</summary>
    public static string Size(long bytes) =>
        bytes <= 1_048_576L ? Math.Max(1, (long)Math.Round(bytes / 1024.0)).ToString("N0", Words) + " KB"
            : (bytes / 1_048_576d).ToString("0.0", Words) + " MB";
    /// <summary>What the pill across the top of the attachments says: the limit, or what is used of it.</summary>
    public static string SizeLine(long bytes) =>
        bytes <= 0 ? "Up to 10 MB in each email" : Size(bytes) + " of 10 MB";
    /// <summary>Whether the attachments are over the 10 MB an email can carry.</summary>
    public static bool TooBig(long bytes) => bytes > 10_485_760L;
    /// <summary>Whether the file is one that can show in the email - the rest are delivered as attachments.</summary>
    public static bool IsPicture(string? contentType) =>
        contentType?.Trim().ToLowerInvariant() is "image/png" or "image/jpeg" or "image/jpg" or "image/gif" or "image/webp";
    /// <summary>What the Letters row says about what goes out with the message. Text is just its body - nothing extra to say.</summary>
    public static string Extras(CommsLetterDto letter)
    {
        // A text carries no letterhead, signature or files, so it is always Plain whatever those
        // flags say.
        if (letter.Channel == CommsChannel.Sms) return "Plain";
        // Extras are listed in a fixed order: letterhead, signature, files.
        var extras = new List<string>();
        if (letter.Letterhead) extras.Add("Letterhead");
        if (letter.Signature) extras.Add("Signature");
        // Only the number of attachments is shown, not their size.
        if (letter.Attachments.Count > 0) extras.Add(Count(letter.Attachments.Count, "file", "files"));
        // An email with none of the extras reads the same as a text.
        return extras.Count == 0 ? "Plain" : string.Join(" · ", extras);
    }
    /// <summary>What the Sent column says: how many times it has been used.</summary>
    public static string Used(int uses) => uses > 0 ? Count(uses, "time", "times") : "Not yet";
    /// <summary>Whether it is this administrator's to change and to remove.</summary>
    public static bool Own(CommsLetterDto letter) =>
        letter.Owner is null || letter.IsMine;
    /// <summary>What removing it means, and who else it goes for.</summary>
    public static string RemoveQuestion(CommsLetterDto letter) =>
        $"Remove {letter.Name}? It goes from Letters and Mail merge"
        + $"{(letter.IsShared ? " for everyone, not only you" : "")}. "
        + "Sent keeps what went with it.";
    /// <summary>Whose a letter is, as written in Mail merge and Letters.</summary>
    public static string Whose(CommsLetterDto letter) =>
        letter.Owner is null ? WhoAll
        : letter.IsMine ? "Yours" + (letter.IsShared ? " · shared" : " · only you")
        : "Shared by " + letter.Owner;
    /// <summary>The line under the name while editing, saying what a change to it will do.</summary>
    public static string OwnLine(CommsLetterDto? letter, bool shared)
    {
        // A letter with no owner, or one that is the administrator's own, takes the plain shared
        // or private line below.
        if (letter is not null && !Own(letter))
        {
            // The owner's first word, for the second mention: "Ann Lee" gives "Ann". A name of
            // spaces only falls back to the whole owner.
            var first = letter.Owner!.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? letter.Owner;
            return letter.Owner + "'s letter, shared with everyone. "
                + "Your changes save as your own copy, and " + first + "'s stays as it is.";
        }
        // Shared letters can be picked by everyone, but only their owner can change them.
        return shared ? "Everyone can pick it in Mail merge. Only you can change it."
            : "Only you can see it or send it.";
    }
    /// <summary>Save: your own copy when it is someone else's letter you are changing.</summary>
    public static string SaveWord(bool own) => own ? "Save" : "Save as my copy";
    /// <summary>Save, with the way back to Mail merge.</summary>
    public static string SaveBackWord(bool own) =>
        own ? "Save and back to Mail merge" : "Save my copy and back to Mail merge";
    /// <summary>How many saved letters there are.</summary>
    public static string SavedCount(int letters) => letters.ToString("N0", Words);
    /// <summary>What to call them, one or many.</summary>
    public static string SavedLabel(int letters) => letters == 1 ? "saved letter" : "saved letters";
    /// <summary>
    /// Whether there is enough to make a new letter from: a name, a message, and a subject
    /// unless it is a text.
    /// </summary>
    public static bool CanSave(string? name, string? subject, string? body, CommsChannel channel) =>
        Clean(name) is not null && Clean(body) is not null
        && (channel == CommsChannel.Sms || Clean(subject) is not null);
    /// <summary>What a new message starts with before it is written: greeting in the first name.</summary>
    public static string NewBody => $"Kia ora {MergeFields.Token("first")},\n\n";
    /// <summary>The sample's name, with what kind of person they are.</summary>
    public static string SampleLabel(CommsPersonDto person) =>
        person.Name + " (" + KindWord(person.Kind).ToLower(Words) + ")";
    /// <summary>
    /// Whose letter to preview until the administrator says: the first client, since clients
    /// are most of a mail merge - or the first person, when there are none.
    /// </summary>
    public static CommsPersonDto? PreviewPerson(IReadOnlyList<CommsPersonDto> people) =>
        people.FirstOrDefault(p => p.Kind == CommsRecipientKind.Client) ?? people.FirstOrDefault();
    /// <summary>
    /// The people to preview: the first one chosen above, then the rest in order, up to
    /// <paramref name="count"/>.
    /// </summary>
    public static List<CommsPersonDto> PreviewChoices(IReadOnlyList<CommsPersonDto> people, int count)
    {
        // The first client leads, and the rest follow in their own order without repeating it.
        var first = PreviewPerson(people);
        // An empty list gives no choices. ReferenceEquals keeps a second person with equal data
        // from being dropped as the lead.
        return first is null ? []
            : people.Where(p => !ReferenceEquals(p, first)).Prepend(first).Take(count).ToList();
    }
    /// <summary>What to ask for, in the vocabulary the message is written in.</summary>
    public static IReadOnlyList<string> AdjustShortcuts(CommsChannel channel) =>
        channel == CommsChannel.Sms
            ? ["Shorter", "Warmer", "More formal", "Plainer English"]
            : ["Shorter", "Warmer", "More formal", "Plainer English", "Add headings", "Bold the key dates"];
    /// <summary>What a Draft or Adjust panel is asked about.</summary>
    public static string AssistTitle(CommsAssistMode mode) =>
        mode == CommsAssistMode.Draft ? "Draft with Raldalio" : "Adjust with Raldalio";
    /// <summary>What it says while it works.</summary>
    public static string AssistBusy(CommsAssistMode mode) =>
        mode == CommsAssistMode.Draft ? "Raldalio is writing the letter…" : "Raldalio is rewriting the letter…";

    /// <summary>What the line above Use it says it will do.</summary>
    public static string AssistUseLine(bool subject) => !subject
        ? "Use it replaces the message. Undo puts it back."
        : "Use it replaces the subject and the message. Undo puts them back.";
    /// <summary>What the line above a draft says the writing is, once there is one.</summary>
    public static string? AssistShownAs(string? person, bool fields) =>
        person is { Length: > 0 }
            ? fields ? "As " + person + " would get it. The marked words are filled in for each person."
                : "As " + person + " would get it."
            : fields ? "The marked words are filled in for each person." : null;
    /// <summary>
    /// The message with a shortcut's instruction switched on or off, on its own line - removed
    /// when there, added at the end when not.
    /// Shortcuts tell Raldalio how to adjust the message: "Shorter" is that instruction.
    /// </summary>
    public static string ToggleShortcut(string asked, string shortcut)
    {
        // Line endings are made uniform before splitting, so a CRLF message matches line by line.
        var lines = asked.Replace("\r\n", "\n").Split('\n').ToList();
        // A line that already holds the shortcut is taken out, in any case and with any spacing,
        // and every copy of it goes too. The result is trimmed.
        if (lines.RemoveAll(l => IsShortcutLine(l, shortcut)) > 0)
            return string.Join("\n", lines).Trim();
        // Trailing blank lines are dropped so that the shortcut goes on the line straight after
        // the text.
        var kept = asked.TrimEnd();
        // An empty message becomes the shortcut alone, with no leading newline.
        return kept.Length == 0 ? shortcut : kept + "\n" + shortcut;
    }
    /// <summary>Whether the message already asks for a shortcut - to light its button.</summary>
    public static bool HasShortcut(string asked, string shortcut) =>
        asked.Replace("\r\n", "\n").Split('\n').Any(l => IsShortcutLine(l, shortcut));
    /// <summary>
    /// Only a whole line counts, ignoring case, so "Shorter please" does not light the Shorter
    /// button.
    /// </summary>
    static bool IsShortcutLine(string line, string shortcut) =>
        string.Equals(line.Trim(), shortcut, StringComparison.OrdinalIgnoreCase);
    /// <summary>The letterhead layouts to choose from, each with a title and a hint.</summary>
    public static readonly IReadOnlyList<(LetterheadLayout Layout, string Title, string Hint)> Layouts =
    [
        (LetterheadLayout.Slip, "Logo left", "Details on the right"),
        (LetterheadLayout.Centred, "Centred", "Logo above one line of details"),
        (LetterheadLayout.BarTitle, "Colour band", "Name on a band of colour"),
    ];

    /// <summary>The letterhead's details as lines: the address, then the contact details.</summary>
    public static string? Details(CommsLetterheadDto head) =>
        string.Join("\n", new[] { Clean(head.Address), ContactBits(head) is { Length: > 0 } c
            ? string.Join("\n", c) : null }.Where(s => s is not null));
    /// <summary>The letterhead's details on one line.</summary>
    public static string? DetailsLine(CommsLetterheadDto head) =>
        string.Join(" · ", new[] { Clean(head.Address)?.Replace("\r\n", "\n").Replace("\n", " · ") }
            .Concat(ContactBits(head)).Where(s => s is not null));
    /// <summary>The phone, email and website that are filled in.</summary>
    static string[] ContactBits(CommsLetterheadDto head) =>
        new[] { Clean(head.Phone), Clean(head.Email), Clean(head.Website) }.Where(s => s is not null)
            .Select(s => s!).ToArray();
    /// <summary>The signature's phone and email, on one line.</summary>
    public static string SignatureContact(CommsSignatureDto sig) =>
        string.Join(" · ", new[] { Clean(sig.Phone), Clean(sig.Email) }.Where(s => s is not null));
    /// <summary>
    /// Whitespace-only counts as missing, and every optional field is read through this one rule.
    /// </summary>
    static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
