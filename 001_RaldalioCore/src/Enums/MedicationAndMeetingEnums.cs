namespace Raldalio.Core.Enums;

/// <summary>
/// Values start at 1; zero means no route was recorded.
/// </summary>
public enum MedicationRoute
{
    Oral = 1,
    Sublingual = 2,
    Topical = 3,
    Inhalation = 4,
    Injection = 5,
    Rectal = 6,
    Transdermal = 7,
    Ophthalmic = 8,
    Otic = 9,
    Nasal = 10,
    Other = 11
}

/// <summary>
/// Values start at 1; zero means no status was recorded.
/// </summary>
public enum MedicationAdministrationStatus
{
    Administered = 1,
    Refused = 2,
    Withheld = 3,
    NotAvailable = 4,
    MissedNotAdministered = 5
}

/// <summary>
/// Values start at 1; zero is not a valid status.
/// </summary>
public enum MentalHealthStatus
{
    Active = 1,
    InRemission = 2,
    Historical = 3
}

/// <summary>
/// Values start at 1; zero is not a valid group.
/// </summary>
public enum MentalHealthGroup
{
    Mood = 1,
    Anxiety = 2,
    Psychosis = 3,
    Personality = 4,
    Eating = 5,
    Substance = 6,
    Other = 7
}

/// <summary>
/// How often a prescribed medication is to be given.
/// </summary>
public enum MedicationFrequency
{
    OnceDaily = 1,
    TwiceDaily = 2,
    ThreeTimesDaily = 3,
    FourTimesDaily = 4,
    EveryMorning = 5,
    EveryEvening = 6,
    Weekly = 7,
    Fortnightly = 8,
    Monthly = 9,
    AsNeeded = 10,
    Other = 11
}

/// <summary>
/// The time of day a medication is given, as it is handed out and managed.
/// </summary>
public enum MedicationTimeBracket
{
    /// <summary>Before the household is up, roughly 04:00-07:00.</summary>
    EarlyMorning = 1,

    /// <summary>Breakfast and the morning itself, roughly 07:00-11:00.</summary>
    Morning = 2,

    /// <summary>Lunchtime.</summary>
    Midday = 3,

    /// <summary>The afternoon itself, roughly 14:00-17:00.</summary>
    Afternoon = 4,

    /// <summary>The evening itself, roughly 17:00-21:00.</summary>
    Evening = 5,

    /// <summary>Bedtime itself, roughly 21:00-23:00.</summary>
    Bedtime = 6
}

/// <summary>
/// A row that has been discussed and is now open, closed once it is done.
/// A lifecycle rather than a true/false, because the useful question about
/// old agenda matters is whether they were settled, and a flag that can be
/// set and cleared hides that.
/// </summary>
public enum MeetingActionState
{
    /// <summary>
    /// Open is zero, so a new row starts as open.
    /// </summary>
    Open = 0,
    Done = 1,
    Arising = Open,
}

/// <summary>
/// What happened on the team-meeting call for one person.
/// </summary>
public enum MeetingCallState
{
    /// <summary>
    /// Values start at 1, so zero is not a valid state.
    /// </summary>
    ToCall = 1,
    Done = 2,
    Excused = 3,
    /// <summary>The shift stays as it is and the staff member is excused from the meeting.</summary>
    Keep = Excused,
    Covered = Done,
}

/// <summary>
/// Values start at 1; zero means no outcome was recorded.
/// </summary>
public enum MeetingCallOutcome
{
    Cancelled = 1,
    Moved = 2,
    Shortened = 3,
    Kept = 4,
    Replaced = 5,
    Move = Moved,
    Shorten = Shortened,
    ReplacedByMeeting = Replaced,
    ExcusedKeepingShift = Kept,
    PutUpForCover = Cancelled,
    Cover = PutUpForCover,
}

/// <summary>
/// What a team-meeting builder has planned to put on screen at one point in the run.
/// </summary>
public enum MeetingItemKind
{
    /// <summary>
    /// Slide is zero, so an unset item is a slide.
    /// </summary>
    Slide = 0,
    Quiz = 1,
    Poll = 2,
    Video = 3,
    Guide = 4,
    TryIt = 5,
    Topic = 6,
    MattersArising = 7,
    TryItNow = TryIt,
    TopicAgenda = Topic,
    OpenItems = MattersArising,
    Discussion = Topic,
    OpenMatters = MattersArising,
    Quickfire = Quiz,
    Try = TryIt,
    TryOut = TryIt,
    Help = Guide,
    Decision = Poll,
    // The names the programme's pane gives the kinds above.
    Game = Quiz,
    Event = Quiz,
    Page = Topic,
    PartnerShow = Topic,
    PartnerShowcase = Topic,
    Carryover = MattersArising,
    Actions = MattersArising,
    Timer = MattersArising,
    Question = Poll,
    YouTubeVideo = Video,
    Demo = TryIt,
    TryScreen = TryIt,
    Goal = TryIt,
}

public enum MeetingOwnScore
{
    /// <summary>
    /// OwnPhoneOnly is zero, so it is the value when nothing is set.
    /// </summary>
    OwnPhoneOnly = 0,
    NotKept = 1,
    // The names the meeting's settings go by.
    OnHisPhone = OwnPhoneOnly,
    OnPhone = OwnPhoneOnly,
    Shown = OwnPhoneOnly,
    OnTheScreenOnly = NotKept,
}

/// <summary>
/// What the room is showing now, as the moderator walks the schedule.
/// </summary>
public enum MeetingPhase
{
    /// <summary>The room is collecting names and gathering up teams; no slide is on screen yet.</summary>
    Lobby = 0,

    /// <summary>
    /// Values follow the order in which the room moves through a question, from Slide to Ended.
    /// </summary>
    Slide = 1,
    Question = 2,
    Reveal = 3,
    Scores = 4,
    Podium = 5,
    Ended = 6,
    Finished = Podium,
    Connected = 7,
    Admitting = Lobby,
    Item = Slide,
    QuestionOpen = Question,
    QuestionClosed = Reveal,
    Scoreboard = Scores,
}

/// <summary>
/// Stored as a byte, so values must stay between 0 and 255.
/// </summary>
public enum MeetingPlaceAddressType : byte
{
    Home = 0,
    Work = 1,
    Other = 2,
    Resident = 3,
}

/// <summary>
/// Waiting is zero, so a new proposal starts as waiting.
/// </summary>
public enum MeetingProposalState
{
    Waiting = 0,
    Approved = 1,
    Declined = 2,
    Withdrawn = 3,
    Adopted = Approved,
    Pending = Waiting,
    /// <summary>Sent back to the proposer for more.</summary>
    NeedsInfo = 4,
    // The names the agenda and programme go by.
    Proposed = Waiting,
    New = Waiting,
    Decided = Approved,
}

/// <summary>
/// Starts at zero, unlike QuestionType, where MultipleChoice is 1; do not cast between the two.
/// </summary>
public enum MeetingQuestionKind
{
    MultipleChoice = 0,
    TrueFalse = 1,
    ClosestNumber = 2,
    Estimate = ClosestNumber,
    BestAnswer = MultipleChoice,
    Closest = ClosestNumber,
    FreeText = 4,
}

/// <summary>
/// Plain is zero, so it is the background when none is set.
/// </summary>
public enum MeetingSlideBackground
{
    Plain = 0,
    Purple = 1,
    Dark = 2,
    Sky = 3,
    Sand = 4,
    Leaf = 5,
    White = Plain
}

public enum MeetingSlideFont
{
    /// <summary>
    /// The zero value is the font used when none is set.
    /// </summary>
    Raldalio = 0,
    Clear = 1,
    Serif = 2,
    Rounded = 3,
    Open_Sans = 4
}

public enum MeetingSlideLayout
{
    /// <summary>
    /// Points is zero, so it is the layout when none is set.
    /// </summary>
    Points = 0,
    Title = 1,
    TwoColumns = 2,
    Statement = 3,
    Section = 4,
    Welcome = 5,
    Agenda = 6,
    ThankYou = 7,
    Anchor = 8,
    HeadlineCentre = 9,
    Picture = 10,
    ApologiesMessages = 11,
    // The slide editor's further layouts.
    BigNumber = 12,
    Cover = Welcome,
    Fill = 14,
    LargeText = 15,
    Minutes = 16,
    Prayer = 17,
    Quiet = 18,
    Quote = 19,
    TwoColumn = TwoColumns,
}

public enum MeetingSlidePattern
{
    /// <summary>
    /// None is zero, so a slide has no pattern unless one is set.
    /// </summary>
    None = 0,
    Contours = 1,
    Waves = 2,
    Dots = 3,
    Diagonals = 4,
    Bubbles = 5,
    Dot = Dots,
    ContourLines = Contours,
    DotGrid = Dots,
}

/// <summary>
/// How a team meeting gets its teams.
/// </summary>
public enum MeetingTeamsBy
{
    /// <summary>People were told a code, or taken to the cans that carry one at the table.</summary>
    Table = 0,

    /// <summary>Each person was sent the code of the team Raldalio worked out for them.</summary>
    RaldalioTeam = 1,

    /// <summary>Sorted by Raldalio once the right number of people had arrived.</summary>
    Random = 2,

    /// <summary>The people take a team on their phone once they have their own code.</summary>
    PeopleChoose = 3,
    Pick = PeopleChoose,
    Site = RaldalioTeam,
    /// <summary>People join a table by its code.</summary>
    Code = Table,
    // The names the meeting drawer goes by.
    Organisation = RaldalioTeam,
    Balance = Random,
    Self = PeopleChoose,
}

public enum MeetingStatus
{
    /// <summary>Being set up; people cannot rejoin until it is Open.</summary>
    Draft = 0,

    /// <summary>
    /// Open is the only status that lets people rejoin.
    /// </summary>
    Open = 1,
    Ended = 2,
    // A running meeting is Open: the room admits people (no fourth status runs a meeting).
    InProgress = Open,
    Live = Open,
    Running = Open,
    /// <summary>Called off.</summary>
    Cancelled = 4,
    // Still being set up, not yet opened: invitees may send apologies.
    Organising = Draft,
    // Not yet opened: the presenter's "Before you start".
    Scheduled = Draft,
    Past = Ended,
    Completed = Ended,
    Closed = Ended,
    Finished = Ended,
    Complete = Ended,
}

public enum MeetingType
{
    /// <summary>
    /// Show slides, plot polls, score a quiz; people follow on their phones. The original and
    /// still the default.
    /// </summary>
    Presentation = 0,

    /// <summary>
    /// This type carries no description here.
    /// </summary>
    TeamMeeting = 1,
    Team = TeamMeeting,
}
