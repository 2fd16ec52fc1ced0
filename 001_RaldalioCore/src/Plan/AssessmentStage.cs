namespace Raldalio.Core.Plan;

/// <summary>
/// Where an assessment record stands, named for who holds it NOW
/// — the one calculation every list and the two momentum bars reads.
/// </summary>
public enum AssessmentStage
{
    /// <summary>No record at all yet: the assessment is due (hollow dot, no record).</summary>
    Due = 0,

    /// <summary>With the writer: being written, or still writable.</summary>
    InProgress = 1,

    /// <summary>With the writer after their own "can't find my words".</summary>
    Returned = 2,

    /// <summary>With the lead or the compliance officer: sent to check, not yet approved.</summary>
    WithReviewer = 3,

    /// <summary>Checked but the record has not been published yet — the client is waiting.</summary>
    Approved = 4,

    /// <summary>Published to the client's device; the paper not yet signed — bar step 1 done.</summary>
    NotPublished = 5,

    /// <summary>Had, never updated; the paper not yet signed — published without signing declared.</summary>
    NotSigned = 6,

    /// <summary>Signed, but the client's agreement was never recorded as reached.</summary>
    ToFinalise = 7,

    /// <summary>Published, and the client's agreement recorded reached — the arc's last stop.</summary>
    AgreementFinalised = 8,

    /// <summary>The agreement drawn from the approved record is not published yet: the first agreement stage.</summary>
    AgreementUnpublished = 9,
    AssessmentDue = Due,
    Submitted = WithReviewer,
    ReadyToPublish = Approved,
    AwaitingPersonSignature = NotPublished,
    AwaitingProviderSignature = NotSigned,
    ReadyToFinalise = ToFinalise
}
