namespace Raldalio.Application.Help
{
    /// <summary>
    /// The fixed numbers a Help question is held to: how many can be asked in one sitting, how long a question can
    /// be, and the words a person can say a question was not answered with.
    /// </summary>
    public static class HelpAskLimits
    {
        /// <summary>How many questions can be asked in one exchange.</summary>
        public const int MaxQuestions = 10;

        /// <summary>How long the question itself can be, in characters, ahead of what is added around it.</summary>
        public const int QuestionMaxLength = 1000;

        /// <summary>The longest answer the contract holds a response to, matching what the assistant is asked for.</summary>
        public const int AnswerMaxLength = 3000;

        /// <summary>
        /// How long an exchange can lie idle after the last thing said in it before the next question begins a new one.
        /// </summary>
        public static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(30);

        /// <summary>How much of the earlier conversation can be put back to the model with a new turn.
        /// The record keeps all of it; only the number of tokens sent is held down.</summary>
        public const int EarlierShown = 30;

        /// <summary>
        /// The words a person can say a question was not answered with, from which the reason is chosen rather
        /// than typed: the words of a menu give something that can be counted, where finding out what was wrong
        /// with an answer from what somebody typed is guesswork.
        /// </summary>
        /// <remarks>
        /// Held here, in the Application layer, so that the list is the same everywhere it is offered rather than a
        /// copy of it in each place that shows one.
        /// </remarks>
        public static readonly IReadOnlyList<string> NotHelpedWhy =
        [
            "It was hard to follow",
            "It was wrong",
            "It did not answer my question"
        ];
    }

    /// <summary>
    /// What someone's helper is sent when they say something in the Help box: that plus where in App they said it,
    /// so the help given is for that screen.
    /// </summary>
    public sealed class AskHelpRequest
    {
        /// <summary>The exchange this question continues, or <c>null</c> on the first thing said since the Box was
        /// open or was last left long enough to forget what was being worked on.</summary>
        public int? ConversationId { get; set; }

        /// <summary>The address within App the Box was open on.</summary>
        public string? Screen { get; set; }

        /// <summary>The tab of that screen that was showing, where it has tabs.</summary>
        public string? Tab { get; set; }

        /// <summary>Which of the products that share the guide it was open in, so help goes towards the product
        /// being used.</summary>
        public string? Product { get; set; }

        /// <summary>The labels of the controls that were on screen when the question was asked, so an answer can be
        /// aimed at what is actually there.</summary>
        public List<string>? Reach { get; set; }

        /// <summary>Whether the person was looking at their own record when they asked.</summary>
        public bool OwnRecord { get; set; }

        /// <summary>The product build the question was asked in.</summary>
        public string? AppVersion { get; set; }

        /// <summary>What they asked.</summary>
        public string Question { get; set; } = string.Empty;
    }

    /// <summary>The answer to a question, and where the exchange now stands.</summary>
    public sealed class AskHelpAnswer
    {
        /// <summary>The exchange the question was asked under.</summary>
        public int ConversationId { get; set; }

        /// <summary>The turn that was added.</summary>
        public HelpTurnDto Turn { get; set; } = new();

        /// <summary>True where the exchange was started again.</summary>
        public bool StartedAgain { get; set; }

        /// <summary>True where the exchange has reached its limit.</summary>
        public bool Full { get; set; }
    }

    /// <summary>One question and the answer given to it.</summary>
    public sealed class HelpTurnDto
    {
        /// <summary>What was asked.</summary>
        public string Question { get; set; } = string.Empty;

        /// <summary>When it was asked.</summary>
        public DateTime AskedAt { get; set; }

        /// <summary>False where no reply was had.</summary>
        public bool Answered { get; set; }

        /// <summary>What was said back.</summary>
        public string Answer { get; set; } = string.Empty;

        /// <summary>Which cards were given, where the model was asked for some and gave them.</summary>
        public List<string> Guides { get; set; } = [];

        /// <summary>Whether the person who asked thought the answer was enough, where they said (null where they
        /// have not).</summary>
        public bool? Helped { get; set; }

        /// <summary>Why the answer was not enough, where a reason was chosen.</summary>
        public string? HelpedWhy { get; set; }
    }

    /// <summary>
    /// One exchange, with the turns given in it so far.
    /// </summary>
    public sealed class HelpConversationDto
    {
        /// <summary>The exchange's identity, kept by the page so that a further question is given back to it.</summary>
        public int Id { get; set; }

        /// <summary>The address within App the exchange was begun on.</summary>
        public string? Screen { get; set; }

        /// <summary>When the exchange was begun.</summary>
        public DateTime StartedAt { get; set; }

        /// <summary>When its last answer was given.</summary>
        public DateTime LastAt { get; set; }

        /// <summary>Whether the exchange is still open.</summary>
        public bool Open { get; set; }

        /// <summary>The turns so far, in the order asked, each with the answer given to it.</summary>
        public List<HelpTurnDto> Turns { get; set; } = [];
    }

    /// <summary>Rating one answer.</summary>
    public sealed class RateHelpRequest
    {
        /// <summary>The turn being rated.</summary>
        public int Turn { get; set; }

        /// <summary>Whether the answer was enough.</summary>
        public bool Helped { get; set; }

        /// <summary>Why it was not, where it was not (chosen from <see cref="HelpAskLimits.NotHelpedWhy"/>).</summary>
        public string? Why { get; set; }
    }

    /// <summary>
    /// A guide to one task in the product: a card the Help box can show, and where it has steps, a walk through it.
    /// </summary>
    /// <param name="Id">A stable name the model can be told to give back, where the words of a guide need not be.</param>
    /// <param name="Title">What the card that shows the guide is called.</param>
    /// <param name="Summary">One sentence, shown under the title. Markdown.</param>
    /// <param name="Centre">Which hub the guide belongs to, where it is of one.</param>
    /// <param name="Tabs">The tabs the guide is on; empty where it is on a screen that has none of its own.</param>
    /// <param name="Order">Where the guide comes among others.</param>
    /// <param name="Needs">What has to be true of a product for the guide to be shown at all: every product
    /// by default.</param>
    public sealed record HelpGuide(string Id, string Title, string Summary, string Centre, IReadOnlyList<string> Tabs, int Order = 0, IReadOnlyList<string>? Needs = null)
    {
        /// <summary>What has to be true of a product for the guide to be shown; empty where it is every product.</summary>
        public IReadOnlyList<string> Needs { get; init; } = Needs ?? Array.Empty<string>();

        /// <summary>What the guide is about, in the words a person would ask it in.</summary>
        public IReadOnlyList<string> Asks { get; init; } = [];

        /// <summary>Further notes given to the model about the guide.</summary>
        public IReadOnlyList<string> See { get; init; } = [];

        /// <summary>The title to show where someone was looking at their own record when they asked; the one
        /// shown in every other case is <see cref="Title"/>.</summary>
        public string? OwnTitle { get; init; }

        /// <summary>
        /// The steps of the walk, in the order they are taken in.
        /// </summary>
        public IReadOnlyList<HelpStep> Steps { get; init; } = [];

        /// <summary>How the walk is taken, where there is one.</summary>
        public HelpWalk Walk { get; init; }

        /// <summary>The tabs to press to reach where the guide begins.</summary>
        public IReadOnlyList<string> PressTabs { get; init; } = [];

        /// <summary>Where the guide begins, where it has a start of its own.</summary>
        public string? Start { get; init; }

        /// <summary>The title to show a reader: <see cref="OwnTitle"/> where they are on their own record and
        /// there is one, otherwise <see cref="Title"/>.</summary>
        public string TitleFor(HelpReader? reader)
            => reader is { OnOwnRecord: true } && OwnTitle is { } own ? own : Title;

        /// <summary>Whether there is a Walk to take at all.</summary>
        public bool Walkable => Walk != HelpWalk.None && Steps.Count > 0;

        /// <summary>The steps whose needs the reader passes, in the order they run in; all of them where there
        /// is no reader.</summary>
        /// <remarks>
        /// A step stays in the order of the whole, so that two people taking a walk are not given its steps in
        /// different orders.
        /// </remarks>
        public IEnumerable<HelpStep> StepsFor(HelpReader? reader)
            => reader is null ? Steps : Steps.Where(s => reader.Passes(s.Needs));
    }

    /// <summary>
    /// One step of a Walk: where it is taken, what its card shows, and when it is done.
    /// </summary>
    /// <param name="Target">
    /// Where the step is taken: a single <c>data-tour</c> name (<c>kanban</c>), a descendant of one
    /// (<c>kanban task-tile</c>), or a CSS selector; parts combined with <c>" &amp;&amp; "</c> must all be on the
    /// screen at once.
    /// </param>
    /// <param name="Title">What the step's card is called.</param>
    /// <param name="Body">What the step's card says. Markdown.</param>
    /// <param name="Done">
    /// The condition under which the step is complete: a word, then a target in the same form as
    /// <see cref="Target"/>; blank where being there is the whole of what the step asks.
    /// </param>
    public sealed record HelpStep(string Target, string Title, string Body, string Done = "")
    {
        /// <summary>The separator between the parts of an expression, all of which must be on the screen.</summary>
        public const string And = " && ";

        /// <summary>What has to be true of a product for the step to be run at all.</summary>
        public IReadOnlyList<string> Needs { get; init; } = [];

        /// <summary>The target as a CSS selector: each part that is only a name becomes its <c>data-tour</c>
        /// attribute, and the rest are kept as written.</summary>
        /// <param name="target">The target expression.</param>
        public static string Selector(string target)
            => string.Join(And, target.Split(And).Select(p => IsName(p) ? $"[data-tour='{p}']" : p));

        /// <summary>Whether a part of a target is just the name of a mark, and so needs its attribute around it.</summary>
        /// <param name="target">The target expression.</param>
        public static bool IsName(string target)
            => target.Length > 0 && target.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');

        /// <summary>The parts of the target, followed by the done check's target without its leading word.</summary>
        public IEnumerable<string> Parts()
        {
            // Split on the full separator with its spaces, so a selector holding a bare "&&" or a
            // space is kept as one part. A target of "kanban && kanban task-tile" gives two parts.
            foreach (var part in Target.Split(And))
                yield return part;

            // Only the first space divides the word from its target, so a target with spaces stays
            // whole. "click kanban task-tile" yields "kanban task-tile"; a blank Done, or a single
            // word with no space, yields nothing more.
            if (Done.Split(' ', 2) is [_, var test])
                yield return test.Trim();
        }
    }
}
