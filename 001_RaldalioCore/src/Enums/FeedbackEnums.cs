/*
 * Defines the fields of a feedback report: its kind, category, stage, how often and how badly a
 * problem hits, the note kinds on its history, what went wrong, when, and why it was withdrawn.
 * Many members are second names for another member's value; they compare equal and store the same
 * number, and ToString may print either name.
 */
namespace Raldalio.Core.Enums;

public enum FeedbackKind
{
    Bug = 1,
    Idea = 2,
    Question = 3,
    AskRaldalio = 4,
    NotWorking = Bug,
    BugReport = Bug,
    ReportProblem = Bug,
    ThingsNotWorking = Bug,
    IdeaSuggestion = Idea,
    SuggestFeature = Idea,
    Suggestion = Idea,
    HowTo = Question,
    /// <summary>
    /// Assistance has the same value as Idea, two, not Question.
    /// </summary>
    Assistance = Idea
}

public enum FeedbackCategory
{
    Compliment = 1,
    Suggestion = 2,
    Concern = 3,
    Complaint = 4,
    GeneralFeedback = 5
}

public enum FeedbackStage
{
    New = 0,
    NeedsMoreInfo = 1,
    Planned = 2,
    Done = 3,
    WontDo = 4,
    Duplicate = 5,
    Considering = 6,
    Withdrawn = 7,
    Dismissed = 8,
    /// <summary>The team answered and the sender is to read it.</summary>
    Answered = 9,
    /// <summary>Checked, and nothing to fix.</summary>
    CheckedNoFix = 10,
    /// <summary>
    /// Every name from here down reuses an earlier stage's number, so none adds a stage; Answered
    /// and CheckedNoFix stay the highest at nine and ten.
    /// </summary>
    NeedInfo = NeedsMoreInfo,
    WaitingForSender = NeedsMoreInfo,
    Declined = WontDo,
    NotGoingAhead = WontDo,
    WillNotFix = WontDo,
    SameAsAnother = Duplicate,
    NewHere = New,
    Actioned = Done,
    Replied = Answered,
    SeenByDeveloper = Considering
}

public enum FeedbackHowOften
{
    EveryTime = 1,
    Sometimes = 2,
    NotTriedAgain = 3,
    AlwaysHappens = EveryTime,
    SometimesIntermittent = Sometimes,
    HappenedOnce = NotTriedAgain
}

public enum FeedbackImpact
{
    CannotWork = 1,
    FoundAWayRound = 2,
    SlowsMeDown = 3,
    FoundWayRound = FoundAWayRound,
    Slows = SlowsMeDown
}

public enum FeedbackNoteKind
{
    Added = 1,
    Answer = 2,
    Changed = 3,
    Withdrawn = 4,
    SentAgain = 5,
    StillHappening = 6,
    /// <summary>
    /// The names below repeat the six note kinds' values; Sent2, for example, is SentAgain, five.
    /// </summary>
    DeveloperChanged = Changed,
    DeveloperRecurred = StillHappening,
    DeveloperRepeated = SentAgain,
    DeveloperWithdrawn = Withdrawn,
    Sent = Added,
    Answered = Answer,
    Edited = Changed,
    Sent2 = SentAgain,
}

public enum FeedbackWentWrong
{
    WrongThing = 1,
    WillNotLet = 2,
    Missing = 3,
    HardToRead = 4,
    /// <summary>Not sure what went wrong.</summary>
    Unsure = 5,
    NotRight = WrongThing,
    WontDo = WillNotLet,
    MissingBlocked = Missing,
    CantSee = HardToRead
}

public enum FeedbackWhen
{
    JustNow = 1,
    EarlierToday = 2,
    AnotherDay = 3
}

public enum FeedbackWithdrawReason
{
    SortedItself = 1,
    NotNeeded = 2,
    SentByMistake = 3,
    Other = 4,
    Mistake = SentByMistake
}
