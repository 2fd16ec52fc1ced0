using System;
using System.Collections.Generic;
using Raldalio.Core.Documents;

namespace Raldalio.Core.Forms;

/// <summary>
/// Every collection starts empty rather than null, so readers can enumerate it without a null
/// check.
/// </summary>
public sealed record FormLevelTiming
{
     /// <summary>
     /// Per the Skips summary, this list works as an inverted collection switch: it is not a
     /// telling switch.
     /// </summary>
     public List<FormWho> Told { get; init; } = [];

     /// <summary>
     /// Hours from the previous level's OWN stamped time to this one's, by level
     /// id - configured rather than measured. Positive (guideline - an urgent
     /// level overrides it) or negative (deadline, always wins). Measured from
     /// the previous stamp, where an urgent level's is the assessor's edit.
     ///
     /// The anchor is the definition's top level, then the previous level. A
     /// negative value there is a deadline before the episode a document was
     /// revised into even starts - it is due that long after the start, which is
     /// after this stamp, so it is already overdue. The whole chain is the
     /// definition's, settled at fix: a revision reads the same chain a first fill
     /// would, and a legacy stamp with no chain recovers from its own marks.
     /// </summary>
     public Dictionary<string, int> DueHours { get; init; } = [];

     /// <summary>
     /// Levels whose GUIDELINE countdown the admin has switched off - a TELLING
     /// switch, where `Told` is a(n inverted) COLLECTION switch. With the
     /// countdown off nothing is owed and no catch-up is measured - though the
     /// time still belongs wherever the chain has it. Deadlines are not here:
     /// a deadline always counts, because it was agreed outside the system.
     /// </summary>
     public List<string> Skips { get; init; } = [];
     public Dictionary<string, FormWho> Actors { get; init; } = [];
     public bool Urgent { get; init; }
     public FormWho? Overdue { get; init; }
}

public sealed record FormSettingsDef
{
     public bool Cancellation { get; init; }
     public FormStart Start { get; init; }
     public FormClientRule Client { get; init; }

     /// <summary>
     /// RALDALIO staff these forms are filed under. Filing is always on for a
     /// form kind - the form is its own work. Empty = every non-client
     /// position. Never tag scanned documents: the form is declared here,
     /// independent of the document archive.
     /// </summary>
     public List<int> FiledByPositionIds { get; init; } = [];
     /// <summary>
     /// Declared without an initializer, so it is null until a caller sets it, unlike the string
     /// members that default to "".
     /// </summary>
     public string FiledByLabel { get; init; }
     public bool PdfIncludesTimeline { get; init; }
     public bool OnClientProfile { get; init; }
     /// <summary>
     /// Default numbering prefix applies whenever a definition leaves this unset; an empty string
     /// here would replace it rather than fall back.
     /// </summary>
     public string Prefix { get; init; } = "FRM";
     public bool Feedback { get; init; }
     public SurveyPrivacy Privacy { get; init; }

     /// <summary>
     /// Increment when creation logic changes (initial values, grouping, etc.).
     /// Existing sessions stay on their snapshot revision; no automatic
     /// upgrade - the label just shows which system their cached setup is on.
     /// </summary>
     public int SystemRevision { get; init; }
     public bool Practice { get; init; }
}

public sealed record FormSurveyDef
{
     /// <summary>
     /// Who the form may be sent to - restricts the Survey send menu.
     /// </summary>
     public SurveyAudience To { get; init; }
     /// <summary>
     /// Defaults are whole days: a survey is due after 14, with reminders on a 3-day setting, and
     /// the record itself places no lower bound on these values.
     /// </summary>
     public int DueDays { get; init; } = 14;
     public int ReminderDays { get; init; } = 3;
     public int Least { get; init; } = 5;
}

public sealed record FormSendingDef
{
     /// <summary>
     /// Link lifetime and retention default to 7 and 90 days; the record does not require KeepDays
     /// to be at least LinkDays.
     /// </summary>
     public int LinkDays { get; init; } = 7;
     public string Code { get; init; } = "";
     public int KeepDays { get; init; } = 90;
     public List<string> Senders { get; init; } = [];
     public string Privacy { get; init; } = "";
}

public sealed record FormMessageTemplateDef
{
     public string Key { get; init; } = "";
     public string Name { get; init; } = "";
     public string Channel { get; init; } = "";
     public bool Approved { get; init; }
     public bool SendWithoutReview { get; init; }
     /// <summary>
     /// ApprovedBy and ApprovedAt have no initializer and stay null unless set; nothing in the
     /// record ties them to Approved.
     /// </summary>
     public string ApprovedBy { get; init; }
     public DateTime? ApprovedAt { get; init; }
     /// <summary>
     /// Subject may be null, while Body always starts as an empty string.
     /// </summary>
     public string Subject { get; init; }
     public string Body { get; init; } = "";
}
