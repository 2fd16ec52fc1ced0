namespace Raldalio.Core.Governance
{
    /// The kinds of document held on the documents register - stored byte column.
    public enum GovDocumentKind : byte
    {
        /// <summary>
        /// Stored in a byte column, so values stay within 1-255 and are never renumbered.
        /// </summary>
        Policy = 1,
        GovernanceDocument = 2,
        JobOffer = 3,
        EmploymentAgreement = 4,
        Resource = 5,
        Report = 6,
        /// <summary>A meeting's minutes, written by the minute taker and approved at the meeting.</summary>
        Minutes = 7,
    }
}
