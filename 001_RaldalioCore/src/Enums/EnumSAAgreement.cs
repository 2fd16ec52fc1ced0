using System;

namespace Raldalio.Core.Enums
{
    // SA agreement engine enums.
    //
    // Stored as integers in the database for speed and index-ability.
    // One source of truth in C# - no string literals floating in pages.

    /// <summary>
    /// Type of an SA template section. Drives how the renderer interprets
    /// <c>SaTemplateSection.Content</c>.
    /// </summary>
    public enum SaSectionType
    {
        /// <summary>Template section that prints BEFORE the personal plan exhibit.</summary>
        TemplateBeforePlan = 0,
        /// <summary>Personal plan exhibit header (printed once).</summary>
        PersonalPlanHeader = 1,
        /// <summary>Personal plan About me blocks.</summary>
        AboutMeLegacy = 2,
        /// <summary>Personal plan domain summary.</summary>
        DomainLegacy = 3,
        /// <summary>Personal plan goal block.</summary>
        ProgressGoalLegacy = 4,
        /// <summary>Template section that prints AFTER the personal plan exhibit.</summary>
        TemplateAfterPlan = 5,
        /// <summary>Personal plan funding block.</summary>
        FundingLegacy = 6,
        /// <summary>Action plan summary block.</summary>
        ActionPlanSummary = 7,
        /// <summary>Action plan detail block.</summary>
        ActionPlanDetail = 8,
        /// <summary>Custom rich-text section written by staff.</summary>
        Custom = 9,

        /// <summary>Legacy section. Retained so older data still loads and
        /// renders; the staff editor now uses Custom instead.</summary>
        Clause = 10,

        /// <summary>Document-specific block: the hours-changed notice.</summary>
        HoursChangedNotice = 11,

        /// <summary>Document-specific block: the address-changed notice.</summary>
        AddressChangedNotice = 12,

        /// <summary>Action-plan structured section: cross-cutting header block.</summary>
        SupportPlanHeader = 20,

        /// <summary>Action-plan domain share section.</summary>
        DomainHeader = 21,

        /// <summary>Action-plan domain share Strengths block.</summary>
        DomainStrengths = 22,

        /// <summary>Action-plan domain share Outcomes block.</summary>
        DomainOutcomes = 23,

        /// <summary>Action-plan domain share Outcomes Results narrative block.</summary>
        DomainOutcomeProgress = 24,

        /// <summary>Action-plan domain share Support Needs block.</summary>
        DomainSupportNeeds = 25,

        /// <summary>Action-plan domain share Risks block.</summary>
        DomainRisks = 26,

        /// <summary>Action-plan domain share Active Goals block - bulleted list of in-progress goal statements for the share's domain.</summary>
        DomainActiveGoals = 27,

        /// <summary>Action-plan domain share Completed Goals block - bulleted list of completed goal statements for the share's domain.</summary>
        DomainCompletedGoals = 28,

        /// <summary>Review summary block.</summary>
        ReviewSummary = 29,
        /// <summary>Part heading page (one per part in a multi-part agreement).</summary>
        PartHeader = 30,
        /// <summary>Signature block page (one per co-signer).</summary>
        SignatureBlock = 31,
        /// <summary>Title page for an agreement section.</summary>
        TitlePage = 32,
        /// <summary>Planned purchases block.</summary>
        PlannedPurchases = 33,

        /// <summary>Personal plan Outcomes section.</summary>
        Outcomes = 40,
        /// <summary>Personal plan Support needs section.</summary>
        SupportNeeds = 41,
        /// <summary>Personal plan Risks section.</summary>
        Risks = 42,
        /// <summary>Personal plan Active goals section.</summary>
        ActiveGoals = 43,
        /// <summary>Personal plan Completed goals section.</summary>
        CompletedGoals = 44,

        /// <summary>
        /// Page break section - marker-only; forces a layout break.
        /// </summary>
        PageBreak = 45,

        /// <summary>Personal plan: per-domain Proposed new goals block.</summary>
        DomainNewGoals = 46,

        /// <summary>Personal plan: top-level Proposed new goals section.</summary>
        NewGoals = 47,

        /// <summary>Personal plan: per-domain Goals achieved block.</summary>
        DomainAchievedGoals = 48,

        /// <summary>Personal plan: top-level Goals achieved section.</summary>
        AchievedGoals = 49,

        /// <summary>Personal plan: per-domain Goals ended for other reasons block.</summary>
        DomainEndedGoals = 50,

        /// <summary>Personal plan: top-level Goals that have ended section.</summary>
        EndedGoals = 51,
        // The plan sections Insert offers from the client's plan, grouped on screen by structure,
        // narrative, life domain, flat and money.
        GoalPortion = 60,
        SimpleGoals = 61,
        SubGoals = 62,
        UserFields = 63,
        FullNarrative = 64,
        DomainGroupedPortions = 65,
        DomainGroupedGoals = 66,
        DomainGroupedSubGoals = 67,
        DomainAreaOfNeed = 68,
        DomainAppointments = 69,
        DomainCareProviders = 70,
        DomainTechniques = 71,
        SingleStepGoals = 72,
        AllSubGoals = 73,
        AllTechniques = 74,
        TechniqueSummary = 75,
        AllNotesMostRecent = 76,
        AllNotesChronological = 77,
        AllDocuments = 78,
        PersonalBudget = 79,
        BillingRate = 80,
    }

    /// <summary>Which agreements a template section prints on.</summary>
    public enum SaSectionPrintsOn
    {
        /// <summary>
        /// EveryAgreement is 0, the default, so a section prints everywhere unless it is narrowed.
        /// </summary>
        EveryAgreement = 0,
        FirstAgreement = 1,
        /// <summary>
        /// FirstAgreementWithSetupFee narrows FirstAgreement further; a section set to it prints on
        /// no more agreements than FirstAgreement.
        /// </summary>
        FirstAgreementWithSetupFee = 2
    }

    public enum SaTemplateVersionState
    {
        /// <summary>
        /// Draft is 0, so a new version is a draft until published. Replaced follows Published.
        /// </summary>
        Draft = 0,
        Published = 1,
        Replaced = 2
    }

    /// <summary>
    /// Which side of the agreement a signee is on.
    /// </summary>
    public enum SaSigneeSide
    {
        /// <summary>
        /// Person is 0, so a signee with no side set counts as the person's side.
        /// </summary>
        Person   = 0,
        Provider = 1,
        Extra    = 2,
        Client = Person,
        Staff = Extra,
        Other = Extra,
    }

    public enum SaAgreementType
    {
        /// <summary>
        /// DirectSupportAndFacilitatedBuying is a single value of its own, not a combination of 0
        /// and 1; this type has no Flags attribute.
        /// </summary>
        DirectSupport = 0,
        FacilitatedBuying = 1,
        DirectFundHolding = 2,
        DirectSupportAndFacilitatedBuying = 3
    }

    public enum SaDocumentStatus
    {
        /// <summary>
        /// Superseded is last and follows Signed, so a document only reaches it after the earlier
        /// states.
        /// </summary>
        Draft = 0,
        Published = 1,
        Signed = 2,
        Superseded = 3,
        AwaitingSignature = Published
    }

    public enum SaHoursStatus
    {
        /// <summary>
        /// NoChange is 0, the default. The other two values select which hours wording applies.
        /// </summary>
        NoChange      = 0,   // No change to service hours
        HoursIncreased = 1,  // Service hours changed / additional hours offered
        HoursDecreased = 2   // Service hours changed - hours deducted
    }

    public enum SaAddressStatus
    {
        /// <summary>
        /// NoChange is 0, the default. AddressChanged is the only other value.
        /// </summary>
        NoChange       = 0,  // No change to residential address
        AddressChanged = 1   // Residential address changed
    }
}
