namespace Raldalio.Core.Forms;

// Form builder core enums.
//
// The machine-agreed words of the form family: a form type, a step in it,
// what a field is, how a record stands.

/// <summary>How a form type is started.</summary>
public enum FormStart
{
    /// <summary>
    /// Staff is 0, the default start for a form type with no start set.
    /// </summary>
    Staff = 0,
    /// <summary>Staff on it - a person pre-filled and picked by a manager first.</summary>
    SendStaff = 1,
    NoLogin = 2,
    Survey = 3,
    /// <summary>The one form a client or a contracted person is sent to sign.</summary>
    Agreement = 4,
    /// <summary>Runs on a cycle, when the work is due.</summary>
    Cadence = 5,
    /// <summary>Carries a job offer to a candidate.</summary>
    Induction = 6,
    Filed = Staff,
    Sent = SendStaff,
    SentToNoLogin = NoLogin,
    Asked = Survey,
    OnClient = Agreement,
    Scheduled = Cadence,
    NewStaffWeek = Induction,
    AfterNew = 7,
    AfterChanged = 8,
    AfterCompleted = 9,
    Bulk = 10,
    Candidate = 11,
    Client = SendStaff,
}

/// <summary>How a form record stands.</summary>
public enum FormRecordState
{
    /// <summary>
    /// Draft is 0, so a new record is a draft until it is opened.
    /// </summary>
    Draft = 0,
    Open = 1,
    /// <summary>Someone answered a list of steps and they are not all done.</summary>
    WaitingOnActions = 2,
    Closed = 3,
    /// <summary>Pulled back by the profile holder or the applicant while submitted. Terminal.</summary>
    Withdrawn = 4,
    Approved = Closed,
    Rejected = Closed,
    AtWorker = WaitingOnActions,
    AwaitingSignOff = Open,
    None = Draft,
    Completed = Closed,
    Submitted = Open,
    Declined = Rejected,
    InReview = Open,
}

/// <summary>Which way a form ended where the form's own path decides it.</summary>
public enum FormResult
{
    /// <summary>
    /// No member is 0; a result of 0 means the form has not ended by its own path.
    /// </summary>
    Done = 1,
    /// <summary>
    /// Withdrawn here means the applicant pulled back; Declined is the recruiter and Cancelled is
    /// the profile holder.
    /// </summary>
    Declined = 2,
    /// <summary>The applicant pulled their own application back. Distinct from a recruiter declining and from a profile holder cancelling.</summary>
    Withdrawn = 3,
    Cancelled = 4,
    Approved = Done,
    Closed = Done,
    AgreementAccepted = 5,
    Acceptance = AgreementAccepted,
}

/// <summary>
/// The names a step goes by in the machine. A step's NAME is what the form
/// editor shows and a tenant may relabel; the code keeps to its own copy of a
/// name.
/// </summary>
public static class FormStages
{
    /// <summary>
    /// The leading underscore keeps these machine names apart from the step names a tenant types.
    /// They are matched as exact strings, so changing a value orphans records that already hold it.
    /// </summary>
    public const string Author = "_author";
    /// <summary>
    /// The step named after a service being stopped.
    /// </summary>
    public const string Cancellation = "_cancel";

    /// <summary>
    /// The step named after an activity ending early.
    /// </summary>
    public const string EndEarly = "_endearly";

    /// <summary>
    /// The step a job-offer induction comes down to - its person becomes the form's candidate.
    /// </summary>
    public const string Candidate = "_candidate";
}

/// <summary>Who a route points at.</summary>
public enum FormWhoKind
{
    /// <summary>
    /// AuthorsManager is 0, so a route with no kind set points at the author's manager.
    /// </summary>
    AuthorsManager = 0,
    ClientsTeamLeader = 1,
    Positions = 2,
    SeniorManagementBand = 3,
    Administrators = 4,
    System = 5,
    /// <summary>The person who began the form, moves it on themselves.</summary>
    Author = 6,
    /// <summary>The client the form is about, moves it on.</summary>
    Subject = 7,
    Tier = 8,
    /// <summary>A person by their name.</summary>
    Named = 9,
    /// <summary>A group: those who teach the person the form is about.</summary>
    Teacher = 10,
    /// <summary>A group: those the person the form is about teaches.</summary>
    Student = 11,
    /// <summary>The record's owner, held in PositionIds.</summary>
    Owner = 12,
    /// <summary>The person the record is assigned to, held in PositionIds.</summary>
    Assignee = 13,
    Manager = AuthorsManager,
    ManagerOfSubject = ClientsTeamLeader,
    PatientNamed = Subject,
    RecordPerson = Subject,
    Position = Positions,
    PositionHolders = Named,
    Respondent = Author,
    SeniorManagement = SeniorManagementBand,
    TierAndUp = Tier,
    ClientTier = 14,
    Managers = 15,
    ManagersByPositions = 16,
    NamedPositions = 17,
    Whole = 18,
    /// <summary>A group: the team of the person the form is about.</summary>
    Team = 19,
    /// <summary>The old group choice for everyone in the team; shown as Team.</summary>
    Everyone = 20,
    /// <summary>Whoever holds the form now moves it on; offered only while it is the current choice.</summary>
    MoveOwner = 21,
}

/// <summary>What the person moving a form on may do with it.</summary>
public enum FormDecision
{
    /// <summary>
    /// Approve is 0, so a decision with no value set reads as Approve.
    /// </summary>
    Approve = 0,
    SendBack = 1,
    Ask = 2,
    Decline = 3,
    HandOn = 4,
    /// <summary>A worker finishing a step in which they do something rather than answer one.</summary>
    Acknowledge = 5,
    /// <summary>Sent back to the applicant carrying a list of additional actions.</summary>
    SendBackWithActions = 6,
    /// <summary>Handing actions to the applicant rather than the whole fields back.</summary>
    GiveOut = 7,
    SendBackAndSuggestOutcome = SendBackWithActions,
    Issues = 9,
    ConfigLoop = 10,
    Loop = 11,
    Loops = 12,
    MoreActions = GiveOut,
    Sign = Acknowledge,
}

/// <summary>What a person can do to a form right now.</summary>
public enum FormOutcomeReach
{
    /// <summary>
    /// Approve is 0, so an unset reach reads as Approve. Submit was added later, at 5.
    /// </summary>
    Approve = 0,
    Decline = 1,
    Withdraw = 2,
    Cancel = 3,
    System = 4,
    /// <summary>A saved step on a cadence form.</summary>
    Submit = 5,
    /// <summary>Signed by the person it was sent to.</summary>
    Sign = 6,
    /// <summary>Sent on to the person it is for.</summary>
    Send = 7,
    ApprovedAt = Approve,
    DeclinedAt = Decline,
    WithdrawnByAuthor = Withdraw,
    CancellationApproved = Cancel,
    SystemCloses = System,
    Filed = Submit,
}

/// <summary>Sizing of a text line on a rendered field.</summary>
public enum FormTextSize
{
    /// <summary>
    /// Short is 0, the default width.
    /// </summary>
    Short = 0,
    Medium = 1,
    /// <summary>Fills the rest of the line.</summary>
    Fill = 2,
    Full = Fill,
    Small = Short,
    Long = Fill,
}

/// <summary>What a field in a form can be.</summary>
public enum FormFieldKind
{
    /// <summary>
    /// ShortText is 0, so a field with no kind set is treated as short text. Kinds are contiguous;
    /// add new ones at 24 and up.
    /// </summary>
    ShortText = 0,
    LongText = 1,
    Number = 2,
    Money = 3,
    Date = 4,
    Time = 5,
    DateTime = 6,
    YesNo = 7,
    OneChoice = 8,
    SeveralChoices = 9,
    Person = 10,
    Client = 11,
    MeetingPlace = 12,
    /// <summary>Files attached to the form itself.</summary>
    Documents = 13,
    /// <summary>A table of rows - titled columns, rows added by the person filling it in.</summary>
    Rows = 14,
    /// <summary>A piece of training or a test.</summary>
    Quiz = 15,
    /// <summary>A 1-to-5 of how things are going - held as a number.</summary>
    Scale = 16,
    /// <summary>Words the rendering prints and nobody fills in - a heading, a statement, instructions.</summary>
    FixedText = 17,
    /// <summary>"I have read X" - and the date of reading is recorded against it.</summary>
    Acknowledgement = 18,
    /// <summary>An offence with its consequences beside it.</summary>
    Consequences = 19,
    /// <summary>A location with a hazard's own fields.</summary>
    Hazard = 20,
    /// <summary>A part of the system drawn inside the form's own pages.</summary>
    SystemPart = 21,
    /// <summary>One to five stars.</summary>
    Rating = 22,
    /// <summary>How it went, as a number out of a named high.</summary>
    Score = 23,
    Text = ShortText,
    Textarea = LongText,
    Integer = Number,
    Decimal = Number,
    Switch = YesNo,
    Choice = OneChoice,
    RadioGroup = OneChoice,
    Select = OneChoice,
    Exact = SeveralChoices,
    Checkbox = SeveralChoices,
    Address = MeetingPlace,
    Files = Documents,
    FileUpload = Documents,
    Group = Rows,
    Table = Rows,
    Note = FixedText,
    Statement = FixedText,
    Acceptance = Acknowledgement,
    Acknowledge = Acknowledgement,
    Caused = Hazard,
    Caught = Consequences,
    Worked = SystemPart,
    Practice = Quiz,
    Age = 24,
    Counter = 25,
    Email = 26,
    Heading = 27,
    Phone = 28,
    RiskMatrix = 29,
    Signature = 30,
    Paragraph = 31,
    Photo = 32,
    Place = MeetingPlace,
    ClientEntity = Client,
    ClientRef = Client,
    Ack = Acknowledgement,
    Dropdown = OneChoice,
    Paragraphs = FixedText,
    Entity = Person,
    System = SystemPart,
    CheckList = SeveralChoices,
    DateAndTime = DateTime,
    Pick = OneChoice,
    RatingScale = Rating,
    TimeOn = Time,
    Grid = Rows,
    Sheet = 33,
    Policy = 34,
    Codes = 35,
    Criterion = 36,
    Chips = 37,
}

/// <summary>What a profile may do with a form tab.</summary>
public enum FormClientRule
{
    /// <summary>
    /// Never is 0, so a tab with no rule set is never offered to a profile.
    /// </summary>
    Never = 0,
    Optional = 1,
    Required = 2
}

/// <summary>Whether a survey's name line is held out.</summary>
public enum SurveyPrivacy
{
    /// <summary>The name line is held out.</summary>
    Anonymous = 0,
    /// <summary>The name line is printed.</summary>
    Named = 1,
    /// <summary>The person who fills it in picks.</summary>
    Choose = 2
}

/// <summary>Where a person stands on an area of a form.</summary>
public enum FormAreaState
{
    /// <summary>Not present.</summary>
    None = 0,
    /// <summary>Awaiting - the area is named and the person has not yet dealt with it.</summary>
    Awaiting = 1,
    /// <summary>Demonstrated - the person has shown this area.</summary>
    Demonstrated = 2,
    /// <summary>More support - the area needs more support.</summary>
    MoreSupport = 3
}

/// <summary>
/// An interview survey's audience - the staff prompt set or the client one.
/// </summary>
public enum SurveyAudience
{
    /// <summary>
    /// Clients is 0, so an unset audience uses the client prompt set.
    /// </summary>
    Clients = 0,
    Staff = 1
}

/// <summary>How a survey reaches its person.</summary>
public enum SurveyChannel
{
    /// <summary>Worked on the person's own To do list.</summary>
    ToDoList = 0,
    /// <summary>A link copied out to go through email or text.</summary>
    Link = 1,
    InBox = ToDoList,
    Email = ToDoList,
}
