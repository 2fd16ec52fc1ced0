/*
 * Rebuilds a stored service agreement, given as rows of sections and goals, into an
 * AgreementDocument, and renders that document as HTML. Read walks the sections in SortOrder and
 * hands each kind to a parser: ParseTitle, Blocks, PlanBlocks, OutcomeBlocks, ParseGoals or the
 * stored goals. For each piece it keeps, Read appends an AgreementPart, so the part list records
 * reading order while the clause, about, group and loose lists hold the content those parts index
 * into. WithHeadings then adds and drops headings on that list, and ToHtml walks Layout's parts in
 * order. Consecutive first-generation template rows share one OldRun, which any other kind of
 * section ends. TitleContent and GroupContent write the text forms that ParseTitle and ParseGoals
 * read back.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// Turns one stored agreement - its sections and goals - back into the
/// document it was sent from.
///
/// <para>
/// Nothing here touches a database or a request: the sections and goals go in
/// already read, so every caller reads the same rows into the same document.
/// </para>
/// </summary>
public static partial class AgreementDocumentReader
{
    /// <summary>
    /// The signing line, supplied when no section of the agreement already
    /// says it.
    /// </summary>
    public const string SignIntro =
        "The following parties have signed this document electronically and " +
        "acknowledge that they understand and accept this Service Agreement and Personal Plan.";

    /// <summary>
    /// What <see cref="SignIntro"/> is checked against.
    /// </summary>
    private const string SignIntroWords = "have signed this document electronically";

    // The old kinds carry neither heading, so these stand in for them.
    private const string TermsHeading = "Terms and conditions";
    private const string PlanHeading = "My support plan";

    // A content line that asks for the next part to begin a new page.
    private const string PageBreakMarker = "PAGEBREAK";

    /// <summary>
    /// Builds the agreement's document from the sections and goals that make it.
    ///
    /// <para>
    /// The sections may come in any order; they are read by their stored
    /// <see cref="StoredSection.SortOrder"/>.
    /// </para>
    /// </summary>
    public static AgreementDocument Read(
        string provider,
        string service,
        string agreementType,
        IEnumerable<StoredSection> sections,
        IEnumerable<StoredGoal> goals)
    {
        // OrderBy is a stable sort, so sections sharing a SortOrder keep the order the caller
        // passed them in. Clause numbers, goal renumbering and the part order all follow from this
        // order.
        var ordered = sections.OrderBy(s => s.SortOrder).ToList();
        // Materialised once because each goal section below filters the whole list again, and
        // ParseGoals looks statements up in it to recover goal ids.
        var storedGoals = goals.ToList();

        // These lists hold the content, and parts only records a kind and an index into them. Each
        // AddPart call therefore comes before the matching Add, so that it captures the index the
        // new item is about to take.
        List<AgreementTitleField> title = [];
        var clauses = new List<AgreementClause>();
        var about = new List<AgreementAbout>();
        var groups = new List<AgreementGoalBlock>();
        var other = new List<AgreementLoose>();

        // The layout is collected as it is read, rather than derived afterwards.
        var parts = new List<AgreementPart>();

        // The latest part heading, sentence-cased. PlanTitle compares a plan section's title
        // against it so a title is not printed twice. Only header sections change it.
        string partHeading = null;
        OldRun run = new();

        // The domain label last written as a Domain part. Domain() skips a name equal to it,
        // ignoring case, and setting it to null forces the next domain name to be written again
        // even if it repeats.
        string domain = null;

        foreach (var section in ordered)
        {
            if (IsFirstGeneration(section.Type))
            {
                // Template rows fold into the shared run and add their own Heading and Loose parts
                // directly to the part list.
                FirstGeneration(section, run, parts, other);
                domain = null;
                continue;
            }

            // Any other section closes an open template run. A later template row with the same
            // title then starts a fresh heading and card instead of appending to a card from
            // before this section. End leaves BreakNext set, so a pending page break waits for the
            // next template heading or card.
            run.End();

            switch (section.Type)
            {
                // Neither kind adds a part. A signature block's text still counts in the
                // signing-words scan below, because that scan covers every ordered section.
                case SaSectionType.SignatureBlock:
                case SaSectionType.PageBreak:
                    continue;

                case SaSectionType.TitlePage:
                    // Fields accumulate across title pages and get no part, because ToHtml writes
                    // them above the laid-out parts.
                    title.AddRange(ParseTitle(section.Content));
                    continue;

                case SaSectionType.Clause:
                    // Clauses are numbered from 1 in reading order; for example, the third clause
                    // read gets Number 3 and part index 2.
                    AddPart(AgreementPartKind.Clause, clauses.Count, ref parts);
                    clauses.Add(new(clauses.Count + 1, section.Title ?? string.Empty,
                        Blocks(section.Content)));
                    continue;

                case SaSectionType.AboutMeLegacy:
                    if (string.IsNullOrWhiteSpace(section.Content))
                        continue;
                    // When About sections are consecutive, AddPart widens the previous About part
                    // instead of adding one. Three in a row thus become a single part with Count
                    // 3, drawn under one About Me heading. Blank about sections add nothing, and
                    // the sub-heading is preferred over the title.
                    AddPart(AgreementPartKind.About, about.Count, ref parts);
                    about.Add(new(section.SubHeading ?? section.Title ?? string.Empty,
                        section.Content.Trim()));
                    continue;

                case SaSectionType.PersonalPlanHeader:
                case SaSectionType.SupportPlanHeader:
                case SaSectionType.PartHeader:
                    // Each header replaces the current heading. WithHeadings later drops it if
                    // another heading or the end of the parts follows directly. Clearing the
                    // domain makes the first domain under the new heading print its name even if
                    // it matches the previous one.
                    partHeading = HeadingOf(section);
                    parts.Add(new(AgreementPartKind.Heading, 0, 1, partHeading));
                    domain = null;
                    continue;

                case SaSectionType.DomainHeader:
                    // A domain header adds only a Domain part, and only when its name differs from
                    // the current domain. The title is preferred, and the sub-heading is used when
                    // the title is null.
                    Domain(section.Title ?? section.SubHeading, ref parts, ref domain);
                    continue;
            }

            if (IsPlanSection(section.Type))
            {
                // A plan section with no content adds nothing, not even its domain label.
                if (string.IsNullOrWhiteSpace(section.Content))
                    continue;

                // Domain-slot sections print their domain name as a Domain part. Other plan
                // sections clear the domain, so a later domain is labelled again.
                var subHeading = ClientAgreementRules.IsDomainSlot(section.Type);

                if (subHeading)
                    Domain(section.Title, ref parts, ref domain);
                else
                    domain = null;

                // Under a domain, the title is already shown as the domain label, so the card
                // takes the sub-heading. Otherwise PlanTitle chooses; for example, title "Risks",
                // sub-heading "Falls" and current heading "My support plan" give ("Risks",
                // "Falls").
                var (cardTitle, covers) = subHeading
                    ? (section.SubHeading ?? section.Title ?? string.Empty, (string)null)
                    : PlanTitle(section, partHeading);
                // Outcome sections are first tried as "Where are we?" pairs. OutcomeBlocks returns
                // null when the content is not in that shape, and then the plain plan rendering is
                // used. Support-needs sections get their "Safeguards:" lines boxed, and only
                // domain outcomes drop their "**Domain:**" line.
                var blocks = section.Type is SaSectionType.DomainOutcomes or SaSectionType.Outcomes
                    ? OutcomeBlocks(section.Content, section.Type == SaSectionType.DomainOutcomes) ?? PlanBlocks(
                        section.Content,
                        section.Type == SaSectionType.DomainOutcomes,
                        section.Type is SaSectionType.DomainSupportNeeds or SaSectionType.SupportNeeds)
                    : PlanBlocks(
                        section.Content,
                        section.Type == SaSectionType.DomainOutcomes,
                        section.Type is SaSectionType.DomainSupportNeeds or SaSectionType.SupportNeeds);

                AddPart(AgreementPartKind.Loose, other.Count, ref parts);

                // A covers line, when there is one, leads the card as a Label block ahead of the
                // content blocks.
                other.Add(new(
                    cardTitle,
                    covers == null ? blocks :
                    [
                        new(false, covers, [], AgreementBlockTone.Label),
                        .. blocks
                    ]));
                continue;
            }

            // For a domain slot, a stored goal must also share the section's DomainId, unless the
            // section has no DomainId, in which case every goal of the section's type matches. For
            // example, a section with DomainId 4 takes only goals whose GroupType is its type and
            // whose DomainId is 4. Non-domain sections ignore DomainId.
            var domainGoals = ClientAgreementRules.IsDomainSlot(section.Type);
            var matches = storedGoals.Where(g =>
                g.GroupType == (int)section.Type &&
                (!domainGoals || section.DomainId == null || g.DomainId == section.DomainId)).ToList();

            var group = ClientAgreementRules.GroupOfSection(section.Type);

            // Stored goals take precedence over the section's text. When the section maps to a
            // goal group and has matching goals, its content is never parsed.
            if (group != null && matches.Count > 0)
            {
                if (domainGoals)
                    Domain(section.Title, ref parts, ref domain);

                // The columns the section prints; a column that isn't printed
                // comes back empty.
                var fields = AgreementPrintFields.Resolve(section.Type, section.PrintFields);

                // Goals without a number sort after the numbered ones and keep number 0. Keep then
                // empties every field that the resolved print fields leave out.
                var goalsOf = matches.OrderBy(g => g.GoalNumber ?? int.MaxValue)
                    .Select(g => Keep(new AgreementGoal(
                        g.GoalNumber ?? 0,
                        g.GoalId,
                        g.Statement?.Trim() ?? string.Empty,
                        g.Starting?.Trim() ?? string.Empty,
                        Lines(g.WhatStaffDo),
                        Lines(g.Safeguards),
                        g.Closing?.Trim() ?? string.Empty),
                        fields))
                    .ToList();

                AddPart(AgreementPartKind.Group, groups.Count, ref parts);
                groups.Add(new(
                    group.Value,
                    ClientAgreementRules.GroupTitle(group.Value),
                    goalsOf));
                continue;
            }

            // With no stored goals to use, goals are parsed from the section text, but only when
            // the type maps to at least one group. The first of those groups becomes the new
            // group's kind.
            var classifications = ClientAgreementRules.GroupsOf(section.Type);

            if (classifications is [var only, ..])
            {
                // The stored goals are passed only so parsed goals can recover a GoalId by their
                // statement. A goal whose statement matches none gets id 0.
                var parsed = ParseGoals(section.Content, storedGoals);

                if (parsed is { Count: > 0 })
                {
                    // Heading priority: the mapped group's title first. Otherwise a domain slot
                    // uses its sub-heading, and any other section uses its title, then its
                    // sub-heading. "Completed goals" is used when all of these are null.
                    var heading = ClientAgreementRules.GroupOfSection(section.Type) is { } classified
                        ? ClientAgreementRules.GroupTitle(classified)
                        : (domainGoals ? section.SubHeading : section.Title ?? section.SubHeading)
                        ?? "Completed goals";

                    // A domain's goal groups always stand on their own; elsewhere
                    // goals under the same title join the group already read.
                    var existing = domainGoals ? -1 : groups.FindIndex(b => b.Title == heading);
                    if (domainGoals)
                        Domain(section.Title, ref parts, ref domain);

                    if (existing < 0)
                    {
                        AddPart(AgreementPartKind.Group, groups.Count, ref parts);
                        groups.Add(new(only, heading, parsed));
                    }
                    else
                    {
                        // Merged goals are renumbered 1..n over the joined list, whatever numbers
                        // the text carried; two goals already held plus two parsed become 1 to 4.
                        // No part is added, because the group's existing part already points here.
                        groups[existing] = groups[existing] with
                        {
                            Goals = Renumber(groups[existing].Goals.Concat(parsed)),
                        };
                    }
                    continue;
                }
            }

            // Any remaining section with content becomes a loose card built by the line-by-line
            // Blocks reader. Empty ones vanish.
            if (string.IsNullOrWhiteSpace(section.Content))
                continue;

            AddPart(AgreementPartKind.Loose, other.Count, ref parts);
            other.Add(new(
                section.Title ?? section.SubHeading ?? string.Empty,
                Blocks(section.Content)));
        }

        // The scan ignores case and looks at the content of every section, skipped ones included.
        var hasSignature = ordered.Any(
            s => s.Content?.Contains(SignIntroWords, StringComparison.OrdinalIgnoreCase) == true);

        // WithHeadings runs once on the finished part list, so its heading rules see every part in
        // order.
        return new(
            provider, service, agreementType,
            title, clauses, about, groups, other,
            // No intro at all for a document that carries its own.
            hasSignature ? string.Empty : SignIntro,
            WithHeadings(parts));
    }

    /// <summary>
    /// Only these two kinds take the first-generation path; every other kind goes through the
    /// switch and the later checks in Read.
    /// </summary>
    private static bool IsFirstGeneration(SaSectionType type) =>
        type is SaSectionType.TemplateBeforePlan or SaSectionType.TemplateAfterPlan;

    /// <summary>
    /// A first-generation row: rows under one title share one heading, and
    /// consecutive rows with the same sub-heading fold into one loose card
    /// unless a page break was asked for between them.
    /// </summary>
    private static void FirstGeneration(
        StoredSection section, OldRun run,
        List<AgreementPart> parts, List<AgreementLoose> other)
    {
        // A row whose whole content is the marker, ignoring case and surrounding space, only arms
        // a break for the next heading or card and adds nothing itself. A marker inside longer
        // content is dropped by Blocks instead.
        if (string.Equals(section.Content?.Trim(), PageBreakMarker,
            StringComparison.OrdinalIgnoreCase))
        {
            run.BreakNext = true;
            return;
        }

        // The row's own flag arms the break too. The break lands on this row's heading if it
        // starts one, and otherwise on its card.
        if (section.PageBreakBefore)
            run.BreakNext = true;

        // Titles are compared after whitespace runs collapse and ignoring case, so "Service
        // terms" and "service terms" continue one run.
        var title = OneLine(section.Title);
        var sameTitle = run.Title != null &&
            string.Equals(run.Title, title, StringComparison.OrdinalIgnoreCase);

        if (!sameTitle)
        {
            run.End();
            run.Title = title;

            // A run with an empty title gets no heading but still records "" as its title, so
            // following untitled rows stay in the same run.
            if (title.Length > 0)
            {
                parts.Add(new(AgreementPartKind.Heading, 0, 1, SentenceCase(title), run.BreakNext));
                run.BreakNext = false;
            }
        }

        var sub = OneLine(section.SubHeading);
        var body = Blocks(section.Content);

        // A row with neither text nor sub-heading adds no card, though it may already have started
        // a heading above.
        if (body.Count == 0 && sub.Length == 0)
            return;

        // A row folds into the current card only when a card exists, no break is pending, and the
        // sub-heading matches ignoring case. For example, two rows both sub-headed "Fees" under
        // one title give one card holding both rows' blocks.
        if (run.Loose >= 0 && !run.BreakNext &&
            string.Equals(run.Sub, sub, StringComparison.OrdinalIgnoreCase))
        {
            other[run.Loose] = other[run.Loose] with
            {
                Blocks = [.. other[run.Loose].Blocks, .. body],
            };
            return;
        }

        // Otherwise a new card titled by the sub-heading starts and takes any pending break. The
        // run remembers the card's index and sub-heading for the next row.
        parts.Add(new(AgreementPartKind.Loose, other.Count, 1, null, run.BreakNext));
        other.Add(new(sub, body));

        run.Loose = other.Count - 1;
        run.Sub = sub;
        run.BreakNext = false;
    }

    /// <summary>
    /// Collapses every whitespace run to one space and trims; null gives an empty string.
    /// </summary>
    private static string OneLine(string text) =>
        WhiteSpace().Replace(text ?? string.Empty, " ").Trim();

    /// <summary>
    /// A plan section's heading and, where its sub-heading says something the
    /// heading does not, what it covers.
    /// </summary>
    private static (string Heading, string Covers) PlanTitle(StoredSection s, string heading)
    {
        // Cases in order: a missing sub-heading, or one equal to the title, gives the title, or
        // the sub-heading if the title is empty. A missing title gives the sub-heading. A title
        // that differs from the part heading, or any title when there is no part heading, keeps
        // the title and returns the sub-heading as covers.
        var subHeading = OneLine(s.SubHeading);
        var sectionTitle = OneLine(s.Title);

        if (subHeading.Length == 0 ||
            string.Equals(sectionTitle, subHeading, StringComparison.OrdinalIgnoreCase))
            return (sectionTitle.Length > 0 ? sectionTitle : subHeading, null);

        if (sectionTitle.Length == 0)
            return (subHeading, null);

        // A title that repeats the part heading gives way to the sub-heading. For example, title
        // "MY GOALS" under heading "My goals" with sub-heading "Health" returns ("Health", null).
        if (heading == null || !string.Equals(SentenceCase(sectionTitle), heading, StringComparison.OrdinalIgnoreCase))
            return (sectionTitle, subHeading);

        return (subHeading, null);
    }

    /// <summary>What a part heading section is drawn under.</summary>
    private static string HeadingOf(StoredSection s) =>
        s.Type == SaSectionType.SupportPlanHeader
            ? PlanHeading
            : SentenceCase((s.Title ?? s.SubHeading) is { Length: > 0 } name ? name : PlanHeading);

    /// <summary>
    /// The parts with a Terms and conditions heading before the first clause
    /// and a My support plan heading before the plan, where none is there
    /// already. A heading with nothing under it is dropped, and its page break
    /// passes to the next part that is kept.
    /// </summary>
    private static IReadOnlyList<AgreementPart> WithHeadings(List<AgreementPart> parts)
    {
        List<AgreementPart> result = new(parts.Count + 2);
        // headed means some heading has been emitted, so clauses need no Terms heading. planHeaded
        // means the plan content since the last kept heading already has a heading over it.
        var headed = false;
        var planHeaded = false;

        // A page break carried from a dropped heading to the next part.
        var owed = false;

        for (var i = 0; i < parts.Count; i++)
        {
            var part = parts[i];

            if (part.Kind == AgreementPartKind.Heading)
            {
                // For example, [Heading A with a break, Heading B, Clause] keeps only B, and B
                // takes A's break.
                if (i + 1 == parts.Count || parts[i + 1].Kind == AgreementPartKind.Heading)
                {
                    owed |= part.BreakBefore;
                    continue;
                }

                // A kept heading covers what follows, so no Terms heading is added after it. Plan
                // content directly after it needs no extra plan heading either.
                headed = true;
                planHeaded = false;
            }

            else if (part.Kind == AgreementPartKind.Clause && !headed)
            {
                // A clause reached before any heading gets the Terms heading once; later clauses
                // find headed already set.
                Emit(new(AgreementPartKind.Heading, 0, 1, TermsHeading), ref result, ref owed);
                headed = true;
            }

            else if (part.Kind is AgreementPartKind.About or AgreementPartKind.Group
                or AgreementPartKind.Domain && !planHeaded)
            {
                // The first About, Group or Domain part since the last kept heading gets a plan
                // heading, unless the part just emitted is itself a heading. For example, [Heading
                // X, Clause, Group] gains "My support plan" between the clause and the group,
                // while [Heading X, Group] does not.
                if (result.Count == 0 || result[^1].Kind != AgreementPartKind.Heading)
                    Emit(new(AgreementPartKind.Heading, 0, 1, PlanHeading), ref result, ref owed);

                planHeaded = true;
                headed = true;
            }

            Emit(part, ref result, ref owed);
        }

        return result;
    }

    private static void Emit(AgreementPart part, ref List<AgreementPart> result, ref bool owed)
    {
        // An owed break is moved onto the emitted part and then cleared whether or not it was
        // needed. A part that already breaks is added unchanged.
        result.Add(!owed || part.BreakBefore ? part : part with { BreakBefore = true });
        owed = false;
    }

    /// <summary>
    /// The ordered parts a rendering walks: the document's own parts, or, where
    /// it has none, the clauses, the loose cards and then the plan.
    /// </summary>
    public static IReadOnlyList<AgreementPart> Layout(AgreementDocument doc)
    {
        // A document with any parts uses them as they are. The fallback below serves only
        // documents without a part list, and it writes no domain labels and no page breaks.
        if (doc.Parts is [_, ..] laid) return laid;

        List<AgreementPart> parts = [];

        if (doc.Clauses.Count > 0)
        {
            parts.Add(new(AgreementPartKind.Heading, 0, 1, TermsHeading));
            parts.AddRange(doc.Clauses.Select((_, i) => new AgreementPart(AgreementPartKind.Clause, i, 1)));
        }

        parts.AddRange(doc.Other.Select((_, i) => new AgreementPart(AgreementPartKind.Loose, i, 1)));

        if (doc.About.Count > 0 || doc.Groups.Count > 0)
        {
            parts.Add(new(AgreementPartKind.Heading, 0, 1, PlanHeading));

            // All about entries go into one part, so they render under a single About Me heading.
            if (doc.About.Count > 0)
                parts.Add(new(AgreementPartKind.About, 0, doc.About.Count));

            parts.AddRange(doc.Groups.Select((_, i) => new AgreementPart(AgreementPartKind.Group, i, 1)));
        }

        return parts;
    }

    /// <summary>
    /// A heading in sentence case: an all-capitals phrase is lowered, and
    /// capitalised words after the first are lowered, then the first letter is
    /// raised.
    /// </summary>
    public static string SentenceCase(string words)
    {
        var text = words.Trim();
        if (text.Length == 0) return text;

        // Only a phrase of several words, with letters and no lowercase, counts as all capitals. A
        // lone "HOURS" stays as it is, while "SERVICE DETAILS" becomes "service details" and then
        // "Service details".
        if (text.Contains(' ') && text.Any(char.IsLetter) && !text.Any(char.IsLower))
            text = text.ToLower(NzCulture.Nz);
        else
            text = string.Join(' ', text.Split(' ')
                .Select((word, i) => i > 0 && KeepsCase(word) ? word.ToLower(NzCulture.Nz) : word));

        // Only the first character is raised; the rest stays as the steps above left it.
        return char.ToUpper(text[0], NzCulture.Nz) + text[1..];
    }

    /// <summary>Title fields written as a title page's content, one "Label: value" per line.</summary>
    public static string TitleContent(IEnumerable<(string Label, string Value)> fields) =>
        string.Join("\n", fields.Select(f => f.Label + ": " + f.Value));

    /// <summary>Goals written as a goal section's content, in the form <see cref="ParseGoals"/> reads.</summary>
    public static string GroupContent(IEnumerable<AgreementGoal> goals, AgreementGoalGroup? group = null)
    {
        var lines = new List<string>();

        foreach (var goal in goals)
        {
            // Each goal becomes a bold numbered head, one labelled line per non-empty field and a
            // blank separator. Extra staff or safeguard items follow on unlabelled lines, which
            // ParseGoals keeps in the same field. A statement ending in ":" would be read back as
            // a label, not a goal.
            lines.Add($"**Goal {goal.Number}: {goal.Statement}**");
            if (goal.Starting.Length > 0) lines.Add("**Where we are starting:** " + goal.Starting);
            if (goal.Staff.Count > 0) lines.Add("**What staff do:** " + string.Join("\n", goal.Staff));
            if (goal.Safeguards.Count > 0) lines.Add("**Safeguards:** " + string.Join("\n", goal.Safeguards));
            // Both closing labels map back to the closing field in ParseGoals, and the group
            // decides which label is written.
            if (goal.Closing.Length > 0) lines.Add("**" + ClosingHeading(group) + ":** " + goal.Closing);
            lines.Add(string.Empty);
        }

        return string.Join("\n", lines).TrimEnd();
    }

    /// <summary>The label over a goal's closing sentence.</summary>
    public static string ClosingHeading(AgreementGoalGroup? group) =>
        group == AgreementGoalGroup.Achieved ? "What was achieved" : "Why it stopped";

    /// <summary>
    /// Replaces "{{{Token}}}" placeholders with their values, then any bare
    /// token name of two or more capitals standing as a word of its own.
    /// </summary>
    public static string Resolve(string content, IReadOnlyDictionary<string, string> tokens)
    {
        // Placeholders whose name is not in tokens are left as written. With ServiceName mapped to
        // "Home care", "{{{ServiceName}}} and ServiceName" becomes "Home care and Home care",
        // while "{{{Other}}}" stays.
        var text = TokenPattern().Replace(content ?? string.Empty,
            m => tokens.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);

        // A bare name is replaced only when it has at least two capital letters and touches no
        // word character or brace, so "MyServiceNames" and "{ServiceName}" are left alone. "$" in
        // the value is doubled so Regex.Replace writes it literally.
        foreach (var (name, value) in tokens.Where(t => t.Key.Count(char.IsUpper) >= 2))
            text = Regex.Replace(text, @"(?<![\w{])" + Regex.Escape(name) + @"(?![\w}])", value.Replace("$", "$$"));

        return text;
    }

    [GeneratedRegex(@"\{\{\{(\w+)\}\}\}")]
    private static partial Regex TokenPattern();

    private static bool IsPlanSection(SaSectionType type) =>
        type is SaSectionType.FundingLegacy
            or SaSectionType.DomainStrengths
            or SaSectionType.DomainOutcomes
            or SaSectionType.DomainOutcomeProgress
            or SaSectionType.DomainSupportNeeds
            or SaSectionType.DomainRisks
            or SaSectionType.ReviewSummary
            or SaSectionType.PlannedPurchases
            or SaSectionType.Outcomes
            or SaSectionType.Risks
            or SaSectionType.SupportNeeds;

    /// <summary>
    /// A plan section's text as blocks: bold lines as labels, "›" lines as
    /// notes, and, where asked, "Safeguards:" lines opening a list of their own.
    /// </summary>
    public static IReadOnlyList<AgreementBlock> PlanBlocks(
        string content, bool dropDomainLine = false, bool safeguardBoxes = false)
    {
        List<AgreementBlock> blocks = [];
        // items is the open safeguards list. It is the same list object the Safeguards block
        // holds, so lines added to it later appear in that block.
        List<string> items = null;

        foreach (var raw in (content ?? string.Empty).Replace("\r\n", "\n").Split('\n')
            .Select(l => l.Trim()))
        {
            // Blank lines are skipped, so they never end a safeguards list.
            if (raw.Length == 0 || (dropDomainLine && raw.StartsWith("**Domain:**", StringComparison.Ordinal)))
                continue;

            // A rule or a new bold label ends the safeguards list.
            if (raw == "---" ||
                (raw.StartsWith("**", StringComparison.Ordinal) && !SafeguardLine().IsMatch(raw)))
                items = null;

            if (raw == "---")
                continue;

            // With boxes on, a line such as "Safeguards: a" or "⚠ **Safeguards:** a" opens a new
            // Safeguards block, and the text after the colon becomes its first item.
            if (safeguardBoxes &&
                SafeguardLine().Match(raw) is { Success: true } s)
            {
                items = [];
                blocks.Add(new(true, string.Empty, items, AgreementBlockTone.Safeguards));
                var first = SafeguardItem(s.Groups["r"].Value);
                if (first is { Length: > 0 }) items.Add(first);
                continue;
            }

            // While a list is open, every other line becomes an item with bullet marks stripped.
            // For example, "Safeguards:", "- Two staff", "- Check in" gives one block with two
            // items.
            if (items is not null)
            {
                var item = SafeguardItem(raw);
                if (item is { Length: > 0 }) items.Add(item);
                continue;
            }

            // The tone comes from the raw line: a leading "**" gives a label, a leading "›" gives
            // Meta, and anything else is body text. The marks themselves are removed from the
            // text.
            var text = Clean(raw).TrimStart('›', '⚠').Trim();
            if (text.Length == 0) continue;

            blocks.Add(new(false, text, [],
                raw.StartsWith("**", StringComparison.Ordinal) ? AgreementBlockTone.Label
                : raw.StartsWith('›') ? AgreementBlockTone.Meta : AgreementBlockTone.Body));
        }

        // A safeguards heading that gathered no items is dropped.
        return blocks.Where(b => b.Tone != AgreementBlockTone.Safeguards || b.Items.Count > 0).ToList();
    }

    /// <summary>
    /// Pairs each "Where are we?" with the "How can we get there?" or "How can
    /// we stay here?" that follows it, under its domain line. Returns
    /// <see langword="null"/> when the content is not written in that shape.
    /// </summary>
    public static IReadOnlyList<AgreementBlock> OutcomeBlocks(string content, bool dropDomainLine)
    {
        List<AgreementBlock> blocks = [];
        string domain = null;
        string towardHeading = null;
        List<string> now = null;
        List<string> toward = null;
        List<string> at = null;
        // now and toward collect the two halves of the current pair, and at points at whichever
        // half receives plain lines. tagged records that at least one pair heading was seen.
        var tagged = false;

        void Flush()
        {
            // The pending pair is written as one Outcome block when either half has lines, titled
            // by the current domain. The pair and the pointer are then cleared, but the domain
            // stays for later pairs.
            var nowText = now is { Count: > 0 } ? string.Join("\n", now) : null;
            var towardText = toward is { Count: > 0 } ? string.Join("\n", toward) : null;
            if (nowText != null || towardText != null)
                blocks.Add(new(false, domain ?? string.Empty, [], AgreementBlockTone.Outcome,
                    new(nowText, towardHeading, towardText)));
            now = toward = null;
            at = null;
            towardHeading = null;
        }

        foreach (var raw in (content ?? string.Empty).Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()))
        {
            if (raw.Length == 0 || raw == "---") continue;

            if (raw.StartsWith("**Domain:**", StringComparison.Ordinal))
            {
                Flush();
                // A domain line closes any open pair and, unless dropped, names the pairs after
                // it. Because Flush also clears the pointer, plain text between a domain line and
                // the next pair heading makes the whole content unreadable as pairs.
                domain = dropDomainLine ? null : Clean(raw["**Domain:**".Length..]).Trim();
                continue;
            }

            var text = Clean(raw).Trim();

            if (raw.StartsWith("**", StringComparison.Ordinal) && text == "Where are we?")
            {
                // A new "Where are we?" always starts a new pair, closing any pair still open.
                if (now != null || toward != null) Flush();
                at = now = [];
                tagged = true;
                continue;
            }

            if (raw.StartsWith("**", StringComparison.Ordinal) &&
                text is "How can we get there?" or "How can we stay here?")
            {
                // A toward heading after a "Where are we?" joins that pair, while a second toward
                // heading closes it. For example, "**Domain:** Health", "**Where are we?**",
                // "Walks daily", "**How can we stay here?**", "Keep walking" gives one block
                // titled "Health" with both halves.
                if (toward != null) Flush();
                towardHeading = text;
                at = toward = [];
                tagged = true;
                continue;
            }

            // Text before any pair heading means the content has another shape. Returning null
            // lets the caller fall back to PlanBlocks.
            if (at == null) return null;
            if (text.Length > 0) at.Add(text);
        }

        Flush();
        // The result is also null when no pair heading was seen or no pair had any lines.
        return tagged && blocks.Count > 0 ? blocks : null;
    }

    /// <summary>What List() and the layout ask of a paragraph: non-blank lines, trimmed.</summary>
    public static IReadOnlyList<string> Paragraphs(string text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Split('\n')
            .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();

    /// <summary>
    /// Bold markers go first, then leading dashes, stars and bullets, so "**- Two staff**" gives
    /// "Two staff".
    /// </summary>
    private static string SafeguardItem(string line) =>
        Clean(line).Trim().TrimStart('-', '*', '•').Trim();

    /// <summary>
    /// Matches an optional warning sign, "Safeguards" in or out of bold, and a colon, ignoring
    /// case, with the rest of the line in group r. For example, "⚠ **Safeguards:** Two staff" gives
    /// r = "Two staff".
    /// </summary>
    [GeneratedRegex(@"^\u26A0?\s*(?:\*\*)?Safeguards(?:\*\*)?\s*:\s*(?:\*\*)?\s*(?<r>.*)$",
        RegexOptions.IgnoreCase)]
    private static partial Regex SafeguardLine();

    // A title page is either HTML title tables or one "Label: value" per line.
    private static IEnumerable<AgreementTitleField> ParseTitle(string content)
    {
        // Any "<td" switches to the HTML reader. Otherwise each line splits at its first colon:
        // "SERVICE TYPE: Home support" gives label "Service type" and value "Home support".
        if (content?.Contains("<td", StringComparison.OrdinalIgnoreCase) == true)
            return ParsePc3Title(content);

        var fields = new List<AgreementTitleField>();

        foreach (var line in (content ?? string.Empty).Split('\n'))
        {
            var at = line.IndexOf(':');
            // Lines with no colon, or that start with one, are skipped. Trimming the value also
            // removes the "\r" left by splitting on "\n" alone.
            if (at <= 0) continue;

            fields.Add(new(SentenceCase(line[..at]), line[(at + 1)..].Trim(), false));
        }

        return fields;
    }

    private static List<AgreementTitleField> ParsePc3Title(string html)
    {
        var info = new List<AgreementTitleField>();
        var service = new List<AgreementTitleField>();
        var hours = new List<AgreementTitleField>();
        var target = info;
        var table = "info";
        // Three output lists keep the sections apart whatever order the HTML uses. target is the
        // list cells currently go to, table is the current title table's suffix, and label is a
        // label cell still waiting for its value.
        string label = null;

        foreach (Match match in Pc3TitlePart().Matches(html))
        {
            if (match.Groups["table"].Success)
            {
                // A table with class "title-service" or "title-hours" sends its cells to those
                // lists, and any other title- table sends them to info.
                table = match.Groups["table"].Value.ToLowerInvariant();
                target = table switch { "service" => service, "hours" => hours, _ => info };
                label = null;
                continue;
            }

            // A hours-changed div adds an "Hours change" field to the hours list wherever it
            // appears.
            if (match.Groups["changed"].Success)
            {
                var text = Pc3Text(match.Groups["changed"].Value);
                if (text is { Length: > 0 })
                    hours.Add(new("Hours change", text, false));
                continue;
            }

            // Any other non-cell match is a row opening. Within the info table it sends cells back
            // to info, undoing a gap from the previous row, and it discards an unpaired label.
            if (!match.Groups["cell"].Success)
            {
                if (table == "info") target = info;
                label = null;
                continue;
            }

            switch (match.Groups["cell"].Value.ToLowerInvariant())
            {
                // A gap cell sends the rest of its row's cells to the service list.
                case "gap":
                    target = service;
                    label = null;
                    break;
                case "lbl":
                    label = Pc3Text(match.Groups["text"].Value);
                    break;
                default:
                    // A value cell pairs with the label just before it, so each label is used once
                    // and a value with no label is skipped.
                    if (label is { Length: > 0 })
                    {
                        target.Add(new(Pc3Label(label, target == service),
                            Pc3Text(match.Groups["text"].Value),
                            false));
                    }
                    label = null;
                    break;
            }
        }

        // Info fields come first, then service fields, then hours fields.
        return [.. info, .. service, .. hours];
    }

    /// <summary>
    /// Contact number and email are renamed only within the service list, so "Email" becomes
    /// "Service manager's email". Every other label is sentence-cased.
    /// </summary>
    private static string Pc3Label(string label, bool service) =>
        service && label.Equals("Contact Number", StringComparison.OrdinalIgnoreCase)
        || service && label.Equals("Email", StringComparison.OrdinalIgnoreCase)
            ? "Service manager's " + label.ToLower(NzCulture.Nz)
            : SentenceCase(label);

    /// <summary>
    /// Tags become spaces before entities are decoded, and then whitespace runs collapse, so
    /// "&lt;b&gt;Mon&lt;/b&gt;&amp;nbsp;9am" becomes "Mon 9am".
    /// </summary>
    private static string Pc3Text(string html) =>
        WhiteSpace().Replace(WebUtility.HtmlDecode(Pc3Tag().Replace(html, " ")), " ").Trim();

    /// <summary>
    /// Alternatives in order: a title table's opening tag (group table), a row opening, a lbl, val
    /// or gap cell with its inner HTML (groups cell and text), and a hours-changed div (group
    /// changed). Singleline lets cell text span lines.
    /// </summary>
    [GeneratedRegex(
        "<table[^>]*\\bclass=['\"]title-(?<table>[\\w-]+)['\"][^>]*>|<tr\\b[^>]*>"
        + "|<td[^>]*\\bclass=['\"](?<cell>lbl|val|gap)['\"][^>]*>(?<text>.*?)</td>"
        + "|<div[^>]*\\bclass=['\"]title-hours-changed['\"][^>]*>(?<changed>.*?)</div>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex Pc3TitlePart();

    [GeneratedRegex("<[^>]+>")] private static partial Regex Pc3Tag();
    /// <summary>
    /// In .NET, \s also matches non-breaking spaces, so OneLine and Pc3Text turn them into ordinary
    /// spaces.
    /// </summary>
    [GeneratedRegex(@"\s+")] private static partial Regex WhiteSpace();

    /// <summary>An "old" rendering: every line is a paragraph, and every "**" span is bold.</summary>
    public static IReadOnlyList<AgreementBlock> Blocks(string content)
    {
        var blocks = new List<AgreementBlock>();
        // items gathers consecutive bullet lines, and Flush turns them into one list block.
        var items = new List<string>();

        void Flush()
        {
            if (items.Count == 0) return;
            blocks.Add(new(true, string.Empty, [.. items]));
            items.Clear();
        }

        foreach (var raw in (content ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
        {
            // Clean drops bold markers and joins adjacent bold spans, so "**a** **b**" becomes "a
            // b" and an empty "****" vanishes.
            var text = Clean(raw).Trim();

            // A blank line or a PAGEBREAK line ends a bullet list and adds nothing; the marker
            // does not become a page break here.
            if (text.Length == 0 || string.Equals(text, PageBreakMarker, StringComparison.OrdinalIgnoreCase))
            {
                Flush();
                continue;
            }

            // The wholly-bold test runs on the raw line, before Clean removes the markers; the
            // label's text is the cleaned line.
            if (WhollyBold(raw))
            {
                Flush();
                blocks.Add(new(false, text, [], AgreementBlockTone.Label));
                continue;
            }

            // A bullet is "-" or "*" followed by a space, or "•" with an optional space, so "-
            // Meals" and "•Meals" both give the item "Meals".
            if (Bullet().Match(text) is { Success: true } bullet)
            {
                items.Add(bullet.Groups["t"].Value.Trim());
                continue;
            }

            // Any other line closes the list and stands as its own paragraph, so "- a", "Note", "-
            // b" gives a list, a paragraph and a list.
            Flush();
            blocks.Add(new(false, text, []));
        }

        Flush();
        return blocks;
    }

    [GeneratedRegex(@"^(?:[-*]\s+|•\s*)(?<t>\S.*)$")]
    private static partial Regex Bullet();

    /// <remarks>
    /// True where the line opens and closes with "**" and holds no other bold
    /// marker, which is read as a label.
    /// </remarks>
    private static bool WhollyBold(string raw)
    {
        // Non-breaking spaces count as spaces, and a line of four characters or fewer, such as
        // "****", is never a label.
        var line = raw.Replace('\u00A0', ' ').Trim();
        if (line.Length <= 4 || !line.StartsWith("**", StringComparison.Ordinal)
            || !line.EndsWith("**", StringComparison.Ordinal))
            return false;

        // "**Fees**" is a label, but "**Fees** and **charges**" is not, because its inner text
        // holds another marker.
        var inner = line[2..^2];
        return !inner.Contains("**", StringComparison.Ordinal);
    }

    // Plain text: bold markers removed, non-breaking spaces made ordinary.
    private static string Clean(string content) =>
        (content ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\u00A0', ' ')
            .Replace("****", string.Empty)
            .Replace("** **", " ")
            .Replace("**", string.Empty);

    /// <summary>
    /// The goal with the fields its section does not print cleared.
    /// </summary>
    public static AgreementGoal Keep(AgreementGoal goal, IReadOnlySet<string> fields) =>
        goal with
        {
            Starting = fields.Contains(AgreementPrintFields.Starting) ? goal.Starting : string.Empty,
            Staff = fields.Contains(AgreementPrintFields.Staff) ? goal.Staff : [],
            Safeguards = fields.Contains(AgreementPrintFields.Safeguards) ? goal.Safeguards : [],
            Closing = fields.Contains(AgreementPrintFields.Closing) ? goal.Closing : string.Empty,
        };

    /// <summary>
    /// The goals a block holds, read from its stored form.
    /// </summary>
    /// <remarks>
    /// Each goal opens with a bold statement line, numbered
    /// ("<c>**Goal N:** ...</c>") or bare; where any goal in the block is
    /// numbered, only numbered lines open a goal. The labels beneath it say
    /// which of the goal's fields the lines that follow belong to.
    /// </remarks>
    public static IReadOnlyList<AgreementGoal> ParseGoals(
        string content, IReadOnlyList<StoredGoal> snapshots = null)
    {
        string[] lines = (content ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\u00A0', ' ')
            .Split('\n');

        // When any line is a "**Goal N:" head, bare bold lines stop opening goals and stay inside
        // the current goal.
        var footersLead = lines.Any(l => NumberedGoalHead().IsMatch(l.Trim()));

        var goals = new List<AgreementGoal>();
        string statement = null;
        var number = 0;
        // A non-null statement means a goal is open. number is its written number, or 0 when the
        // head is bare, and part says which field the next lines feed.
        GoalPart part = GoalPart.None;

        var start = new StringBuilder();
        var staff = new StringBuilder();
        var safe = new StringBuilder();
        var closing = new StringBuilder();

        void Flush()
        {
            if (statement == null) return;
            // Bare goals are numbered by position, so the third goal read without a number gets 3.
            // The id comes from the first snapshot whose trimmed statement equals this one
            // ignoring case, and is 0 otherwise.
            var num = number > 0 ? number : goals.Count + 1;
            var id = snapshots?.FirstOrDefault(g =>
                string.Equals(g.Statement?.Trim(), statement, StringComparison.OrdinalIgnoreCase))?.GoalId ?? 0;

            // Starting and closing are cleaned into single strings, while staff and safeguards are
            // split into items by Lines.
            goals.Add(new(num, id, statement, Clean(start.ToString()).Trim(), Lines(staff.ToString()), Lines(safe.ToString()), Clean(closing.ToString()).Trim()));
            statement = null;
            number = 0;
            part = GoalPart.None;
            start.Clear();
            staff.Clear();
            safe.Clear();
            closing.Clear();
        }

        foreach (var raw in lines)
        {
            var line = raw.Trim();

            var head = GoalHead().Match(line);
            // A bold head opens a goal unless its text ends with a colon, which marks a label such
            // as "**Safeguards:**". It also does not open one when numbered heads are in use and
            // this head has no number.
            if (head.Success && !head.Groups["s"].Value.TrimEnd().EndsWith(':')
                && (!footersLead || head.Groups["n"].Success))
            {
                Flush();
                statement = Clean(head.Groups["s"].Value).Trim();
                number = head.Groups["n"].Success ? int.Parse(head.Groups["n"].Value) : 0;
                continue;
            }

            // Lines before the first goal head are ignored.
            if (statement == null) continue;

            if (GoalLabel().Match(line) is { Success: true } label)
            {
                var key = label.Groups["l"].Value.ToLowerInvariant();
                // "What was" must be tested before the plain "what" of "What staff do", and any
                // "Where we ..." form falls through to Starting. The text after the label's colon
                // becomes the field's first line.
                part = key.StartsWith("what was") || key.StartsWith("why") ? GoalPart.Closing
                    : key.StartsWith("what") ? GoalPart.Staff
                    : key.StartsWith("safe") ? GoalPart.Safeguards
                    : GoalPart.Starting;
                line = label.Groups["r"].Value;
            }

            var sb = part switch
            {
                GoalPart.Starting => start,
                GoalPart.Staff => staff,
                GoalPart.Safeguards => safe,
                GoalPart.Closing => closing,
                _ => null,
            };

            // Lines after a head but before any label have no field and are dropped, as are empty
            // remainders.
            if (sb is null || line.Length == 0) continue;

            // Starting and closing are one paragraph each; staff and
            // safeguards keep a line per item.
            if (part is GoalPart.Starting or GoalPart.Closing)
            {
                // For example, "Where we are starting: Walks" followed by "with a frame" gives
                // Starting "Walks with a frame".
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(line);
            }
            else
                sb.Append(line).Append('\n');
        }

        // The last goal has no following head to close it, so it is flushed here.
        Flush();
        return goals;
    }

    /// <summary>
    /// Goals read across separate sections are numbered once, in the order they are read.
    /// </summary>
    private static IReadOnlyList<AgreementGoal> Renumber(IEnumerable<AgreementGoal> goals) =>
        goals.Select((g, i) => g with { Number = i + 1 }).ToList();

    /// <summary>
    /// "**Goal N: statement**", and a bare "**statement**" line as well.
    /// </summary>
    [GeneratedRegex(@"^\*\*(?:Goal\s*(?<n>\d+)\s*:\s*)?(?<s>[^*].*?)\*\*$", RegexOptions.IgnoreCase)]
    private static partial Regex GoalHead();

    /// <remarks>
    /// Only a numbered goal is known to be one: the bare bold line is also
    /// how other labels are written.
    /// </remarks>
    [GeneratedRegex(@"^\*\*Goal\s*\d+\s*:", RegexOptions.IgnoreCase)]
    private static partial Regex NumberedGoalHead();

    /// <summary>
    /// Accepts "Where we are" or "Where we're" (straight or curly apostrophe), with or without
    /// "starting", "Where we started" or "Where we were", and the other four labels. Each may be
    /// bold with the colon inside or outside the bold, ignoring case, and the rest of the line goes
    /// in group r.
    /// </summary>
    [GeneratedRegex(
        @"^(?:\*\*)?(?<l>Where we(?: are|['’]re)(?: starting)?|Where we (?:started|were)" +
            @"|What staff do|Safeguards|What was achieved|Why it stopped)" +
            @"(?:\*\*)?\s*:\s*(?:\*\*)?\s*(?<r>.*)$",
        RegexOptions.IgnoreCase)]
    private static partial Regex GoalLabel();

    /// <summary>
    /// Bold markers go, each line loses its leading bullet marks, and blank lines are dropped. For
    /// example, "- Cook", "", "• Shop" gives ["Cook", "Shop"], and null text gives an empty list.
    /// </summary>
    public static IReadOnlyList<string> Lines(string text) =>
        Clean(text).Split('\n')
            .Select(l => l.Trim().TrimStart('-', '*', '•').Trim())
            .Where(l => l.Length > 0)
            .ToList();

    /// <summary>
    /// Renders the document as HTML: the title block, each part in layout
    /// order, then the signatures.
    /// </summary>
    public static string ToHtml(AgreementDocument doc,
        IEnumerable<(string Name, string Role, string StatusLine)> signatures)
    {
        var sb = new StringBuilder();
        sb.Append("<div class=\"sa-doc\" style=\"font-family:Segoe UI,Arial,sans-serif;line-height:1.5\">");
        // The provider is upper-cased. Every text value this method writes goes through Html,
        // which HTML-encodes it, and only numbers are written raw.
        sb.Append($"<p style=\"font-size:12px;font-weight:700;letter-spacing:.08em\">{Html(doc.Provider.ToUpperInvariant())}</p>");
        sb.Append($"<h1 style=\"margin:0\">{Html(doc.Service)}</h1>");
        // The agreement type line is written only when it is non-empty.
        if (doc.AgreementType.Length > 0) sb.Append($"<p>{Html(doc.AgreementType)}</p>");

        sb.Append("<table>");
        foreach (var f in doc.Title)
            sb.Append($"<tr><th style=\"text-align:left;padding-right:16px\">{Html(f.Label)}</th><td>{Html(f.Value)}</td></tr>");
        sb.Append("</table>");

        // Layout returns the stored parts, or the fallback list for a document without any.
        foreach (var part in Layout(doc))
        {
            // A page break only where the layout asks for one.
            if (part.BreakBefore)
                sb.Append("<div style=\"page-break-before:always;break-before:page\"></div>");

            switch (part.Kind)
            {
                case AgreementPartKind.Heading:
                    sb.Append($"<h2>{Html(part.Heading)}</h2>");
                    break;

                case AgreementPartKind.Domain:
                    sb.Append($"<h3 style=\"border-bottom:1px solid #ccc;padding-bottom:4px\">" +
                        $"{Html(part.Heading)}</h3>");
                    break;

                case AgreementPartKind.Clause:
                    // Each part's Index points into the list that matches its kind.
                    var clause = doc.Clauses[part.Index];
                    sb.Append($"<h3>{clause.Number} {Html(clause.Title)}</h3>");
                    Blocks(clause.Blocks, ref sb);
                    break;

                case AgreementPartKind.Loose:
                    var loose = doc.Other[part.Index];
                    if (loose.Title.Length > 0) sb.Append($"<h3>{Html(loose.Title)}</h3>");
                    Blocks(loose.Blocks, ref sb);
                    break;

                case AgreementPartKind.About:
                    sb.Append("<h3>About Me</h3>");
                    // An About part covers Count consecutive entries starting at Index, all under
                    // one About Me heading.
                    foreach (var a in doc.About.Skip(part.Index).Take(part.Count))
                        sb.Append($"<h4>{Html(a.Heading)}</h4><p style=\"white-space:pre-line\">{Html(a.Text)}</p>");
                    break;

                case AgreementPartKind.Group:
                    var group = doc.Groups[part.Index];
                    sb.Append($"<h3>{Html(group.Title)}</h3>");
                    foreach (var goal in group.Goals)
                    {
                        // Each goal is a bordered box headed by its number and statement, followed
                        // by only the fields that are non-empty.
                        sb.Append($"<div style=\"border:1px solid #ccc;border-radius:6px;padding:10px;margin:8px 0\"><p><b>{goal.Number}. {Html(goal.Statement)}</b></p>");
                        if (goal.Starting.Length > 0) sb.Append($"<h4>Where we are starting</h4><p>{Html(goal.Starting)}</p>");
                        if (goal.Staff.Count > 0) { sb.Append("<h4>What staff do</h4><ul>"); foreach (var s in goal.Staff) sb.Append($"<li>{Html(s)}</li>"); sb.Append("</ul>"); }
                        if (goal.Safeguards.Count > 0) { sb.Append("<h4>Safeguards</h4><ul>"); foreach (var s in goal.Safeguards) sb.Append($"<li>{Html(s)}</li>"); sb.Append("</ul>"); }
                        // The closing label comes from the group, matching what GroupContent
                        // writes.
                        if (goal.Closing.Length > 0) sb.Append($"<h4>{Html(ClosingHeading(group.Group))}</h4><p>{Html(goal.Closing)}</p>");
                        sb.Append("</div>");
                    }
                    break;
            }
        }

        sb.Append("<h2>Signatures</h2>");
        // An empty intro writes no paragraph; the signatures follow in the order given.
        if (doc.SignIntro.Length > 0) sb.Append($"<p>{Html(doc.SignIntro)}</p>");
        foreach (var s in signatures)
            sb.Append($"<p><b>{Html(s.Name)}</b> · {Html(s.Role)}<br><span style=\"font-size:12px\">{Html(s.StatusLine)}</span></p>");
        sb.Append("</div>");

        return sb.ToString();
    }

    /// <summary>A member's own About Me sections, by the kind they are filed under.</summary>
    public static string AboutHeading(MyPlanAboutMeSectionType type) => type switch
    {
        MyPlanAboutMeSectionType.WhoAmI => "Who am I",
        MyPlanAboutMeSectionType.HopesAndAmbitions => "My Hopes and Ambitions, what makes my life good",
        MyPlanAboutMeSectionType.HowToKeepMeSafe => "How can I keep healthy, well and safe",
        MyPlanAboutMeSectionType.WhatNeedsToChange => "What Needs to Change",
        MyPlanAboutMeSectionType.WhatWorksWell => "What is Working Well",
        MyPlanAboutMeSectionType.HowToCommunicateWithMe => "How to Communicate with Me",
        MyPlanAboutMeSectionType.WhatPeopleLikeAboutMe => "What People Like About Me",
        MyPlanAboutMeSectionType.WhatMattersToMe => "What Matters to Me",
        MyPlanAboutMeSectionType.HowBestToSupportMe => "How Best to Support Me",
        MyPlanAboutMeSectionType.Communication => "Communication",
        MyPlanAboutMeSectionType.CultureFaithIdentity => "Culture, Faith, Identity",
        MyPlanAboutMeSectionType.ImportantPeople => "Important People",
        MyPlanAboutMeSectionType.HowToKnowWhenImStruggling => "How to Know When I'm Struggling",
        _ => type.ToString(),
    };

    // ------------------------------------------------------------------
    // Small helpers

    private sealed class OldRun
    {
        /// <summary>
        /// Title of the current run: null when no run is open, and "" for an untitled run.
        /// </summary>
        public string Title;
        /// <summary>
        /// A page break waiting for the next template heading or card. End leaves it set.
        /// </summary>
        public bool BreakNext;

        public void End()
        {
            Title = null;
            Sub = string.Empty;
            Loose = -1;
        }

        /// <summary>
        /// Sub-heading of the card that rows can currently fold into.
        /// </summary>
        public string Sub = string.Empty;
        /// <summary>
        /// Index into the loose list of that card, or -1 when there is none.
        /// </summary>
        public int Loose = -1;
    }

    private enum GoalPart
    {
        /// <summary>
        /// None means a goal head was read but no label yet, so lines are dropped.
        /// </summary>
        None,
        Starting,
        Staff,
        Safeguards,
        Closing,
    }

    private static void AddPart(AgreementPartKind kind, int index, ref List<AgreementPart> parts)
    {
        // Consecutive About parts merge by widening Count. Every other kind, and an About after
        // any other kind, gets a new part at index.
        if (kind == AgreementPartKind.About &&
            parts.Count > 0 && parts[^1].Kind == AgreementPartKind.About)
            parts[^1] = parts[^1] with { Count = parts[^1].Count + 1 };
        else
            parts.Add(new(kind, index, 1));
    }

    private static void Domain(string name, ref List<AgreementPart> parts, ref string domain)
    {
        var label = name?.Trim();
        // Empty names and a repeat of the current domain, ignoring case, add nothing. Several
        // domain-slot sections in a row under one domain therefore print one label.
        if (string.IsNullOrEmpty(label) ||
            string.Equals(label, domain, StringComparison.OrdinalIgnoreCase))
            return;

        parts.Add(new(AgreementPartKind.Domain, 0, 1, label));
        domain = label;
    }

    internal static bool KeepsCase(string w) =>
        w is { Length: > 0 } && w != "I" && char.IsUpper(w[0]) && !w.Skip(1).Any(char.IsUpper);

    private static string Html(string s) => WebUtility.HtmlEncode(s ?? string.Empty);

    internal static string List(string text) =>
        string.Concat(Paragraphs(text).Select((p, i) =>
            $"<p style=\"margin:{(i == 0 ? "0" : ".4em 0 0")}\">{Html(p)}</p>"));

    private static void Blocks(IEnumerable<AgreementBlock> blocks, ref StringBuilder sb)
    {
        foreach (var b in blocks)
        {
            // Outcome pairs render as a two-column card. A missing half is left out, and a missing
            // toward heading defaults to "How can we get there?".
            if (b.Tone == AgreementBlockTone.Outcome && b.Pair is { } pair)
            {
                // The pair's two columns are kept together on one page.
                sb.Append("<div style=\"break-inside:avoid;page-break-inside:avoid;margin:.4em 0\">");
                if (b.Text.Length > 0)
                    sb.Append($"<p style=\"margin:0 0 .3em;font-size:.85em;font-weight:700;color:#555\">{Html(b.Text)}</p>");
                sb.Append("<div style=\"display:flex;flex-wrap:wrap;max-width:44em;border:1px solid #d6d9de;border-radius:.5em;overflow:hidden\">");
                if (pair.Now is { Length: > 0 } now)
                    sb.Append("<div style=\"flex:1 1 15em;padding:.75em .95em;background:#eef2fb;border-left:4px solid #3b5bdb\">" +
                             $"<h5 style=\"margin:0;font-size:.85em\">{Html("Where are we?")}</h5>{List(now)}</div>");
                if (pair.Toward is { Length: > 0 } toward)
                    sb.Append("<div style=\"flex:1 1 15em;padding:.75em .95em;background:#e8f4fa;border-left:4px solid #1c7ed6\">" +
                             $"<h5 style=\"margin:0;font-size:.85em\">{Html(pair.TowardHeading ?? "How can we get there?")}</h5>{List(toward)}</div>");
                sb.Append("</div></div>");
                continue;
            }

            // Safeguard items always render as a list under a fixed Safeguards heading, whatever
            // text the block carries.
            if (b.Tone == AgreementBlockTone.Safeguards)
            {
                sb.Append("<h4>Safeguards</h4><ul>");
                foreach (var item in b.Items) sb.Append($"<li>{Html(item)}</li>");
                sb.Append("</ul>");
                continue;
            }

            // A single block's tone picks its style: bold for a label, small grey for Meta, and a
            // plain paragraph otherwise.
            if (!b.IsList)
                sb.Append(b.Tone switch
                {
                    AgreementBlockTone.Label => $"<p style=\"margin-bottom:2px\"><b>{Html(b.Text)}</b></p>",
                    AgreementBlockTone.Meta => $"<p style=\"color:#555;font-size:.92em\">{Html(b.Text)}</p>",
                    _ => $"<p>{Html(b.Text)}</p>",
                });
            else
            {
                sb.Append("<ul>");
                foreach (var item in b.Items) sb.Append($"<li>{Html(item)}</li>");
                sb.Append("</ul>");
            }
        }
    }
}
