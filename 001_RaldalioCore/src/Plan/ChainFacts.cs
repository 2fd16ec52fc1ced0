using Raldalio.Core.Agreements;

namespace Raldalio.Core.Plan;

/// <summary>
/// The facts the four lights read, gathered so neither caller guesses them
/// differently.
/// </summary>
/// <param name="Clock">Where the latest assessment stands in the cycle.</param>
/// <param name="DaysPastDeadline">How many days the latest assessment is past its deadline.</param>
/// <param name="DeadlineOn">The latest assessment's deadline.</param>
/// <param name="AuthorisationEnds">When the last service authorisation ends.</param>
/// <param name="NextAgreementSigned">
/// Whether any agreement has been signed since the latest ISP date.
/// </param>
/// <param name="AgreementStep">
/// The agreement <see cref="PlanChainVocabulary.AgreementSteps">step</see> that
/// stands, or null when none does.
/// </param>
/// <param name="AgreementSince">When that step stood down.</param>
/// <param name="AgreementOwed">
/// An agreement is owed again, and shows as not generated.
/// </param>
/// <param name="YearlyReviewOn">
/// The date the <i>next</i> yearly review is administratively due
/// (<c>assist_appointment_yearly</c>).
/// </param>
public sealed record ChainFacts(
    AssessmentClock Clock,
    int DaysPastDeadline,
    DateTime? DeadlineOn,
    DateTime? AuthorisationEnds,
    bool NextAgreementSigned,
    AgreementChase? AgreementStep,
    DateTime? AgreementSince,
    bool AgreementOwed,
    DateTime? YearlyReviewOn = null);
