using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Plan;

/// <summary>
/// The assessment chain's step rules, free of the database: which step a row stands at, what
/// counts as agreement, what bars the person's next one. Call, x1418 and x1416 each decide this and
/// each used to slightly differ (a review with no reviewer date counted as finished by two of the
/// three, as a live draft by the other), and x1416 missed that a draft hands the clock to the reviewer
/// once the writer finishes and a rejected agreement cannot be accepted as it stands; now all of them
/// come here. How the agreement was sent on and handled was drawn from MyPlanAssessment in x1416 alone
/// and x4629 had no chain column for it, so it sits inside the Agreements projections now too.
/// </summary>
public static class AssessmentChainRules
{
    /// <summary>X1314: which types count as agreement and put the person's next one off 90 days.</summary>
    public static bool MakesAgreement(MyPlanAssessmentType type)
        => type != MyPlanAssessmentType.Checkpoint;

    /// <summary>
    /// What has to happen before a row leaves the assessor: a document pack may still be being worked
    /// on, or be waiting while an earlier one is. The agreement checks stop at a superseded pack, since
    /// whatever replaced it starts its own chase (x1416 QueryDocumentChaseStep's stop, moved here from
    /// the query).
    /// </summary>
    public readonly record struct AgreementFacts(SaDocumentStatus Status, AgreementChase? Step);

    /// <returns>Null when there is nothing to do any more (signed, or parked without something going wrong; x1415).</returns>
    public static AssessmentStage? StageOf(
        MyPlanAssessmentType type,
        MyPlanAssessmentStatus status,
        DateTime? reviewedOn,
        IEnumerable<AgreementFacts> agreements)
    {
        switch (status)
        {
            // This switch runs before the agreement checks, so these three statuses never look at
            // a row's packs.
            case MyPlanAssessmentStatus.Returned:
                return AssessmentStage.Returned;   // sent back to the assessor to put right (F332)
            case MyPlanAssessmentStatus.Draft:
                // A draft that already carries a reviewer date counts as with the reviewer, even
                // though its status was never moved on to Submitted.
                return reviewedOn is null ? AssessmentStage.InProgress : AssessmentStage.WithReviewer;
            case MyPlanAssessmentStatus.Submitted:
                return AssessmentStage.WithReviewer;
        }

        // Any status not handled above and not Reviewed or Finalized has nothing left to do, so it
        // yields null rather than a step.
        if (status is not (MyPlanAssessmentStatus.Reviewed or MyPlanAssessmentStatus.Finalized))
            return null;
        // Checkpoints never reach the agreement checks: a reviewed checkpoint waits on approval
        // only, and a finalized one is done.
        if (!MakesAgreement(type))
            return status == MyPlanAssessmentStatus.Reviewed ? AssessmentStage.Approved : null;

        // Superseded packs are dropped before any step is read, so a replaced pack never holds the
        // chain back; an empty list falls through to the signed check below.
        List<AgreementFacts> chain = agreements.Where(a => a.Status != SaDocumentStatus.Superseded).ToList();
        List<AgreementChase> steps = chain.Where(a => a.Step is not null).Select(a => a.Step!.Value).ToList();
        // Min picks the step furthest behind across the live packs, taking the enum's declared
        // order as the order of the chase: with one pack NotPublished and another NotSigned, the
        // row stands at NotPublished.
        if (steps.Count > 0)
            return steps.Min() is AgreementChase.NotPublished ? AssessmentStage.NotPublished
                 : steps.Min() is AgreementChase.NotSigned    ? AssessmentStage.NotSigned
                 : AssessmentStage.ToFinalise;

        // The chain has reached out of its own accord by paper or e-mail and never come back
        // (finalising x1416, which had dropped it as part of the move).
        if (status is MyPlanAssessmentStatus.Finalized) return null;
        // Only a Reviewed row gets this far. It counts as published once any live pack is signed,
        // otherwise as not published, and that includes the case of no packs at all.
        return chain.Any(a => a.Status == SaDocumentStatus.Signed) ? AssessmentStage.ToFinalise : AssessmentStage.NotPublished;
    }

    /// <summary>Whether a row standing at this step has dealt with every (assessment-until) end date the
    /// line has had so far (x1416 QueryOutstanding's rule, moved here from the query).</summary>
    public static bool Follows(AssessmentStage stage, bool authorisationEnded) =>
        stage == AssessmentStage.WithReviewer
        || (stage == AssessmentStage.NotSigned && !authorisationEnded);

    /// <summary>Whether something pulling people together (x1417, x1419) expects one on a row standing at this step.</summary>
    public static bool Arrives(AssessmentStage stage) => stage is AssessmentStage.Due
        or AssessmentStage.Returned or AssessmentStage.Approved
        or AssessmentStage.ToFinalise;

    /// <summary>Whether a row standing at this step needs something done now (x1417's flag on the same sets x1416
    /// lists, close order first; badge on x2339, just plans x2313 MakeOutstanding).</summary>
    /// <param name="makesAgreement">Signing is the clock: late against the deadline, or behind the agreement route. Upkeep (documents and assessments) is not, signing just stops it: nothing to chase, urgent only in the room.</param>
    public static bool Urgent(AssessmentStage stage, bool makesAgreement, bool pastDeadline, bool authorisationEnded) => stage switch
    {
        AssessmentStage.WithReviewer => false,
        AssessmentStage.NotSigned or AssessmentStage.Approved or AssessmentStage.ToFinalise
            or AssessmentStage.NotPublished => authorisationEnded,
        _ => makesAgreement && pastDeadline
    };
}
