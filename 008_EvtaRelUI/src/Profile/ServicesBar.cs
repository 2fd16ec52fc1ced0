using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Optional members default to an active line with no exit notice, so chips built without exit data
/// read as active.
/// </summary>
public sealed record ServiceLineChip(int LineId, string Service, string Code, string Period, string Status,
    string ToneKey, int DocumentCount, string ChipTitle, bool IsLive, bool IsEarlier, string Rank,
    string FactsLabel, AuthorisationShape Shape, bool UsesFunding, int ServiceTypeId,
    ServiceLineStatus LineStatus = ServiceLineStatus.Current, bool AwaitsExitApproval = false,
    int? ExitNoticeId = null, int? DeclinedExitId = null)
{
    /// <summary>
    /// Singular only when the count is exactly 1; zero and every other count take the plural, so 0
    /// gives "0 documents" and 3 gives "3 documents".
    /// </summary>
    public string DocLabel => DocumentCount == 1 ? "1 document" : $"{DocumentCount} documents";
    // Does this line carry a pending (submitted) exit notice.
    public bool ExitIsPending => LineStatus == ServiceLineStatus.ExitSubmitted;
}

public sealed record ServicesBar(IReadOnlyList<ServiceBarChip> Chips, IReadOnlyList<ServiceBarItem> Ended, bool ShowBack);
