using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// The rules of organisation agreement templates that two places must otherwise agree on. The editor shows people what will print and the generator is what prints, <b>so the two
/// cannot be allowed to each decide for themselves</b> what a section kind means.
/// </summary>
public static class TemplateRules
{
    /// <summary>What the preview footer says when no real agreement exists yet to say anything truer.</summary>
    public const string PreviewNoGoals = "no approved assessment, so no goals";

    /// <summary>The name the preview is stamped with. Shown, and never saved anywhere.</summary>
    public const string SampleName = "Alex Sample";

    /// <summary>Sample goals for the preview, in the same voice as <see cref="PreviewNoGoals"/>.</summary>
    public const string SampleGoals = "a made-up plan with every plan section filled";

    /// <summary>Recorded on a draft that was started from another organisation's template, so it says how it began.</summary>
    public const string CopiedFromPrefix = "Copied from ";

    /// <summary>What the history footer says about what every version holds, so nobody expects a version to hold clause words.</summary>
    public const string HistoryFooter =
        "A version holds its sections, their order and their headings. Clause words are read from the library as they read now.";

    /// <summary>
    /// What a section kind means to an editor, folded into the kinds the screen distinguishes.
    /// From the <b>type</b>, and from nothing else.
    /// </summary>
    public static SaSectionKind Kind(SaSectionType type) => type switch
    {
        SaSectionType.Clause                                            => SaSectionKind.Clause,
        SaSectionType.DomainHeader or SaSectionType.PartHeader          => SaSectionKind.PartHeader,
        SaSectionType.AboutMeLegacy or SaSectionType.DomainLegacy
            or SaSectionType.ProgressGoalLegacy or SaSectionType.FundingLegacy
            or SaSectionType.ActionPlanSummary or SaSectionType.ActionPlanDetail
            or SaSectionType.DomainStrengths or SaSectionType.DomainOutcomes
            or SaSectionType.DomainOutcomeProgress                      => SaSectionKind.Plan,
        SaSectionType.DomainSupportNeeds or SaSectionType.DomainRisks
            or SaSectionType.DomainActiveGoals
            or SaSectionType.DomainCompletedGoals
        or SaSectionType.ReviewSummary or SaSectionType.PlannedPurchases
            or SaSectionType.Outcomes or SaSectionType.SupportNeeds
            or SaSectionType.Risks or SaSectionType.ActiveGoals
            or SaSectionType.CompletedGoals
            or SaSectionType.DomainNewGoals or SaSectionType.NewGoals
            or SaSectionType.DomainAchievedGoals or SaSectionType.AchievedGoals
            or SaSectionType.DomainEndedGoals or SaSectionType.EndedGoals
                                                                        => SaSectionKind.Plan,
        >= SaSectionType.GoalPortion and <= SaSectionType.BillingRate  => SaSectionKind.Plan,
        _ => SaSectionKind.Structure,
    };

    /// <summary>What stands for each kind in the outline, where there is no mark left to draw.</summary>
    public static string KindGlyph(SaSectionKind kind) => kind switch
    {
        SaSectionKind.Clause     => "quote",
        SaSectionKind.Plan     => "plan",
        SaSectionKind.PartHeader => "part",
        _                        => "struct",
    };

    /// <summary>
    /// Every kind of section a coordinator can put in themselves, in the order Insert offers
    /// them. <see cref="SaSectionKind.Structure"/> is not among them. See
    /// <see cref="Kind"/>.
    /// </summary>
    public static IReadOnlyList<(SaSectionKind Kind, string Label, string Hint)> InsertableKinds =>
    [
        (SaSectionKind.Clause, "Clause", "Insert fixed prose from the clause library"),
        (SaSectionKind.Plan, "Plan", "Insert a section that pulls live content out of the client's plan"),
        (SaSectionKind.PartHeader, "Heading", "Insert a heading that starts a new part of the agreement"),
    ];

    /// <summary>
    /// What a section <b>is</b> in a word: the plan sections, the title page and the
    /// signature block. The type is the truth and goes to the server; this is only what the screen shows of it.
    /// </summary>
    public static string PlanSectionLabel(SaSectionType type) => type switch
    {
        SaSectionType.AboutMeLegacy => "About me",
        SaSectionType.ReviewSummary => "Review summary",
        SaSectionType.DomainOutcomes => "Outcomes, by life domain",
        SaSectionType.Outcomes => "Outcomes",
        SaSectionType.DomainSupportNeeds => "Support needs, by life domain",
        SaSectionType.SupportNeeds => "Support needs",
        SaSectionType.DomainRisks => "Risks, by life domain",
        SaSectionType.Risks => "Risks",
        SaSectionType.DomainActiveGoals => "Active goals, by life domain",
        SaSectionType.ActiveGoals => "Active goals",
        SaSectionType.DomainNewGoals => "New goals, by life domain",
        SaSectionType.NewGoals => "New goals",
        SaSectionType.DomainAchievedGoals => "Achieved goals, by life domain",
        SaSectionType.AchievedGoals => "Achieved goals",
        SaSectionType.DomainEndedGoals => "Goals no longer being worked on, by life domain",
        SaSectionType.EndedGoals => "Goals no longer being worked on",
        SaSectionType.DomainCompletedGoals => "Completed goals, by life domain",
        SaSectionType.CompletedGoals => "Completed goals",
        SaSectionType.DomainStrengths => "Strengths, by life domain",
        SaSectionType.DomainOutcomeProgress => "Progress against outcomes",
        SaSectionType.FundingLegacy => "Funding",
        SaSectionType.PlannedPurchases => "Planned purchases",
        SaSectionType.TitlePage => "Title page",
        SaSectionType.PageBreak => "Page break",
        SaSectionType.SignatureBlock => "Signature block",
        SaSectionType.SupportPlanHeader => "Support plan header",
        SaSectionType.DomainHeader => "Life domain heading",
        SaSectionType.PartHeader => "Untitled heading",
        SaSectionType.TemplateBeforePlan or SaSectionType.TemplateAfterPlan => "Filed before NEXT",
        SaSectionType.HoursChangedNotice => "Hours changed notice",
        SaSectionType.AddressChangedNotice => "Address changed notice",
        SaSectionType.PersonalPlanHeader => "Plan header",
        SaSectionType.Custom => "Custom section",
        _ => type.ToString(),
    };

    /// <summary>
    /// One word on a structure section's rule, where the rule is not obvious from its name. <c>null</c> for
    /// every other section.
    /// </summary>
    public static string? StructureNote(SaSectionType type) => type switch
    {
        SaSectionType.TitlePage     => "always first, not movable",
        SaSectionType.PageBreak     => "starts a new page",
        SaSectionType.SignatureBlock => "2 signees required to finalise",
        _ => null,
    };

    /// <summary>
    /// What an editor says about a plan section whose body would print nothing for <em>the person it is being written for</em>.
    /// </summary>
    public static string EmptyPlanSection(string clientName)
        => $"Nothing on {clientName}'s plan — left out when generated";

    /// <summary>
    /// What an editor says about a body that would print <b>nothing</b> for the person the preview is written for.
    /// </summary>
    public static string NothingPrints(string clientName)
        => $"Nothing here would print for {clientName} — left out when generated";

    /// <summary>
    /// What stands in for goals in the preview, naming the assessment they were drawn from.
    /// </summary>
    public static string PreviewGoals(string approvedOn) => "goals from the assessment approved " + approvedOn;

    /// <summary>
    /// The line under the preview showing where its goals came from. With no approved assessment it says <b>so</b>.
    /// </summary>
    public static string PreviewChoiceMeta(bool isTest, string? approvedOn)
        => (isTest ? "Test record · " : string.Empty)
           + (approvedOn is null ? "No approved assessment, so no goals" : "Goals from the assessment approved " + approvedOn);

    /// <summary>
    /// What an outline says against a plan section's snapshot - displayed only. Empty for any section that is not a plan section.
    /// </summary>
    public static string SnapshotNote(SaSectionType type)
    {
        // Anything not folded into the plan kind says nothing here, so a heading or a title page
        // never draws a snapshot note, even where a type below would match.
        if (Kind(type) != SaSectionKind.Plan) return string.Empty;
        // The plan types not named below all share the frozen-at-generation note.
        return type switch
        {
            SaSectionType.FundingLegacy =>
                "Read from the service authorisation live at generation, not from the last agreement.",

            SaSectionType.PlannedPurchases =>
                "A bulk-funded line with no active planned purchase refuses to generate at all.",

            SaSectionType.DomainRisks or SaSectionType.Risks =>
                "Snapshotted at generation from the plan's risk register. The register goes on changing; this agreement's copy does not.",

            SaSectionType.DomainSupportNeeds or SaSectionType.SupportNeeds =>
                "Snapshotted at generation, the same as goals. A later plan edit does not change an agreement already generated.",

            _ => "Frozen into the agreement when it is generated. A later plan edit does not change an agreement already generated.",
        };
    }

    /// <summary>
    /// What to call a version anywhere the screen names one - the history, the picker,
    /// the preview footer. Starting from one thing that answers all of them is how the
    /// same version does not end up with three names.
    /// </summary>
    public static string VersionStateWord(SaTemplateVersionState state, bool templateArchived) =>
        templateArchived ? "Archived" : state switch
        {
            SaTemplateVersionState.Draft => "Draft",
            SaTemplateVersionState.Published => "In use",
            _ => "Replaced",
        };

    /// <summary>
    /// The one line that says where the selected template stands.
    /// </summary>
    public static string LifecycleSentence(bool templateArchived, bool draftOpen, int? publishedNumber,
        int agreementsOnPublished, DateTime? publishedOn, string? publishedBy,
        string? copiedFrom = null, string? copiedBy = null)
    {
        // Archived wins over everything else, an open draft included, so an archived template
        // never shows draft or publish words.
        if (templateArchived)
        {
            // An empty name is treated the same as no name, so the sentence never ends up reading
            // "by ." with nothing after it.
            var by = publishedBy is { Length: > 0 } ? $" by {publishedBy}" : string.Empty;
            return $"Archived{by}. It is not offered when an agreement is generated, and the {Count(agreementsOnPublished, "agreement")} written on it still name it.";
        }

        // With a draft open the sentence speaks of what generation uses now, not of the draft,
        // since nothing in the draft is offered until it is published.
        if (draftOpen)
        {
            // Nothing has ever been published, but a draft copied across says what it was copied from.
            if (publishedNumber is null && copiedFrom is { Length: > 0 })
                return copiedFrom + (copiedBy is { Length: > 0 } ? $" by {copiedBy}" : string.Empty)
                                 + ", with its sections and what each prints. Nothing is offered at Generate until it is published.";

            // Checked after the copied-from case, so a copied draft with nothing published says
            // where it came from instead of this.
            if (publishedNumber is not { } pn)
                return "Nothing is published yet, so this template is not offered when an agreement is generated. Publishing makes it the version every new agreement records.";

            // The date is only added when one is known; with no date the count still prints, just
            // without "since".
            var since = publishedOn is { } on ? " since " + AgreementRules.Stamp(on) : string.Empty;
            // Zero gets its own wording rather than "0 agreements have been written"; one takes
            // "has" and more take "have", for example 1 gives "1 agreement has" and 3 gives "3
            // agreements have".
            return agreementsOnPublished == 0
                ? $"v{pn} is what generation uses, and nothing has been generated from it yet. "
                  + "Publishing replaces it for new agreements and keeps it readable."
                : $"v{pn} is what generation uses — {Count(agreementsOnPublished, "agreement")} {(agreementsOnPublished == 1 ? "has" : "have")} been written on it{since}. "
                  + "Publishing replaces it for new agreements and keeps it readable.";
        }

        // Reached only when neither archived nor a draft is open.
        if (publishedNumber is not { } v)
            return "Nothing is published yet, so this template is not offered when an agreement is generated.";

        // Unlike the draft case the date follows "Published" with no "since", for example
        // "Published 3 May by ...".
        var stamp = publishedOn is { } p ? " " + AgreementRules.Stamp(p) : string.Empty;
        // Same rule as above: an empty publisher name is left out.
        var by2 = publishedBy is { Length: > 0 } ? $" by {publishedBy}" : string.Empty;
        // The count is only spoken when some agreements exist, so a version nothing was generated
        // from says "none has been yet".
        return agreementsOnPublished == 0
            ? $"Published{stamp}{by2}. Every agreement generated from now records v{v}, and none has been yet."
            : $"Published{stamp}{by2}. Every agreement generated from now records v{v}; " +
              $"the {Count(agreementsOnPublished, "agreement")} already written keep their own sections.";
    }

    /// <summary>
    /// The main action for the selected template: restore an archived one, open a draft of the next
    /// version, or publish the open draft.
    /// </summary>
    public static (string Label, string Tip) Primary(bool templateArchived, bool draftOpen, int nextNumber) =>
        templateArchived ? ("Restore", "Offer this template again when an agreement is generated") :
        !draftOpen ? ($"Edit — starts v{nextNumber}", $"Open a draft of v{nextNumber}. Nothing changes for anybody until it is published.") :
        ($"Publish v{nextNumber}", $"Make v{nextNumber} the version every new agreement is generated from. The one it replaces is kept read-only.");

    /// <summary>
    /// The link under the version card. With a draft open and a published version it compares the two;
    /// otherwise it counts the versions.
    /// </summary>
    public static string HistoryLink(bool draftOpen, int? publishedNumber, int versionCount) =>
        draftOpen && publishedNumber is { } v
            ? $"Compare with v{v}"
            : $"{versionCount} version{(versionCount == 1 ? string.Empty : "s")}";

    /// <summary>What stands where the card would name the agreements written on this version, when nothing has been.</summary>
    public static string AgreementsOnVersion(int count)
        => count == 0 ? "Nothing generated yet" : Count(count, "agreement");

    /// <summary>
    /// Moves one section to a position in the outline, in a copy of the order. Clamped, so a
    /// drop past the end lands it last. A section that is not in the order leaves the copy unchanged.
    /// </summary>
    public static List<int> MoveSection(IReadOnlyList<int> order, int moved, int to)
    {
        // Works on a copy, so the order passed in is never changed.
        var ids = order.ToList();
        // A section not in the order comes back as an unchanged copy, with no error. If the id
        // appears twice, only the first one is removed.
        if (!ids.Remove(moved)) return ids;
        // The target is clamped after the removal, against the shorter list. For example, with
        // order [1,2,3] and moving 1 to 9, the list [2,3] is clamped to 2, giving [2,3,1]. A
        // negative target lands it first.
        ids.Insert(Math.Clamp(to, 0, ids.Count), moved);
        return ids;
    }

    /// <summary>
    /// Which edge of the target a section lands on, from which way it is being dragged - so dropping one section over another lands it in
    /// the right place rather than swapping them.
    /// </summary>
    public static string DropEdge(int fromIndex, int overIndex) => fromIndex < overIndex ? "after" : "before";

    /// <summary>
    /// N0 groups thousands, for example 1234 gives "1,234 agreements". Only a count of exactly 1
    /// drops the "s", so 0 reads "0 agreements".
    /// </summary>
    private static string Count(int n, string noun) => $"{n:N0} {noun}{(n == 1 ? string.Empty : "s")}";
}
