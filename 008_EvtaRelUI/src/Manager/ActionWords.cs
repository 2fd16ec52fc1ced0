using Raldalio.Application.DTOs.Governance;

namespace EvtaRel.UI.Manager;

/// <summary>The wording of the organisation's open actions on the area cards.</summary>
public static class ActionWords
{
    public const string Closed = "closed";
    public const string AwaitingApproval = "awaiting-approval";

    /// <summary>True when the action waits on the reader's go.</summary>
    public static bool NeedsMe(OrgActionDto a, int me) => a.Status == AwaitingApproval && a.ApproverId == me;

    /// <summary>What the action is, as a row's title.</summary>
    public static string Subject(OrgActionDto a) =>
        string.IsNullOrWhiteSpace(a.ActionType) ? a.Request : $"{a.ActionType} · {a.Request}";

    /// <summary>Where the action stands for the reader, as a row's note.</summary>
    public static string Card(OrgActionDto a, int me) =>
        (NeedsMe(a, me) ? "Waiting on your go" : a.Status == AwaitingApproval ? "Waiting on approval" : Statuses.Facts(a).YouHave ? "With you" : "Open")
        + (string.IsNullOrWhiteSpace(a.People) ? "" : " · " + a.People);

    /// <summary>What an action's status says.</summary>
    public static class Statuses
    {
        public sealed record StatusFacts(bool YouHave);

        public static StatusFacts Facts(OrgActionDto a) => new(a.Mine && a.Status != Closed);
    }
}

/// <summary>Whether an action's text is about a team or service.</summary>
public static class ActionShown
{
    /// <summary>True when the text names any of the names given.</summary>
    public static bool Related(string text, params string?[] names) =>
        names.Any(n => !string.IsNullOrWhiteSpace(n) && text.Contains(n, StringComparison.OrdinalIgnoreCase));
}
