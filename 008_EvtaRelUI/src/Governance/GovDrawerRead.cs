/*
 * Builds the read-only content of a governance side drawer for one record, chosen by the kind and
 * id in a GovFrame. For looks the record up through the GovIndex and fills the heading strings, a
 * tag and its tone, an optional band with one action, labelled fields, sections of links to
 * meetings, a history list, and the flags that allow adding, editing or redating. Each kind has
 * its own case, and a case matches only when the index returns the record. Anything else falls to
 * a "Not found" read. Risks, plan actions, compliance items and documents take their edit rights
 * from Viewer.CanChange, while board actions, interests, resolutions and finance settings take
 * them from Viewer.CanBoardChange. Link sections with no rows are removed before the read is
 * returned.
 */
namespace EvtaRel.UI.Governance;

using Raldalio.Application.DTOs.Governance;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;

/// <summary>
/// A mutable result object that For fills in. Whatever a case leaves unset keeps the defaults
/// below, so HistTitle stays "History", EditTitle stays "Edit", and the flags stay false.
/// </summary>
public sealed class GovDrawerRead
{
    /// <summary>
    /// The heading strings start empty, so the default case shows only a title and a sub line.
    /// </summary>
    public string Eyebrow = "", Title = "", Tag = "", Sub = "";
    public GovernanceCentreRules.Tone TagTone;
    /// <summary>
    /// The band shown under the heading. A null ActLabel means no button is shown, and FileId is
    /// only given when Act is OpenFile, so the button can name the file to open.
    /// </summary>
    public sealed record Hold(GovernanceCentreRules.Tone Tone, string Line, string Sub, string? ActLabel, HoldAct Act, int? FileId = null);
    public Hold? Band;
    public List<Field> Fields = [];
    /// <summary>
    /// A labelled value. Tone defaults to Ink, and Wide is set for long free-text fields such as
    /// controls or evidence.
    /// </summary>
    public sealed record Field(string Label, string Value, GovernanceCentreRules.Tone Tone = GovernanceCentreRules.Tone.Ink, bool Wide = false);
    public List<LinkSection> Links = [];
    public sealed record LinkSection(string Title, List<LinkRow> Rows);
    /// <summary>
    /// One row in a link section. Go is the button text, and Target pairs a target kind with an id;
    /// every row built here targets "meeting".
    /// </summary>
    public sealed record LinkRow(string Label, string Sub, string Go, GovernanceCentreRules.GovTarget Target);
    public string HistTitle = "History";
    public List<Entry> History = [];
    /// <summary>
    /// EntryId and OnDate are only filled in through Update, which only the plan and board action
    /// cases use. Those are also the only cases that set CanRedate.
    /// </summary>
    public sealed record Entry(string When, string Text, string Who, GovFileDto? File = null, int? EntryId = null, DateTime? OnDate = null);
    /// <summary>
    /// Null hides the add button. Each case sets this from the same permission it uses for CanEdit.
    /// </summary>
    public string? AddLabel;
    public bool CanEdit;
    public string EditTitle = "Edit";
    public bool CanRedate;

    /// <summary>
    /// For itself never picks None. The risk, compliance and board action bands use Compose, and
    /// the file bands use OpenFile.
    /// </summary>
    public enum HoldAct { None, Compose, OpenFile }

    /// <summary>
    /// Returns rows only when g.Board is true; otherwise it returns an empty list, which the filter
    /// at the end of For then drops. For example, item 3 "Budget" with decision ref D12 in a draft
    /// meeting reads "Item 3 · Budget" over "&lt;meeting name&gt; · D12 · Draft". Both branches
    /// return a new list, so the caller can append to it.
    /// </summary>
    static List<LinkRow> DiscussedAt(GovIndex g, GovRegister register, int id) => g.Board
        ? g.DiscussedAt(register, id).Select(x => new LinkRow(
            "Item " + x.Item.Number + " · " + x.Item.Topic,
            g.MeetingName(x.Meeting.Id) + (x.Item.DecisionRef is not null ? " · " + x.Item.DecisionRef : "")
                + (x.Meeting.Status == GovMeetingStatus.Draft ? " · Draft" : ""),
            "Open meeting",
            new("meeting", x.Meeting.Id))).ToList()
        : [];

    /// <summary>
    /// Turns a stored entry into a history line, putting lead in front of the text. A null lead
    /// adds nothing, and the entry keeps any attached file.
    /// </summary>
    static Entry FromEntry(GovEntryDto e, string? lead = null) => new(GovIndex.Day(e.OnDate),
        (lead ?? "") + e.Text, e.By, e.File);

    /// <summary>
    /// Like FromEntry, but it also carries the entry's id and date, so an update shown in the
    /// drawer can be matched back to its stored entry.
    /// </summary>
    static Entry Update(GovEntryDto e, string lead) => FromEntry(e, lead) with { EntryId = e.Id, OnDate = e.OnDate };

    /// <summary>
    /// Each case uses a "when" pattern, so a lookup that returns null skips that case. A record
    /// that is missing or hidden falls through to default.
    /// </summary>
    public static GovDrawerRead For(GovIndex g, GovFrame f)
    {
        // Both rights are read once. Every case below hands one of them to AddLabel, CanEdit and,
        // where used, CanRedate and the band's button.
        bool canEdit = g.Viewer.CanChange, canBoard = g.Viewer.CanBoardChange;
        var read = new GovDrawerRead();
        switch (f.Kind)
        {
            // A negative dueIn means the next review date has passed. It turns on the overdue band
            // and gives the Next review field the Warn tone.
            case "risk" when g.Risk(f.Id) is { } r:
                var rating = GovIndex.Rating(r);
                var dueIn = g.DaysTo(r.NextReview);
                read.Eyebrow = "Risk " + GovernanceRules.RiskRef(r.Number);
                read.Title = r.Title;
                read.Tag = GovernanceRules.Word(rating);
                read.TagTone = GovernanceCentreRules.ToneOf(rating);
                read.Sub = r.Category + " · owned by " + g.Names(r.OwnerIds);
                // The first entry in Reviews is taken as the most recent. An empty list reads
                // "Last reviewed never".
                if (dueIn < 0) read.Band = new(GovernanceCentreRules.Tone.Warn,
                    "Review overdue since " + GovIndex.Day(r.NextReview),
                    "Last reviewed " + (r.Reviews.FirstOrDefault() is { } lr ? GovIndex.Day(lr.OnDate) : "never"),
                    canEdit ? "Record a review" : null, HoldAct.Compose);
                read.Fields =
                [
                    new("Likelihood", GovernanceRules.LikelihoodWord(r.Likelihood)),
                    new("Consequence", GovernanceRules.ConsequenceWord(r.Consequence)),
                    new("Rating", GovernanceRules.Word(rating), GovernanceCentreRules.ToneOf(rating)),
                    new("Next review", GovIndex.Day(r.NextReview), dueIn < 0 ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink),
                    new("Category", r.Category),
                    new("Owner", g.Names(r.OwnerIds)),
                    new("Potential impact", r.PotentialImpact, Wide: true),
                    new("Controls", r.Controls, Wide: true),
                    new("Further action required", r.Treatment, Wide: true),
                ];
                read.Links.Add(new("Discussed at", DiscussedAt(g, GovRegister.Risk, r.Id)));
                read.HistTitle = "Reviews";
                // A review's state, when there is one, comes before the text, as in "Accepted.
                // Text". Review files are not carried over.
                read.History = r.Reviews.Select(e => new Entry(GovIndex.Day(e.OnDate), (e.State is not null ? e.State + ". " : "") + e.Text, e.By)).ToList();
                read.AddLabel = canEdit ? "Record a review" : null;
                read.CanEdit = canEdit;
                break;

            case "plan" when g.PlanAction(f.Id) is { } pa:
            {
                // The index returns the plan action together with its strategic priority, and the
                // priority's name goes into the eyebrow and the first field.
                var (pri, act) = pa;
                var yr = GovernanceRules.YearLabel(g.Centre.Plan.YearStart);
                read.Eyebrow = "Annual plan " + yr + " · " + pri.Name;
                read.Title = act.What;
                read.Tag = GovernanceRules.Word(act.Progress);
                read.TagTone = GovernanceCentreRules.ToneOf(act.Progress);
                read.Sub = "Owned by " + g.Names(act.OwnerIds);
                // Due shows the action's date when it has one; otherwise it shows the cadence text
                // in its place.
                read.Fields =
                [
                    new("Strategic priority", pri.Name),
                    new("Owner", g.Names(act.OwnerIds)),
                    new("Due", act.Due is { } d ? GovIndex.Day(d) : act.Cadence),
                    new("Progress", GovernanceRules.Word(act.Progress), act.Progress == PlanProgress.Missed ? GovernanceCentreRules.Tone.Notice : GovernanceCentreRules.Tone.Ink),
                    new("Completion evidence / outcome", act.Evidence, Wide: true),
                ];
                // Meetings that discussed this action come first, then meetings linked to the
                // general register with id 0. Both go in one "Discussed at" section.
                var links = DiscussedAt(g, GovRegister.Plan, act.Id);
                links.AddRange(DiscussedAt(g, GovRegister.General, 0));   // the meetings that worked the whole plan
                read.Links.Add(new("Discussed at", links));
                read.HistTitle = "Progress updates";
                // Each update keeps its id and date through Update, and a state becomes a lead
                // such as "On track. ".
                read.History = act.Updates.Select(e => Update(e, e.State is not null ? e.State + ". " : null)).ToList();
                read.AddLabel = canEdit ? "Add an update" : null;
                read.CanEdit = canEdit;
                read.CanRedate = canEdit;
                break;
            }

            case "compliance" when g.Compliance(f.Id) is { } c:
            {
                // The state decides the tag, the band and the tone of the Next due field, while
                // days only feeds the band's wording.
                var state = g.State(c);
                var days = g.DaysTo(c.NextDue);
                read.Eyebrow = "Compliance · " + c.Frequency;
                read.Title = c.Requirement;
                read.Tag = GovernanceRules.Word(state);
                read.TagTone = GovernanceCentreRules.ToneOf(state);
                read.Sub = "Owned by " + g.Names(c.OwnerIds);
                // A current item has no band. For any other state, the band's tone follows the
                // state. The wording comes from two separate tests: the prefix depends on the
                // state, and the count on the sign of days. For example, days = -4 gives "4 days
                // ago" and days = 6 gives "In 6 days".
                if (state != ComplianceState.Current)
                {
                    read.Band = new(GovernanceCentreRules.ToneOf(state),
                        (state == ComplianceState.Overdue ? "Overdue since " : "Due ") + GovIndex.Day(c.NextDue),
                        (days < 0 ? $"{-days} days ago" : $"In {days} days")
                        + (c.Evidence is { Length: > 0 } ev ? " · evidence: " + ev.ToLowerInvariant() : ""),
                        canEdit ? "Record as done" : null, HoldAct.Compose);
                }
                read.Fields =
                [
                    new("Frequency", c.Frequency),
                    new("Owner", g.Names(c.OwnerIds)),
                    new("Next due", GovIndex.Day(c.NextDue), GovernanceCentreRules.ToneOf(state)),
                    new("Last done", c.LastDone is { } ld ? GovIndex.Day(ld) : null),
                    new("Evidence", c.Evidence, Wide: true),
                ];
                read.Links.Add(new("Discussed at", DiscussedAt(g, GovRegister.Compliance, c.Id)));
                read.HistTitle = "Done";
                // Unlike risk reviews, the state goes after the text, as in "Text. State", and any
                // attached file is kept on the entry.
                read.History = c.Done.Select(e => new Entry(GovIndex.Day(e.OnDate), e.Text + (e.State is not null ? ". " + e.State : ""), e.By, e.File)).ToList();
                read.AddLabel = canEdit ? "Record as done" : null;
                read.CanEdit = canEdit;
                break;
            }

            // This case has to stay before the general document case below, which matches any
            // document and would otherwise also catch resources.
            case "document" when g.Document(f.Id) is { Kind: GovDocumentKind.Resource } d:
            {
                var overdue = g.ReviewOverdue(d);
                // The band opens the first version that does not come from the file's own version
                // history. If there is no such version, or it has no file, the band is left out.
                var doc = d.Versions.FirstOrDefault(x => !x.FromHistory)?.File;
                read.Eyebrow = "Resource · " + d.Area;
                read.Title = d.Title;
                read.Tag = overdue ? "Check it is current" : "Current";
                read.TagTone = overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink;
                read.Sub = "Written by " + d.WrittenBy;
                if (doc is not null) read.Band = new(overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink,
                    doc.FileName, "The PDF people read in Policies", "Open", HoldAct.OpenFile, doc.Id);
                read.Fields =
                [
                    new("Kind", "Resource"),
                    new("Area", d.Area),
                    new("Written by", d.WrittenBy),
                    new("Check it is current by", d.NextReview is { } nr ? GovIndex.Day(nr) : "Not set", overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink),
                    new("Who reads it", PolicyAudienceRules.Word(d.Readers, d.BoardOnly)),
                    new("Staff and clients", PolicyAudienceRules.Line(d.Readers, d.BoardOnly, g.Centre.SeniorPositions, g.Centre.SeniorBasis)),
                ];
                read.Links.Add(new("Discussed at", DiscussedAt(g, GovRegister.Policy, d.Id)));
                read.CanEdit = canEdit;
                break;
            }

            // Covers every document that is not a resource. Here the current version is also the
            // first one not taken from history.
            case "document" when g.Document(f.Id) is { } d2:
            {
                var overdue = g.ReviewOverdue(d2);
                var current = d2.Versions.FirstOrDefault(x => !x.FromHistory);
                read.Eyebrow = GovernanceRules.Word(d2.Kind) + " · " + d2.Area;
                read.Title = d2.Title;
                read.Tag = overdue ? "Review overdue" : "Current";
                read.TagTone = overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink;
                // With no current version the sub line reads "No file yet". Otherwise it gives the
                // version word, who approved it and when.
                read.Sub = current is null ? "No file yet"
                    : GovernanceRules.VersionWord(current.Number) + " · approved by " + current.ApprovedBy
                      + " · " + GovIndex.Day(current.ApprovedOn);
                // A policy with its own text reads inline, so the band to its file only shows otherwise.
                bool policy = d2.Kind == GovDocumentKind.Policy;
                if (current?.File is { } cf && !(policy && current.HasText)) read.Band = new(
                    overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink,
                    cf.FileName, "Current version · approved " + GovIndex.Day(current.ApprovedOn),
                    "Open", HoldAct.OpenFile, cf.Id);
                read.Fields =
                [
                    new("Kind", GovernanceRules.Word(d2.Kind)),
                    new("Area", d2.Area),
                    new("Owner", g.OwnerOf(d2)),
                    new("Approved by", d2.ApprovedBy),
                    new("Next review", d2.NextReview is { } due ? GovIndex.Day(due) : "As required", overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink),
                ];
                // Index 3 places Authors after Owner and before Approved by. This depends on the
                // five fields set just above.
                if (g.AuthorsOf(d2) is { Length: > 0 } authors)
                    read.Fields.Insert(3, new("Authors", authors));
                // The audience fields are added after the optional Authors field, so they always
                // come last. Only policies get the staff and clients line.
                read.Fields.Add(new("Who reads it", PolicyAudienceRules.Word(d2.Readers, d2.BoardOnly)));
                if (d2.Kind == GovDocumentKind.Policy)
                    read.Fields.Add(new("Staff and clients", GovernanceRules.StaffReadLine(d2.BoardOnly, d2.Readers, d2.AcknowledgedOn,
                        g.Centre.SeniorPositions, g.Centre.SeniorBasis)));
                read.Links.Add(new("Discussed at", DiscussedAt(g, GovRegister.Policy, d2.Id)));
                read.HistTitle = "Versions";
                // Only the version at index 0 is called current; every later version that is not
                // from history reads as superseded. A policy version with its own text gets no
                // file, because its text is read inline.
                read.History = d2.Versions.Select((x, i) =>
                {
                    if (!x.FromHistory)
                        return new Entry(GovernanceRules.VersionWord(x.Number),
                            (i == 0 ? "Approved " + GovIndex.Day(x.ApprovedOn) + " · current"
                                    : "Approved " + GovIndex.Day(x.ApprovedOn) + " · superseded")
                            + (x.WhatChanged is { Length: > 0 } ch ? ". " + ch : ""),
                            x.ApprovedBy, policy && x.HasText ? null : x.File);
                    // A version that only survives in the file's own version history: it names its author
                    // and quotes the change note if there was one; there is no text to open.
                    var change = PolicyHistory.Line(x.FileVersion, null, x.ApprovedBy, x.WhatChanged);
                    // HistoryBy may be null, in which case the entry's Who is empty.
                    return new Entry(GovernanceRules.VersionWord(x.Number),
                        GovIndex.Day(x.ApprovedOn) + " · from the file's version history, no text"
                        + (change is { Length: > 0 } ? ". " + change : ""),
                        x.HistoryBy ?? "");
                }).ToList();
                // Policies get no upload label, even when the viewer may edit them.
                read.AddLabel = canEdit && !policy ? "Upload a new version" : null;
                read.CanEdit = canEdit;
                break;
            }

            case "action" when g.Action(f.Id) is { } a:
            {
                var overdue = g.Overdue(a);
                var mtg = g.Meeting(a.MeetingId);
                read.Eyebrow = "Board action " + GovernanceRules.ActionRef(a.Number);
                read.Title = a.What;
                // The tag is the status enum's name unless the action is overdue. The tone is Warn
                // when overdue, Good when complete, and Ink otherwise.
                read.Tag = overdue ? "Overdue" : a.Status.ToString();
                read.TagTone = overdue ? GovernanceCentreRules.Tone.Warn
                    : a.Status == GovActionStatus.Complete ? GovernanceCentreRules.Tone.Good
                    : GovernanceCentreRules.Tone.Ink;
                read.Sub = "Owned by " + g.Names(a.OwnerIds);
                // Only open actions get a band, and only board editors get the "Mark complete"
                // button.
                if (a.Status == GovActionStatus.Open)
                    read.Band = new(overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink,
                        (overdue ? "Overdue since " : "Due ") + GovIndex.Day(a.Due),
                        "Listed under matters arising at the next meeting",
                        canBoard ? "Mark complete" : null, HoldAct.Compose);
                read.Fields =
                [
                    new("Owner", g.Names(a.OwnerIds)),
                    new("Due", GovIndex.Day(a.Due), overdue ? GovernanceCentreRules.Tone.Warn : GovernanceCentreRules.Tone.Ink),
                    new("Status", a.Status + (a.ClosedOn is { } closed ? " · closed " + GovIndex.Day(closed) : "")),
                    new("Origin", mtg is null ? "Between meetings" : g.MeetingName(mtg.Id)),
                ];
                if (mtg is not null)
                {
                    // The action's item number is looked up in its meeting. If the item is gone,
                    // the link falls back to the meeting's title.
                    var item = mtg.Items.FirstOrDefault(i => i.Number == a.ItemNumber);
                    read.Links.Add(new("Raised at", [new(item is null ? GovIndex.Title(mtg) : "Item " + item.Number + " · " + item.Topic,
                        g.MeetingName(mtg.Id), "Open meeting", new("meeting", mtg.Id))]));
                }
                read.HistTitle = "Updates";
                // Only the state "Complete" adds a lead; any other state adds nothing.
                read.History = a.Updates.Select(e => Update(e, e.State == "Complete" ? "Complete. " : null)).ToList();
                read.AddLabel = canBoard ? "Add an update" : null;
                read.CanEdit = canBoard;
                read.CanRedate = canBoard;
                break;
            }

            case "interest" when g.Interest(f.Id) is { } interest:
            {
                read.Eyebrow = "Interest · " + g.Name(interest.PersonId);
                read.Title = interest.What;
                read.Tag = interest.CeasedOn is null ? "Current" : "Ceased";
                read.TagTone = interest.CeasedOn is null ? GovernanceCentreRules.Tone.Ink : GovernanceCentreRules.Tone.Quiet;
                read.Sub = "Declared " + GovIndex.Day(interest.Declared);
                read.Fields =
                [
                    new("Person", g.Name(interest.PersonId)),
                    new("Declared", GovIndex.Day(interest.Declared)),
                    new("How managed", interest.Managed, Wide: true),
                    new("Status", interest.CeasedOn is { } cd ? "Ceased · " + GovIndex.Day(cd) : "Current"),
                ];
                // Meetings are taken newest first, and each conflict recorded against this
                // interest becomes its own row, so one meeting can give several rows.
                read.Links.Add(new("Declared at meetings", g.Centre.Meetings.OrderByDescending(m => m.Date)
                    .SelectMany(m => m.Conflicts.Where(c => c.InterestId == interest.Id)
                        .Select(c => new LinkRow(g.MeetingName(m.Id), "Item " + c.ItemNumber + " · " + c.Managed, "Open meeting", new("meeting", m.Id))))
                    .ToList()));
                // History always starts with the declaration. When the interest has ceased, that
                // line is inserted in front, which keeps the list newest first.
                read.History = [new(GovIndex.Day(interest.Declared), "Declared", g.Name(interest.PersonId))];
                if (interest.CeasedOn is { } cWhen)
                    read.History.Insert(0, new(GovIndex.Day(cWhen),
                        "Ceased" + (interest.CeasedReason is { } reason ? ". " + reason : ""), g.Name(interest.PersonId)));
                // The "Mark ceased" option is only offered while the interest is still current.
                read.AddLabel = canBoard && interest.CeasedOn is null ? "Mark ceased" : null;
                read.CanEdit = canBoard;
                break;
            }

            case "resolution" when g.Resolution(f.Id) is { } res:
            {
                // Taking the larger of the two counts keeps the tag from ever showing more
                // signatures than the total. For example, 5 signatures and 4 directors read "5 of
                // 5". The tone stays Notice while fewer have signed than that total.
                var board = Math.Max(res.Signed.Count, g.Directors.Count());
                read.Eyebrow = "Written resolution " + res.Ref;
                read.Title = res.Subject;
                read.Tag = $"{res.Signed.Count} of {board} signed";
                read.TagTone = res.Signed.Count < board ? GovernanceCentreRules.Tone.Notice : GovernanceCentreRules.Tone.Ink;
                read.Sub = "Prepared by " + res.PreparedBy;
                if (res.File is { } rsf) read.Band = new(GovernanceCentreRules.Tone.Ink, rsf.FileName, "Signed copy", "Open", HoldAct.OpenFile, rsf.Id);
                read.Fields =
                [
                    new("Date", GovIndex.Day(res.Date)),
                    new("Prepared by", res.PreparedBy),
                    new("Subject", res.Subject, Wide: true),
                ];
                read.HistTitle = "Signatures";
                // Signed entries put the person's name in Text and "Signed" in Who. Each director
                // who is not in signedIds is then added as "Not signed", with Who left empty.
                var signedIds = res.Signed.Select(s => s.PersonId).ToHashSet();
                read.History = res.Signed.Select(s => new Entry(GovIndex.Day(s.SignedOn), g.Name(s.PersonId), "Signed"))
                    .Concat(g.Directors.Where(d => !signedIds.Contains(d.Id))
                        .Select(d => new Entry("Not signed", d.Name, "")))
                    .ToList();
                read.CanEdit = canBoard;
                break;
            }

            case "finance" when g.Finance(f.Id) is { } fin:
            {
                // If the decision that set this measure can't be found, the sub line says so and
                // no "Set by" link is added.
                var set = g.Decision(fin.SetByItemId);
                read.Eyebrow = "Board financial resilience";
                read.Title = fin.Measure;
                read.Sub = "Set by " + (set is null ? "a decision no longer in the minutes"
                    : set.Ref + " · " + g.MeetingName(set.Meeting.Id));
                read.Fields =
                [
                    new("Board setting", fin.Setting, Wide: true),
                    new("Monitoring and escalation", fin.Monitor, Wide: true),
                ];
                if (set is not null)
                    read.Links.Add(new("Set by", [new(set.Ref + " · " + set.Text, g.MeetingName(set.Meeting.Id), "Open meeting", new("meeting", set.Meeting.Id))]));
                read.HistTitle = "Changes";
                // Each change records an earlier setting, shown as "Was: …", with its state in
                // brackets when present.
                read.History = fin.Changes.Select(e => new Entry(GovIndex.Day(e.OnDate),
                    "Was: " + e.Text + (e.State is not null ? " (" + e.State + ")" : ""), e.By)).ToList();
                read.EditTitle = "Change this setting";
                read.CanEdit = canBoard;
                break;
            }

            // Also reached when the kind is known but the record wasn't found. All flags stay
            // false, so nothing can be edited or added.
            default:
                read.Title = "Not found";
                read.Sub = "This record is not in the register any more, or is not one you can see.";
                break;
        }

        // Removes sections with no rows, such as every "Discussed at" section when g.Board is
        // false, so callers never see an empty heading.
        read.Links = read.Links.Where(l => l.Rows.Count > 0).ToList();
        return read;
    }
}
