using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Core;

/// <summary>
/// Who counts as somebody's own person, and how one section of a record resolves, as plain
/// rules, so the same test asked in several places stays one rule in one place rather than
/// being retyped at each.
/// </summary>
public static class RecordAccessRules
{
    /// <summary>
    /// The scope that stands for one left blank or absent.
    /// </summary>
    public const OwnPeopleScope DefaultScope = OwnPeopleScope.Below;

    /// <summary>
    /// Whether somebody is the viewer's own person, on the scope their code carries.
    ///
    /// <para><see cref="OwnPeopleScope.Led"/> counts the people on a team the viewer leads.</para>
    ///
    /// <para><see cref="OwnPeopleScope.Below"/> counts those and the people on any team below
    /// them.</para>
    ///
    /// <para><see cref="OwnPeopleScope.Rank"/> counts anybody the viewer outranks, whatever team
    /// they are on.</para>
    ///
    /// <para>Every one also counts somebody on a team the viewer covers. The caller works out the
    /// team facts and passes the verdicts in, which keeps this a rule of policy rather than of
    /// storage.</para>
    /// </summary>
    public static bool IsOwnPerson(
        OwnPeopleScope scope,
        bool inLedTeam,
        bool inLedTeamOrBelow,
        bool inCoveredTeam,
        int personRank,
        int viewerRank)
    {
        // A covered team counts under every scope, including an unrecognised one, so it is tested
        // before the scope is looked at.
        if (inCoveredTeam)
            return true;

        // An unrecognised scope value falls back to the led-team test, not to DefaultScope's wider
        // Below. Rank ignores teams entirely: a person at 300 is the viewer's own at 400 and not
        // at 300.
        return scope switch
        {
            OwnPeopleScope.Led => inLedTeam,
            OwnPeopleScope.Below => inLedTeamOrBelow,
            OwnPeopleScope.Rank => personRank < viewerRank,
            _ => inLedTeam,
        };
    }

    /// <summary>
    /// How a section of the record fares for a viewer, settled in one order.
    ///
    /// <para>Somebody's own record opens at once, and full access stands beside it. Without a hold
    /// there is nothing to open, and a section that was left ungated is always open.</para>
    ///
    /// <para>The rest turns on the section's cell in the gate. The viewer's own person, or an
    /// approved request, opens it; otherwise a Request cell asks for a request and any other cell
    /// asks for a reason.</para>
    /// </summary>
    public static SectionAccess Resolve(
        bool holds, bool self, bool fullAccess, SectionGateKind? cell, bool ownPerson, bool approved)
    {
        // Self and full access come before the hold check, so they open a section even when the
        // viewer's codes do not hold it.
        if (self || fullAccess)
            return SectionAccess.Open;
        // Without a hold the section is Absent, even when it is ungated.
        if (!holds)
            return SectionAccess.Absent;
        // A null cell is an ungated section. Past the hold check, it opens like an own person or
        // an approved request.
        if (cell is null || ownPerson || approved)
            return SectionAccess.Open;

        // Every cell kind other than Request asks for a reason, including any kind added later.
        return cell == SectionGateKind.Request ? SectionAccess.Request : SectionAccess.Reason;
    }

    /// <summary>
    /// Whether the viewer may decide somebody's request, as plain rules over facts already in
    /// hand, so the rule can be tested.
    ///
    /// <para>It turns on the position deciding, the viewer's rank against whoever's record the
    /// request is on, and whether the viewer is the requester: nobody decides their own
    /// request.</para>
    /// </summary>
    public static bool MayDecide(
        bool positionDecides, int deciderRank, int personRank, int deciderUserId, int requesterUserId,
        bool mustOutrank = true)
        => positionDecides
           && (!mustOutrank || deciderRank > personRank)
           && deciderUserId != requesterUserId;
}
