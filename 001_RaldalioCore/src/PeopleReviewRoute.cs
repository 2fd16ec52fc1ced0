namespace Raldalio.Core;

/// <summary>
/// Where a reviewer goes from an entry under review: the person it is about, or the goal it was
/// written on. Ids come in as the text the route carries.
/// </summary>
public static class PeopleReviewRoute
{
    /// <summary>The person's own record.</summary>
    public static string ClientHome(string clientId) => "/people/" + Uri.EscapeDataString(clientId);

    /// <summary>One goal on the person's plan; the plan itself when the entry names no goal.</summary>
    public static string GoalPage(string clientId, string goalId) =>
        string.IsNullOrEmpty(goalId)
            ? ClientHome(clientId) + "?tab=plan"
            : ClientHome(clientId) + "?tab=plan&view=goal&item=" + Uri.EscapeDataString(goalId);
}
