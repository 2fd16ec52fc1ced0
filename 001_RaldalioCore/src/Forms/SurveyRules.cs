using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Raldalio.Core.Comms;

namespace Raldalio.Core.Forms;

/// <summary>
/// The rules of the survey, in one place, so the designer and the respondent agree on them.
/// 
/// A survey sent to people's To do list knows who has answered and reminds the rest.
/// A link has nobody yet, only a code: anyone who has it can answer, and its answers
/// are anonymous.
/// </summary>
public static class SurveyRules
{
    /// <summary>Due in one day is the least a survey can give.</summary>
    public const int MinDueDays = 1;

    /// <summary>
    /// DueDays is clamped to between MinDueDays and MaxDueDays.
    /// </summary>
    public const int MaxDueDays = 60;

    /// <summary>
    /// Least is clamped to this band. With anonymous or choosable privacy, answers stay hidden
    /// until this many people have answered.
    /// </summary>
    public const int MinLeast = 2;

    public const int MaxLeast = 50;

    /// <summary>
    /// The upper bound for a written answer.
    /// </summary>
    public const int MaxTextLength = 2000;

    /// <summary>
    /// A plain count used on screens.
    /// </summary>
    public const int TextsShown = 6;

    /// <summary>
    /// The largest number of answers a link survey takes, the point at which LinkFullLine is shown.
    /// </summary>
    public const int MaxLinkAnswers = 2000;

    /// <summary>
    /// A scope word kept as one constant, so every screen names link sends alike.
    /// </summary>
    public const string LinkScope = "By link";

    /// <summary>The letters a link code is made of: 0, 1, I, L and O are left out because they are easily confused.</summary>
    public const string CodeLetters = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";

    /// <summary>
    /// This states the link's anonymity, which PrivacyOf enforces by recording a link send as
    /// Anonymous.
    /// </summary>
    public const string LinkNote = "One link for the whole send. You pass it on by email or text through Comms, and anyone who has it can answer, without a login. Answers by link are anonymous.";

    /// <summary>What a survey tells the respondent when their answers go in, word for word.</summary>
    public const string LinkDoneLine = "Your answers have been sent. They are anonymous.";

    /// <summary>
    /// Shown on a link whose survey is closed or past due.
    /// </summary>
    public const string LinkClosedLine = "This survey has closed, so it takes no more answers.";

    /// <summary>
    /// Shown when a typed code does not lead to a survey.
    /// </summary>
    public const string LinkGoneLine = "Check it was copied whole, or ask whoever sent it.";

    /// <summary>What a survey says when its answers are as many as it takes.</summary>
    public const string LinkFullLine = "This survey has had as many answers as it takes.";

    /// <summary>SV-000, with at least three digits.</summary>
    public static string Reference(int number) => $"SV-{number:000}";

    /// <summary>Survey is a start, so everything that asks "is this a survey" agrees.</summary>
    public static bool IsSurvey(FormDefinitionBody body) => body.Settings.Start == FormStart.Survey;

    /// <summary>A form keeps the kind it was made with, across a save.</summary>
    public static FormDefinitionBody KeepKind(FormDefinitionBody stored, FormDefinitionBody next)
        => stored is null || IsSurvey(stored) == IsSurvey(next) ? next
                                                                : next with { Settings = next.Settings with { Start = stored.Settings.Start } };

    /// <summary>Kinds a survey can ask for: written answers, a choice, and Yes or No.</summary>
    public static bool Asks(FormFieldKind kind) => kind is FormFieldKind.ShortText or FormFieldKind.LongText
                                                       or FormFieldKind.OneChoice or FormFieldKind.YesNo;

    /// <summary>A written answer.</summary>
    public static bool IsText(FormFieldKind kind) => kind is FormFieldKind.ShortText or FormFieldKind.LongText;

    /// <summary>The questions a survey asks, in the order it asks them, switched-off fields left out.</summary>
    public static IReadOnlyList<FormFieldDef> Questions(FormDefinitionBody body)
        => body.AllFields().Where(f => !f.Off && Asks(f.Kind)).ToList();

    /// <summary>
    /// The questions that are asked, given the answers so far.
    /// 
    /// A question with no condition is asked; one whose condition rests on a question
    /// its respondent has not answered may or may not be, so it is Maybe, unless the
    /// answers are final, when it is not asked; one whose condition they have answered
    /// is asked only if their answer says it.
    /// </summary>
    public static List<T> Asked<T>(IEnumerable<T> questions, Func<T, string> key, Func<T, FormCondition> when,
                                   IReadOnlyDictionary<string, string> answers, bool final = false)
    {
        // This holds every question in the list whose result is not No, in the order given.
        var visible = new List<T>();
        // Keyed by each question's key. A repeated key overwrites the earlier result for
        // conditions that come after it.
        var state = new Dictionary<string, Ask>();

        foreach (T q in questions)
        {
            // Each question is weighed against the questions before it only, so the order of
            // questions decides what a condition can point at.
            Ask ask = AskOf(when(q), state, answers, final);
            // Recorded even when No, so a later question conditioned on this one is also left out
            // rather than treated as unknown.
            state[key(q)] = ask;
            if (ask != Ask.No)
            {
                visible.Add(q);
            }
        }

        // Both Yes and Maybe questions are returned, so a respondent is shown a question that
        // might still apply.
        return visible;
    }

    /// <summary>
    /// How a condition chain ties, with a null condition Yes. The chain is &amp;&amp;,
    /// so the first No stops it.
    /// </summary>
    private static Ask AskOf(FormCondition? c, Dictionary<string, Ask> state, IReadOnlyDictionary<string, string> answers, bool final)
    {
        // Reaching a null And also ends the chain as Yes.
        if (c is null)
        {
            return Ask.Yes;
        }

        // The rest of the chain is weighed first, so a No further along returns before this link's
        // field is looked up.
        Ask then = c.And is null ? Ask.Yes : AskOf(c.And, state, answers, final);
        if (then == Ask.No)
        {
            return Ask.No;
        }
        // state only holds questions met earlier in the list, so a condition on a later or unknown
        // question, or on one that is not asked, makes this question not asked.
        if (!state.TryGetValue(c.Field, out Ask towards) || towards == Ask.No)
        {
            return Ask.No;
        }

        // No answer yet is Maybe while answering, since it may still come; once the answers are
        // final a missing one counts as No. A blank answer is always No, even for a condition that
        // takes any answer.
        Ask taken = !answers.TryGetValue(c.Field, out string? give) ? (final ? Ask.No : Ask.Maybe)
                  : string.IsNullOrWhiteSpace(give)                  ? Ask.No
                  : ((c.Any ? !string.IsNullOrWhiteSpace(give) : c.Values.Contains(give)) ? Ask.Yes : Ask.No);
        // Returns here before looking at Maybe states, so a definite No from the answer always
        // wins.
        if (taken == Ask.No)
        {
            return Ask.No;
        }

        // Any Maybe in the chain, in its target question or in its answer keeps the result Maybe.
        // Only all-Yes gives Yes.
        return then == Ask.Maybe || taken == Ask.Maybe || towards == Ask.Maybe ? Ask.Maybe : Ask.Yes;
    }

    /// <summary>The questions a finished answer asked of its respondent.</summary>
    public static List<FormFieldDef> Asked(FormDefinitionBody body, IReadOnlyDictionary<string, string> answers)
        => Asked(Questions(body), q => q.Key, q => q.When, answers, final: true);

    /// <summary>Whether any question the survey asks has a condition.</summary>
    public static bool Branches(FormDefinitionBody body) => Questions(body).Any(q => q.When is not null);

    /// <summary>
    /// How many questions a survey asks: a branching survey can ask fewer of one person,
    /// so its count is an upper bound.
    /// </summary>
    public static string SizeLine(int questions, bool branches)
        => branches && questions > 1 ? "Up to " + SizeLine(questions) : SizeLine(questions);

    /// <summary>
    /// The choices a question offers on screen. A Yes or No question is given its two.
    /// </summary>
    public static IReadOnlyList<FormOptionDef> Options(FormFieldDef f)
        => f.Kind != FormFieldKind.YesNo ? f.Options : [new FormOptionDef("yes", "Yes"), new FormOptionDef("no", "No")];

    /// <summary>Holds a survey's settings inside their allowed band.</summary>
    public static FormSurveyDef Clean(FormSurveyDef survey)
    {
        // A null survey is replaced with defaults, which are then clamped like any other.
        FormSurveyDef s = survey ?? new();
        // Due is clamped first because the reminder's bound rests on it.
        int due = Math.Clamp(s.DueDays, MinDueDays, MaxDueDays);
        return s with
        {
            DueDays    = due,
            ReminderDays = Math.Clamp(s.ReminderDays, 0, due - 1),
            Least        = Math.Clamp(s.Least, MinLeast, MaxLeast)
        };
    }

    /// <summary>
    /// What is wrong with a form as a survey: a question kind that cannot be asked,
    /// and a choice that takes its options from a list.
    /// </summary>
    public static IEnumerable<string> Problems(FormDefinitionBody next)
    {
        // A form that is not a survey has no survey problems, so nothing is reported.
        if (!IsSurvey(next))
        {
            yield break;
        }

        foreach (FormFieldDef f in next.AllFields().Where(f => !f.Off && !Asks(f.Kind)))
        {
            yield return $"{Named(f)} cannot be asked in a survey. A survey asks choices, Yes or No, and written answers.";
        }
        // A choice that takes its options from a list is refused even though OneChoice is a kind a
        // survey asks.
        foreach (FormFieldDef f in next.AllFields().Where(f => !f.Off && f.Kind == FormFieldKind.OneChoice && f.OptionsList is not null))
        {
            yield return $"{Named(f)} takes its choices from a list. A survey question needs its own choices.";
        }
    }

    /// <summary>
    /// A blank label is named generically so the message still reads as a sentence.
    /// </summary>
    private static string Named(FormFieldDef f) => string.IsNullOrWhiteSpace(f.Label) ? "A question" : f.Label.Trim();

    /// <summary>The message naming who asked: the person being asked is owed that at the top.</summary>
    public static string FromLine(string tenant) => $"A short survey from {tenant}";

    /// <summary>How much a survey asks of its respondent, so they can choose to start it.</summary>
    public static string SizeLine(int questions) => $"{Count(questions, "question", "questions")}. It takes about {Count(Math.Max(1, (questions + 1) / 2), "minute", "minutes")}.";

    /// <summary>What the respondent is told about whether their name goes with their answers.</summary>
    public static (string Heading, string Line) PrivacyNotice(SurveyPrivacy privacy, string tenant) => privacy switch
    {
        SurveyPrivacy.Named  => ("Your name goes with your answers", $"{tenant} will know these answers are from you."),
        SurveyPrivacy.Choose => ("You choose if we know it's you",   "At the end you can give your name, or keep your answers anonymous."),
        _                    => ("Your answers are anonymous",       "Nobody can see which answers are yours.")
    };

    /// <summary>
    /// Index is zero-based, so 0 of 5 reads "Question 1 of 5".
    /// </summary>
    public static string StepLine(int index, int count) => $"Question {index + 1} of {count}";

    /// <summary>
    /// The button on a step, which says what a click means: answered, or skipped.
    /// An empty written answer is skipped; the last step sends, unless the person
    /// still has to choose whether to give their name.
    /// </summary>
    public static string NextLabel(bool isText, bool empty, bool last, SurveyPrivacy privacy) => (isText && empty) switch
    {
        false when last => privacy == SurveyPrivacy.Choose ? "Next" : "Send my answers",
        false           => "Next",
        true  when last && privacy != SurveyPrivacy.Choose => "Skip and send",
        _               => "Skip"
    };

    /// <summary>What the respondent is told once their answers are recorded.</summary>
    public static string DoneLine(bool anonymous) => anonymous
        ? LinkDoneLine
        : "Your answers have been sent with your name.";

    /// <summary>What somebody is told when the survey is left for later: the list is how they get back to it.</summary>
    public static string LaterLine(DateTime dueOn) => $"The survey is in your To do list. You can do it any time before {dueOn.ToString("dddd d MMMM", CultureInfo.InvariantCulture)}.";

    /// <summary>
    /// Whether an answer carries its respondent's name. A named survey always does; a
    /// choosable one does only when the respondent asked it to.
    /// </summary>
    public static bool Named(SurveyPrivacy privacy, bool? gaveName) => privacy == SurveyPrivacy.Named || privacy == SurveyPrivacy.Choose && gaveName == true;

    /// <summary>What a design asks for, in the words the respondent's screen gives it.</summary>
    public static string PrivacyWord(SurveyPrivacy privacy) => privacy switch
    {
        SurveyPrivacy.Named  => "Named",
        SurveyPrivacy.Choose => "The person chooses",
        _                    => "Anonymous"
    };

    /// <summary>One line under a design choice, saying what it means for the answers.</summary>
    public static string PrivacyNote(SurveyPrivacy privacy) => privacy switch
    {
        SurveyPrivacy.Named  => "Each answer carries the person's name.",
        SurveyPrivacy.Choose => "The last step asks each person whether to give their name. Answers without one are anonymous.",
        _                    => "No answer carries a name. Nobody can see which answers are whose."
    };

    /// <summary>
    /// Any audience other than Staff is called Clients.
    /// </summary>
    public static string AudienceWord(SurveyAudience to) => to == SurveyAudience.Staff ? "Staff" : "Clients";

    /// <summary>
    /// Staff is its own plural, so 2 gives "staff", not "staffs".
    /// </summary>
    public static string Noun(SurveyAudience to, int n) => to == SurveyAudience.Staff ? (n == 1 ? "staff member" : "staff") : (n == 1 ? "client" : "clients");

    /// <summary>Open until it is closed or its due date has passed.</summary>
    public static bool IsOpen(DateTime? closedAt, DateTime dueOn, DateTime today) => closedAt is null && today.Date <= dueOn.Date;

    /// <summary>When to remind: a number of days before it is due, and none if asked for zero or if that day is not after the send.</summary>
    public static DateTime? RemindOn(DateTime sentOn, DateTime dueOn, int reminderDays)
    {
        if (reminderDays <= 0)
        {
            return null;
        }
        // Only dates are compared, so the time of day at sending does not move the reminder.
        DateTime remindOn = dueOn.Date.AddDays(-reminderDays);
        // A reminder on or before the send day is dropped. For example, sent the 3rd, due the 10th
        // and 7 days before gives the 3rd, which is no reminder. With 6 days it gives the 4th.
        return remindOn > sentOn.Date ? remindOn : null;
    }

    /// <summary>
    /// Whether somebody is asked about a survey they have not answered: when they never
    /// put it off, when its reminder day has come since they put it off, or when a
    /// reminder was sent after they put it off.
    /// </summary>
    public static bool Pops(DateTime? notNowAt, DateTime? remindOn, DateTime? remindedAt, DateTime today)
        => notNowAt is not { } hidden
            || remindOn is { } on && today.Date >= on && hidden.Date < on
            || remindedAt is { } reminded && reminded > hidden;

    /// <summary>
    /// Whether the answers so far may be read: always for a named survey, otherwise only
    /// once enough people have answered that nobody's answers can be picked out.
    /// </summary>
    public static bool Readable(SurveyPrivacy privacy, int answered, int least) => privacy == SurveyPrivacy.Named || answered >= least;

    /// <summary>
    /// The count uses N0, so 1200 shows with the current culture's group separator.
    /// </summary>
    public static string HiddenHead(int answered) => $"{answered:N0} {(answered == 1 ? "person has" : "people have")} answered";

    /// <summary>
    /// The number shown is the survey's cleaned Least.
    /// </summary>
    public static string HiddenLine(int least) => $"Answers can be read once {least} people have answered, so nobody's answers can be picked out.";

    /// <summary>A part of a whole as a percentage, rounded half away from zero, and 0 where there is no whole.</summary>
    public static int Percent(int part, int whole)
        => whole > 0 ? (int)Math.Round(part * 100.0 / whole, MidpointRounding.AwayFromZero) : 0;

    /// <summary>
    /// Percent rounds half up. For example, 1 of 8 is 12.5, which shows as 13%.
    /// </summary>
    public static string AnsweredLine(int answered, int sentTo) => $"{answered:N0} of {sentTo:N0} · {Percent(answered, sentTo)}%";

    public static string Day(DateTime d) => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>One line of what a survey is, who sent it and when, and when it is due or closed.</summary>
    public static string MetaLine(string reference, SurveyAudience to, string scope, DateTime sentAt, string by, bool open, DateTime dueOn, DateTime? closedAt)
        => string.Join(" · ", reference,
                              $"{AudienceWord(to)} · {scope}",
                              $"sent {Day(sentAt)} by {by}",
                              open ? $"due {Day(dueOn)}" : $"closed {Day(closedAt is { } closed && closed.Date < dueOn.Date ? closed : dueOn)}");

    /// <summary>
    /// A count of 1 still reads "Remind the 1 who have not answered".
    /// </summary>
    public static string RemindLabel(int notYet) => $"Remind the {notYet:N0} who have not answered";

    /// <summary>What the reminder will do, said under the button.</summary>
    public static string RemindLine(int reminderDays) => reminderDays > 0
        ? $"Anyone who has not answered gets a reminder {Count(reminderDays, "day", "days")} before."
        : "No reminder goes. It waits in each person's To do list until it closes.";

    /// <summary>The link, with the code after the # of the address.</summary>
    public static string LinkUrl(string pageBase, string organisation, string token)
        => $"{pageBase.TrimEnd('/')}/s/{organisation}#{token}";

    /// <summary>A fresh code. <see cref="RandomNumberGenerator.GetInt32(int)"/> is uniform, where a modulus of GetBytes would favour some letters over others.</summary>
    public static string NewLinkCode()
    {
        // Twelve characters from the 31 in CodeLetters, shown as three groups of four.
        var letters = new char[12];
        for (int i = 0; i < letters.Length; i++)
        {
            letters[i] = CodeLetters[RandomNumberGenerator.GetInt32(CodeLetters.Length)];
        }

        string s = new(letters);
        // s[..4], s[4..8] and s[8..] give the three groups, for example ABCD-EFGH-JKMN.
        return $"{s[..4]}-{s[4..8]}-{s[8..]}";
    }

    /// <summary>
    /// What somebody typed, reduced to the 12 characters a code is made of, or null
    /// if there are not 12, or there is another character among them.
    /// 
    /// Reading it this way is how a dash in the middle is tolerated without being
    /// required, and how a letter left out of the set is refused rather than guessed at.
    /// </summary>
    public static string? LinkCodeKey(string token)
    {
        // Dashes go wherever they are, and case is ignored. A 0, 1, I, L or O is not in
        // CodeLetters, so a code containing one is refused.
        string key = token.Replace("-", "").Trim().ToUpperInvariant();
        // Length is checked after dashes and outer spaces are removed, so "ABCD-EFGH-JKMN" and
        // "abcdefghjkmn" both give the same key.
        return key.Length == 12 && key.All(CodeLetters.Contains) ? key : null;
    }

    /// <summary>
    /// Whether a name can stand in a link's address: letters, digits and dashes only,
    /// at most 63 of them.
    /// </summary>
    public static bool IsShortName(string? s) => !string.IsNullOrWhiteSpace(s) && s.Trim().Length <= 63
                                                 && s.Trim().ToLowerInvariant().All(ch => ch is (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-');

    /// <summary>The organisation's own subdomain where it can stand in an address, and its id as 32 hex digits where it cannot.</summary>
    public static string LinkOrganisation(string? subdomain, Guid tenantId)
        => IsShortName(subdomain) ? subdomain!.Trim().ToLowerInvariant() : tenantId.ToString("N");

    /// <summary>How a survey is sent, in the words its page and its To do line both give it.</summary>
    public static string ChannelWord(SurveyChannel channel) => channel == SurveyChannel.Link ? "By a link" : "In their To do list";

    /// <summary>Why a send by link is refused, or null: a link connects no answer to a person.</summary>
    public static string? LinkRefusal(SurveyPrivacy designPrivacy)
        => designPrivacy == SurveyPrivacy.Named
            ? "This survey's answers carry names, and a link cannot say who answered. Send it to people's To do list instead."
            : null;

    /// <summary>
    /// The privacy a send records, which is not always the design's: a link's
    /// answers carry no name, so they are anonymous.
    /// </summary>
    public static SurveyPrivacy PrivacyOf(SurveyChannel channel, SurveyPrivacy design)
        => channel == SurveyChannel.Link ? SurveyPrivacy.Anonymous : design;

    /// <summary>
    /// How many have answered, in the words the state line uses. A link survey has no
    /// list, so the number stands alone rather than as "of N · P%".
    /// </summary>
    public static string AnsweredLine(SurveyChannel channel, int answered, int sentTo)
        => channel == SurveyChannel.Link ? $"{answered:N0}" : AnsweredLine(answered, sentTo);

    /// <summary>What the state line says while a link survey is open: the date is still what it stops on.</summary>
    public static string OpenUntilLine(DateTime dueOn) => $"Open until {dueOn.ToString("dddd d MMMM", CultureInfo.InvariantCulture)}.";

    /// <summary>A letter's name, as the library lists it.</summary>
    public static string LetterName(string title) => $"{title} survey link";

    /// <summary>A letter's subject, which gives the respondent the title of what they are answering.</summary>
    public static string LetterSubject(string title) => $"{title}: a short survey";

    /// <summary>
    /// The body of the invitation: what it asks, how long it takes, that answers are
    /// anonymous, a button and the address itself, and until when it is open.
    /// </summary>
    public static string LetterBody(string link, int questions, DateTime dueOn)
        => "Hi [[first]],\n\n"
         + "We would like to hear what you think. Our short survey has " + Count(questions, "question", "questions")
         + " and takes about " + Count(Math.Max(1, (questions + 1) / 2), "minute", "minutes") + ". Your answers are anonymous.\n\n"
         + LetterMarkup.ButtonLine("Start the survey", link) + "\n\n"
         + "Or copy this address into your browser:\n" + link + "\n\n"
         + "It is open until " + dueOn.ToString("dddd d MMMM", CultureInfo.InvariantCulture) + ".\n\n"
         + "Thank you.";

    /// <summary>
    /// Only exactly 1 takes the singular, so 0 reads "0 questions".
    /// </summary>
    private static string Count(int n, string one, string many) => $"{n:N0} {(n == 1 ? one : many)}";

    /// <summary>
    /// No is first, so it is the enum's default value.
    /// </summary>
    private enum Ask
    {
        No,
        Yes,
        Maybe
    }
}
