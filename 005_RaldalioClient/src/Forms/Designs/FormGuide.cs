namespace Raldalio.Client.Forms.Designs;

using Raldalio.Core.Forms;

/// <summary>
/// The guide shown with the thing being written: the stages to work through, what each one is for, where it is
/// done, and how far the form has got. Each step appears once the one before it is done, so a newcomer always
/// sees the next thing rather than every control the editor has.
///
/// It is judged from the draft alone, which is right for what the editor can know: whether people are asked
/// things is true of a draft too, and so is that it has been published. Whether it has actually been sent to
/// anyone, and whether someone has started it, need server counts the editor does not have.
/// </summary>
public sealed record FormGuideStage(string Name, string What, string Status, bool Done, FormGuideGo Go, string? Tab = null)
{
    /// <summary>The name of the control the stage talks about, for the question mark against it.</summary>
    public string GoLabel => Go switch
    {
        FormGuideGo.Preview => "Preview",
        FormGuideGo.Publish => "Publish",
        _ => "Go to " + Tab switch
        {
            "steps" => "Steps",
            "outcomes" => "Outcomes",
            "sending" => "Sending",
            "settings" => "Settings",
            "weeks" => "Weeks",
            _ => "Fields",
        },
    };
}

/// <summary>What the guide is looking at, for the designs a newcomer is most likely to be looking for.</summary>
public static class FormGuide
{
    /// <summary>What the design is, in one phrase, for the page and the list both.</summary>
    public static string? KindWord(FormDefinitionBody b)
    {
        // A held design gets no phrase, so it gets no guide either.
        if (b.IsHeld)
        {
            return null;
        }
        if (SurveyRules.IsSurvey(b))
        {
            return "A survey";
        }
        if (b.Weeks is not null)
        {
            return "Filled a week at a time";
        }
        if (FormSending.SendsOutside(b))
        {
            return "Sent to someone without a login";
        }
        // The order decides the phrase when more than one holds: a survey is named first, then
        // weeks, then sending outside.
        return FormCopy.CanCopy(b) ? "A form staff file" : null;
    }

    public static IReadOnlyList<FormGuideStage> Stages(FormDraftEditor ed, bool previewed)
    {
        var b = ed.Body;
        // Designs without a kind phrase, including held ones, get no guide at all, so DoneLine
        // reads "0 of 0 done".
        if (KindWord(b) is null)
        {
            return [];
        }
        var questions = Questions(b);
        var preview = new FormGuideStage(
            "Try it",
            SurveyRules.IsSurvey(b) ? "Answer it as they will. Nothing is saved." : "Fill it in as they will. Nothing is saved.",
            previewed ? "Tried" : "Not tried",
            previewed,
            FormGuideGo.Preview);
        var publish = Publish(ed, b);

        // Each kind returns its own stage list; the checks run in the same order as KindWord, so
        // the stages always match the phrase shown.
        if (SurveyRules.IsSurvey(b))
        {
            return
            [
                questions with { What = "One to a screen: choices, Yes or No, and written answers." },
                new FormGuideStage(
                    "Who it goes to",
                    "Whoever sends it picks everyone, some teams or named people. Set when answers are due.",
                    b.Survey is { } su ? Capital(SurveyRules.Noun(su.To, 2)) : "Not set",
                    b.Survey is not null,
                    FormGuideGo.Tab,
                    "sending"),
                new FormGuideStage(
                    "Who knows who answered",
                    "Anonymous, named, or the person answering chooses.",
                    b.Settings.Privacy switch
                    {
                        SurveyPrivacy.Named => "Named",
                        SurveyPrivacy.Choose => "They choose",
                        _ => "Anonymous",
                    },
                    true,
                    FormGuideGo.Tab,
                    "settings"),
                preview,
                publish,
            ];
        }

        if (b.Weeks is { } wk)
        {
            // Only acknowledgements that are on count; one counts as linked once its policy id is
            // not blank.
            var linked = b.AllFields().Where(f => f.Kind == FormFieldKind.Acknowledge && !f.Off).ToList();
            var read = linked.Count(f => f.PolicyId is not null);
            return
            [
                new FormGuideStage(
                    "Weeks",
                    "The weeks, how many days apart they open, and the people asked for when it starts, such as the buddy.",
                    Count(wk.List.Count, "week")
                        + (b.Named.Count > 0 ? " · " + string.Join(", ", b.Named.Select(n => n.Label)) : ""),
                    wk.List.Count > 0,
                    FormGuideGo.Tab,
                    "weeks"),
                questions with { What = "Week by week. Put each section in its week, or on every week." },
                Steps(b) with { What = "Who acts on each week, in order. A week with nothing for a step skips it." },
                .. linked.Count > 0
                    ? new[] { new FormGuideStage(
                        "Policies",
                        "Link each acknowledgement to its policy in Governance, so whoever fills it in can open it from the form.",
                        $"{read} of {linked.Count} linked", read == linked.Count, FormGuideGo.Tab, "fields") }
                    : [],
                publish,
            ];
        }

        if (FormSending.SendsOutside(b))
        {
            // Sending is done only with at least one message and every message approved; with none
            // it stays not done.
            var approved = b.Templates.Count(t => t.Approved);
            return
            [
                questions with { What = "What the person is asked. They fill it in on a phone, with no login." },
                new FormGuideStage(
                    "Sending",
                    "The link, the code, the privacy notice and the messages sent with it. Nothing is sent from a message until it is approved.",
                    b.Templates.Count > 0 ? $"{approved} of {b.Templates.Count} approved" : "No messages yet",
                    b.Templates.Count > 0 && approved == b.Templates.Count,
                    FormGuideGo.Tab,
                    "sending"),
                Steps(b) with { What = "Who reads it once it comes back." },
                preview,
                publish,
            ];
        }

        // No chosen positions means everyone can file it, so this stage is always done.
        var filed = b.Settings.FiledByPositionIds.Count;
        return
        [
            questions,
            Steps(b),
            new FormGuideStage(
                "How it ends",
                "Closed is there already, with Withdrawn and Cancelled. Add Declined, or another ending, when a step can end it another way.",
                Count(b.Outcomes.Count, "outcome"),
                b.Outcomes.Any(o => o.Result == FormResult.Closed),
                FormGuideGo.Tab,
                "outcomes"),
            new FormGuideStage(
                "Who files it",
                "Everyone can file it until you choose positions. Say whether it is about a client.",
                filed == 0 ? "Everyone" : Count(filed, "position"),
                true,
                FormGuideGo.Tab,
                "settings"),
            preview,
            publish,
        ];
    }

    /// <summary>"2 of 5 done", the one that says where it stands.</summary>
    public static string DoneLine(IReadOnlyList<FormGuideStage> stages) =>
        $"{stages.Count(s => s.Done)} of {stages.Count} done";

    /// <summary>The first stage not yet done: where a newcomer should be looking next.</summary>
    public static int Current(IReadOnlyList<FormGuideStage> stages)
    {
        // FindIndex gives -1 when every stage is done; the last stage is then current, and an
        // empty list gives 0 rather than -1.
        var next = stages.ToList().FindIndex(s => !s.Done);
        return next < 0 ? Math.Max(0, stages.Count - 1) : next;
    }

    private static FormGuideStage Questions(FormDefinitionBody b)
    {
        // Headings and paragraphs ask nothing, so they are left out of the question count.
        var asked = b.AllFields().Count(f => !f.Off
            && f.Kind is not (FormFieldKind.Heading or FormFieldKind.Paragraph));
        return new FormGuideStage(
            "Questions",
            "Add the questions, in sections. A section can belong to a step, for whoever acts there.",
            asked == 0 ? "No questions yet" : Count(asked, "question"),
            asked > 0,
            FormGuideGo.Tab,
            "fields");
    }

    private static FormGuideStage Steps(FormDefinitionBody b) => new(
        "Who acts",
        "Add a step for each person who reads it after it is filed: their manager, a team leader, a group. "
            + "With no steps it closes when it is filed.",
        b.Steps.Count == 0 ? "No steps: it closes when filed" : Count(b.Steps.Count, "step"),
        b.Steps.Count > 0,
        FormGuideGo.Tab,
        "steps");

    /// <summary>Publish, said plainly: there is no finish button, only this.</summary>
    private static FormGuideStage Publish(FormDraftEditor ed, FormDefinitionBody b)
    {
        // A design counts as published only while the draft matches it; any unsaved change turns
        // the stage back to not done and shows the next version number.
        var published = ed.PublishedVersion is not null && !ed.HasChanges;
        var what =
            b.Weeks is not null
                ? "Inductions started after this use the new version. Ones under way keep theirs."
                : SurveyRules.IsSurvey(b) || FormSending.SendsOutside(b)
                    ? "Nobody can send it until it is published. Later changes go out as a new version."
                    : "Nobody can file it until it is published. Later changes go out as a new version.";
        return new FormGuideStage(
            "Publish",
            what,
            published ? $"Published v{ed.PublishedVersion}" : ed.PublishedVersion is null ? "Not published" : $"Draft v{ed.NextVersion}",
            published,
            FormGuideGo.Publish);
    }

    /// <summary>
    /// Only exactly one takes the singular: 0 gives "0 steps", 1 gives "1 step".
    /// </summary>
    private static string Count(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";

    /// <summary>
    /// An empty string is returned as it is, so s[0] is never read on it.
    /// </summary>
    private static string Capital(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];
}

/// <summary>Moving a choice in a list, kept out of the held list so it can be tested.</summary>
public static class FormOptionOrder
{
    /// <summary>The list with one option moved up or down, or unchanged when there is nowhere to move it to.</summary>
    public static List<FormOptionDef> Move(IReadOnlyList<FormOptionDef> options, int at, int by)
    {
        var to = at + by;
        // Out-of-range positions return an unchanged copy rather than throwing, so a move past
        // either end does nothing: moving the first option up, with at 0 and by -1, gives to = -1.
        return at < 0 || at >= options.Count || to < 0 || to >= options.Count
            ? options.ToList()
            : Lists.Move(options.ToList(), at, by);
    }

    /// <summary>The list with one option dropped in front of another: the one dragging down it to where it lands.</summary>
    public static List<FormOptionDef> MoveTo(IReadOnlyList<FormOptionDef> options, int from, int before)
    {
        // before may equal the count, meaning after the last option; anything outside returns an
        // unchanged copy.
        if (from < 0 || from >= options.Count || before < 0 || before > options.Count)
        {
            return options.ToList();
        }
        // Removing the dragged option first shifts every later index down by one, so a drop in
        // front of a later option lands one place earlier: from 1 before 4 in five options ends at
        // index 3.
        var to = before > from ? before - 1 : before;
        // Dropping an option in front of itself, or in front of the one just after it, leaves the
        // order as it was.
        if (to == from)
        {
            return options.ToList();
        }
        var moved = options[from];
        return Lists.Insert(Lists.Remove(options.ToList(), from), to, moved);
    }
}
