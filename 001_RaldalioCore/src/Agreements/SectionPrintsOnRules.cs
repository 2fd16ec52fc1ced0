using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// Which generated agreements a template section prints on. A section prints on every agreement
/// unless it is set to print on the first agreement only, or on the first agreement only when
/// its funding holds a setup fee.
/// </summary>
public static class SectionPrintsOnRules
{
    /// <summary>The words an editor shows for each choice; nothing else says what the enum values mean.</summary>
    public static string Label(SaSectionPrintsOn on) => on switch
    {
        SaSectionPrintsOn.FirstAgreement => "The first agreement only",
        SaSectionPrintsOn.FirstAgreementWithSetupFee => "The first agreement, when there is a setup fee",
        _ => "Every agreement",
    };

    /// <summary>
    /// The note an editor shows against a section whose rule is not plain. <b>Every agreement is plain</b> and draws no note at all; a conditional rule
    /// says in so many words what it prints and on whom. <c>null</c> when there is nothing to say.
    /// </summary>
    public static string? OutlineNote(SaSectionPrintsOn? on) => on switch
    {
        SaSectionPrintsOn.FirstAgreement => "Prints in the line's first agreement only",
        SaSectionPrintsOn.FirstAgreementWithSetupFee => "Prints in the line's first agreement, when its funding holds a setup fee",
        _ => null
    };

    /// <summary>
    /// Why a section was left out of a client's agreement: on a first agreement because the funding holds
    /// no setup fee, otherwise because the line already has a signed agreement.
    /// </summary>
    public static string LeftOutNote(string clientName, bool firstAgreement) => firstAgreement
        ? $"Left out of {clientName}'s agreement: their funding holds no setup fee"
        : $"Left out of {clientName}'s agreement: their line already has a signed agreement";

    /// <summary>
    /// Whether a section prints on one generated agreement. A null or unknown choice falls to every
    /// agreement, so it always prints. A setup fee of zero or below counts as none, so a first
    /// agreement with a fee of 0 leaves a FirstAgreementWithSetupFee section out.
    /// </summary>
    public static bool Prints(SaSectionPrintsOn? on, bool firstAgreement, decimal setupFee) => on switch
    {
        SaSectionPrintsOn.FirstAgreement => firstAgreement,
        SaSectionPrintsOn.FirstAgreementWithSetupFee => firstAgreement && setupFee > 0,
        _ => true,
    };

    /// <summary>
    /// Whether any section has <b>left</b> the default of printing on every agreement. A section with no
    /// choice counts as every agreement.
    /// </summary>
    public static bool AnyConditional(IEnumerable<SaSectionPrintsOn?> choices)
        => choices.Any(c => (c ?? SaSectionPrintsOn.EveryAgreement) != SaSectionPrintsOn.EveryAgreement);

    /// <summary>Every choice an editor is offered, in the order it is offered.</summary>
    public static IReadOnlyList<SaSectionPrintsOn> All { get; } =
    [
        SaSectionPrintsOn.EveryAgreement,
        SaSectionPrintsOn.FirstAgreement,
        SaSectionPrintsOn.FirstAgreementWithSetupFee,
    ];
}
