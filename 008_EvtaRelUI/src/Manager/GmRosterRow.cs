using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Agreements;

namespace EvtaRel.UI.Manager;

/// <summary>One person's row on the GM roster.</summary>
public sealed record GmRosterRow(string Key, string SupportManager, string Team,
    int Clients, int Due, int Overdue, int LongestPastDeadline, string LongestPastDeadlineClient,
    GmChaseCount NotPublished, GmChaseCount NotSigned, GmChaseCount ToFinalise, int Submitted)
{
    /// <summary>How many agreements are chased across the three steps.</summary>
    public int Agreements => NotPublished.Count + NotSigned.Count + ToFinalise.Count;

    /// <summary>
    /// Any step other than NotPublished or NotSigned maps to ToFinalise.
    /// </summary>
    public GmChaseCount Of(AgreementChase step) => step switch
    {
        AgreementChase.NotPublished => NotPublished,
        AgreementChase.NotSigned => NotSigned,
        _ => ToFinalise,
    };
}

/// <summary>A count of agreements stuck at one step, and how long the oldest has waited.</summary>
public sealed record GmChaseCount(int Count, int? OldestDays)
{
    /// <summary>The count of the given step across these clients, against today.</summary>
    public static GmChaseCount Of(IEnumerable<ManagerClientFactsDto> clients, AgreementChase step, DateTime today)
    {
        var ofThis = clients.Where(c => c.AgreementStep == step).ToList();
        // Steps with no computable age are dropped, and -1 marks "none left" so Max never runs on
        // an empty sequence. Ages of zero or more are kept.
        var oldestDays = ofThis.Select(c => AgreementChaseRules.Days(c.AgreementSince, today)).OfType<int>().DefaultIfEmpty(-1).Max();
        // OldestDays is null when no clients are at this step or none had an age, so Oldest shows
        // nothing.
        return new GmChaseCount(ofThis.Count, oldestDays >= 0 ? oldestDays : null);
    }

    /// <summary>
    /// Only exactly 1 takes the singular.
    /// </summary>
    public string Oldest => OldestDays switch
    {
        null => string.Empty,
        1 => "oldest 1 day",
        var d => $"oldest {d:N0} days",
    };
}
