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

    /// <summary>
    /// The ways this line can be ended by the current user (<see cref="ClientServicesRules.LineEndings"/>):
    /// the NASC cancellation belongs to those who add authorisations.
    /// </summary>
    public IReadOnlyList<(string Word, string Scope)> Endings(bool canAddAuthorisation, bool canExit,
        bool canManageServices, bool canApproveExits) =>
        ClientServicesRules.LineEndings(LineStatus, DocumentCount, ExitIsPending, LineId,
            hasNotice: ExitNoticeId is not null, hasDeclined: DeclinedExitId is not null,
            holdsNoticeKey: canAddAuthorisation, endsServices: canExit,
            managesServices: canManageServices, approvesExits: canApproveExits);
}

public sealed record ServicesBar(IReadOnlyList<ServiceBarChip> Chips, IReadOnlyList<ServiceBarItem> Ended, bool ShowBack);
