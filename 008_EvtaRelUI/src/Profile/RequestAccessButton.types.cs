namespace EvtaRel.UI.Profile;

public partial class RequestAccessButton
{
    /// <summary>One thing behind the profile, as the page put it.</summary>
    public sealed record RequestableSection(string Key, string Label);

    /// <summary>Who can decide, by their own org structure, as the page named them.</summary>
    public sealed record AccessDecider(int UserId, string Name, string Position);

    /// <summary>
    /// The request already travelling, in the page's own words. Passed in rather
    /// than looked up by the button because the button is also used where there
    /// is no target to look up, and because what counts as live is the page's to
    /// say: a withdrawn request must reopen this, not switch it off.
    /// </summary>
    public sealed record PendingRequest(string ToName, DateTime SentOn, string What, int Days);

    /// <summary>
    /// The linkage already in place, in the page's own words. There is exactly
    /// one of these per person, so while it is in place and open nobody can be
    /// asked again: the button leads with it and offers the way back, because
    /// having asked again would say something the system is going to refuse.
    /// </summary>
    public sealed record OpenApprovalView(
        DateTime? Until, string What, string? ApprovedBy, DateTime ApprovedOn, int Days);

    /// <summary>What the employee has composed, handed over to be sent.</summary>
    public sealed record Draft(bool WholeProfile, IReadOnlyList<string> SectionKeys, string Why, int DeciderId);

}
