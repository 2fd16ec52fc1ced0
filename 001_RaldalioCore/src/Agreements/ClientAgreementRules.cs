using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// How a client agreement's plan sections read: which print once per life domain, and which goal group a
/// goal section shows.
/// </summary>
public static class ClientAgreementRules
{
    /// <summary>A section printed once for each life domain, under that domain's heading.</summary>
    public static bool IsDomainSlot(SaSectionType type) => type is SaSectionType.DomainStrengths
        or SaSectionType.DomainOutcomes or SaSectionType.DomainOutcomeProgress or SaSectionType.DomainSupportNeeds
        or SaSectionType.DomainRisks or SaSectionType.DomainActiveGoals or SaSectionType.DomainCompletedGoals
        or SaSectionType.DomainNewGoals or SaSectionType.DomainAchievedGoals or SaSectionType.DomainEndedGoals;

    /// <summary>The one goal group a section shows; null for a section of several groups, or none.</summary>
    public static AgreementGoalGroup? GroupOfSection(SaSectionType type) => GroupsOf(type) is [var only] ? only : null;

    /// <summary>Every goal group a section shows: completed goals are those achieved and those stopped.</summary>
    public static IReadOnlyList<AgreementGoalGroup> GroupsOf(SaSectionType type) => type switch
    {
        SaSectionType.ActiveGoals or SaSectionType.DomainActiveGoals
            or SaSectionType.NewGoals or SaSectionType.DomainNewGoals => [AgreementGoalGroup.Current],
        SaSectionType.AchievedGoals or SaSectionType.DomainAchievedGoals => [AgreementGoalGroup.Achieved],
        SaSectionType.EndedGoals or SaSectionType.DomainEndedGoals => [AgreementGoalGroup.Stopped],
        SaSectionType.CompletedGoals or SaSectionType.DomainCompletedGoals => [AgreementGoalGroup.Achieved, AgreementGoalGroup.Stopped],
        _ => [],
    };

    /// <summary>The heading a goal group prints under.</summary>
    public static string GroupTitle(AgreementGoalGroup group) => group switch
    {
        AgreementGoalGroup.Achieved => "Achieved goals",
        AgreementGoalGroup.Stopped => "Goals no longer being worked on",
        _ => "Active goals",
    };

    /// <summary>The title the agreement bar shows for a step that waits on someone: the person's signature, or
    /// the provider's countersignature.</summary>
    public static string BarTitle(AgreementStep step) => step switch
    {
        AgreementStep.YouSign => "Service agreement to sign",
        AgreementStep.TheyCounter => "Service agreement to countersign",
        _ => "Service agreement",
    };

    /// <summary>The link to a line's earlier agreements, given as a count only.</summary>
    public static string Earlier(int count) => count == 1 ? "1 earlier agreement" : $"{count} earlier agreements";

    /// <summary>The link to a line's superseded agreements, given as a count only.</summary>
    public static string Superseded(int count) => count == 1 ? "1 superseded agreement" : $"{count} superseded agreements";

    /// <summary>Whether a goal group's goals start ticked: the goals being worked on do, those achieved or stopped
    /// are ticked by hand.</summary>
    public static bool TickedByDefault(AgreementGoalGroup group) => group == AgreementGoalGroup.Current;

    /// <summary>Whether generating needs at least one goal or need ticked: only when the template has a goal
    /// group, or a support needs section with needs to tick.</summary>
    public static bool NeedsATick(int groupCount, bool hasSupportNeeds, int needCount) =>
        groupCount > 0 || (hasSupportNeeds && needCount > 0);

    /// <summary>The label of the tick that keeps the setup fee in a first agreement.</summary>
    public static string SetupFeeTick(decimal fee) => $"Charge the setup fee of ${fee:N2}";

    /// <summary>The note in place of the tick on a later agreement: the fee belongs to the first one only.</summary>
    public static string SetupFeeNotFirst(decimal fee) =>
        $"The setup fee (${fee:N2}) is charged on the client's first agreement only, so this one leaves it out.";

    /// <summary>Whether a signer's relationship is the client themself: "Self", "Myself", or the client's own
    /// first name.</summary>
    public static bool IsSelf(string relationship, string clientFirstName)
    {
        var r = relationship.Trim();
        return r.Equals("Self", StringComparison.OrdinalIgnoreCase) || r.Equals("Myself", StringComparison.OrdinalIgnoreCase)
            || (clientFirstName.Trim() is { Length: > 0 } first && r.StartsWith(first, StringComparison.OrdinalIgnoreCase));
    }
}
