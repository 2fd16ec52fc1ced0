namespace Raldalio.Core.Forms;

/// <summary>
/// Who should open/accept/reply to/see/distribute a report: a set of Positions (the free "anyone who..."
/// selector — pick any Positions), or a Tier (Teacher/Parent/Student group).
/// </summary>
public sealed record FormWho
{
    public FormWhoKind Kind { get; init; }

    /// <summary>Filing Positions for <see cref="FormWhoKind.Positions"/> (OR'd), or Owner/Assignee for the managing kinds.</summary>
    public List<int> PositionIds { get; init; } = [];

    /// <summary>Human label, set by the editor for Teacher/Student (e.g. "my students").</summary>
    public string? Label { get; init; }

    /// <summary>The person-tier id for <see cref="FormWhoKind.Tier"/>.</summary>
    public int? TierId { get; init; }

    /// <summary>"their teacher" / "the recipient" / "the sender" / "the submitter" — expanded against the originating response when targeting.</summary>
    public string? Role { get; init; }

    /// <summary>Checked for a student "their teacher *in Students*"; the teacher is granted only if teaching one of the assignee's assigned classes.</summary>
    public bool InTheirTeams { get; init; }

    /// <summary>
    /// Tier, Teacher and Student each select a group of people rather than specific Positions.
    /// </summary>
    public static bool IsGroup(FormWhoKind kind) =>
        kind is FormWhoKind.Teacher or FormWhoKind.Student or FormWhoKind.Tier;

    /// <summary>
    /// Owner and Assignee are the managing kinds, whose PositionIds hold the owner or assignee
    /// instead of filing Positions.
    /// </summary>
    public static bool IsManager(FormWhoKind kind) => kind is FormWhoKind.Owner or FormWhoKind.Assignee;
}

/// <summary>One possible routed result a <see cref="FormEvent"/> can produce (the value catalogue entry).</summary>
public sealed record FormOutcomeDef
{
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";                     // Blank / Needs review / Concern / From source / custom
    public FormResult Result { get; init; }
    public FormOutcomeReach Reach { get; init; }
    /// <summary>
    /// When set, the outcome refers the same Form onward with this step added rather than opening
    /// another form.
    /// </summary>
    public string? Step { get; init; }                           // refer the SAME Form with this step added
    public bool IsSystem { get; init; }
    public FormCondition? When { get; init; }
}

/// <summary>A forced next action on a Close (event form) or Finish (record form).</summary>
public sealed record FormSuggestionDef
{
    public string Key { get; init; } = "";
    public string What { get; init; } = "";
    public FormCondition? When { get; init; }
    public FormWho Who { get; init; } = new();
    public int DueDays { get; init; }
    /// <summary>
    /// Must makes the follow-up compulsory; DueDays counts days from the Close or Finish that
    /// raised it.
    /// </summary>
    public bool Must { get; init; }
}

/// <summary>A forced downstream link on Close/Finish: open a NEW Record of <see cref="ToType"/>, pre-filling from this report.</summary>
public sealed record FormLinkDef
{
    public string ToType { get; init; } = "";
    public FormCondition? When { get; init; }
    /// <summary>
    /// MustFile requires the linked Record to be filed, not just offered, when the link applies.
    /// </summary>
    public bool MustFile { get; init; }
    /// <summary>
    /// An empty Map opens the new Record with nothing pre-filled from the source report.
    /// </summary>
    public List<FormFieldMap> Map { get; init; } = [];
}

/// <summary>Pre-fill one value from the source report into the new Record: "copy FROM this source field INTO this target field".</summary>
public sealed record FormFieldMap(string From, string Into);

/// <summary>Per-event stage-field timings — the countdown that resets only when that stage field changes.</summary>
public sealed record FormLevelsDef
{
    /// <summary>
    /// This field must be carried on Create; changing its value is what restarts the countdown.
    /// </summary>
    public string Field { get; init; } = "";                    // the stage field carried on Create
    /// <summary>
    /// Keys are the stage field's values, so a value with no entry here has no timing.
    /// </summary>
    public Dictionary<string, FormLevelTiming> Timings { get; init; } = [];   // level value → timing (and optional lockdown)
}
