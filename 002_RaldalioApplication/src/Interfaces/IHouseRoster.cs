using Raldalio.Core.Houses;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What the house roster has to ask somewhere else — the one contract the test mocks where the old app
/// let the SQL join the two. Nothing here is shaped for screen, which is the point: Houses cannot reach a screen
/// concern, so the reads the controller ran off the one context file move here untouched.
///
/// Two of these are the contract resolving itself. Houses asks what sits where somebody lives, and
/// where somebody's hours are drawn from — the roster has <b>never read a contract</b>, and going to one now is what
/// lets Support hold real ones. The site roster then spends agent hours against each client's hourly agreement, which
/// before this answered 0 for every site — and the figures had never stood next to the
/// house roster's own to be noticed. A client on no hourly agreement spends nothing, which is the old app's own 0;
/// a client is only left out altogether where there are no records at all, which is its "Not Returned".
/// </summary>
public interface IHouseRoster
{
    /// <summary>
    /// Null where the house does not exist. What comes back is not shaped for screen, since Houses
    /// cannot reach a screen concern.
    /// </summary>
    Task<RosterHouse?> RosterHouseAsync(int houseId);

    /// <summary>
    /// Null where the site does not exist. The site roster spends agent hours against each client's
    /// hourly agreement, and a client on none spends 0.
    /// </summary>
    Task<RosterSite?> RosterSiteAsync(int siteId);

    /// <summary>
    /// Which house a placement sits at, read from the placement itself — the same C4217 the contract's own pairing of a
    /// facility to a house reads, and not this place's ADDRESS COSTING field, which on an accepted house is no longer
    /// filled in at all. Null where there is no such placement or the placement names no house.
    /// </summary>
    Task<int?> HouseOfPlaceAsync(int placeId);

    /// <summary>
    /// The other places at the site a placement sits at, in their own order — never the place itself, which is why the
    /// roster starts above zero. Empty where the site no longer holds a second one.
    /// </summary>
    Task<IReadOnlyList<int>> SitePlacesAsync(int placeId);

    /// <summary>
    /// The agent IDs on every agent agreement at one house, each distinct, 0 where an agreement holds none. One
    /// request per house rather than per client: a house's rosters show every tenant, so reading the house's own list
    /// once is the whole of the agents' pass. Returned as the IDs rather than resolved to people, because only the
    /// roster knows which names it is going to print. The range is the house's own date window, the one the agents'
    /// schedule cuts the pass to. An agent recorded once for each placement reaches the set once — see
    /// CONTRACT_TRAN_CACHED.DistinctWorkerIds.
    ///
    /// Null where no contractor runs the house — which is <i>not</i> the same as a house with no agent at it, and had
    /// to become different when the manager entered his own. Before that the two were one thing
    /// and the roster tried a workforce it could not have: the old app's own DEFAULT, two agents picked up off a
    /// constant, is why the bundled tenant still holds four outside agencies.
    /// </summary>
    Task<IReadOnlyList<int>?> HouseStaffAsync(int placeId, DateTime from, DateTime to);

    /// <summary>
    /// Every manager's own worker at the house — the workers resolved, the hours never: <see cref="RosterWorkerEntry.Id"/>
    /// is not an id, it is the account typed into the agent agreement, and what an agent contributes while working for
    /// somebody else is that somebody else's hours, not his own. A house whose agent agreements name nobody gets nothing,
    /// which is what the report prints.
    ///
    /// What an agent did in his OWN right, where the house itself is his own — the manager's warden
    /// working her site draws that site's clients and no one else's, and the old app's agent ride-along was where she
    /// could not. This is <em>keyed by the manager, not by the person he put to work</em>: an outside agency on the same
    /// job is the agents' own workforce and never this, so a named worker of his own here is the
    /// roster speaking to somebody whose id would otherwise have appeared nowhere in it.
    ///
    /// Keyed by the house's OPERATOR, not by the agent's own account: every worker on an agreement at a house the agent
    /// runs assists that house on the agent's own roster (a house's own
    /// contractor assisting himself held no agreement at the house, no kind worked with 0 committed documents, and came
    /// out not-returned). The manager query is the exact narrowing of this one — (host operator = the agent's own
    /// <see cref="RosterOwnStaff.ContractorId"/>) AND (this operator rule) AND (that own-workforce rule) — so
    /// there is one definition of "works for the house's operator on its hours," not two, and a manager's own roster
    /// can never fall out at the rows this scheme keeps.
    ///
    /// IDs stay in source storage order, exactly as <see cref="HouseStaffAsync"/> returns its own.
    /// </summary>
    Task<IReadOnlyList<RosterOwnStaff>?> OwnStaffAsync(IReadOnlyList<int> placeIds, DateTime from, DateTime end);

    /// <summary>
    /// Every agreement the roster's clients are on that the hours come out of — continuing hours and hours for a
    /// shorter period — read as the pool in <see cref="HourPoolRules"/> sees it. One request for all of them, where
    /// the pool was asked for one client at a time: a house's part worked out one contract a day, and the old
    /// app's create pass (Child ConstantModule *holidayHourCreation_RaldalioModule:9) the same.
    ///
    /// A client absent from the result is on no such agreement and spends nothing; the roster already forces that to 0.
    /// </summary>
    Task<IReadOnlyDictionary<int, IReadOnlyList<HourPoolRules.HoursFrom>>> ClientHoursAsync(IReadOnlyCollection<int> clientIds);

    /// <summary>
    /// The pay pool a placement's site reads — the workforce above it — or null where the site or its pool isn't there.
    /// </summary>
    Task<RosterPoolSite?> PoolSiteOfPlaceAsync(int placeId);

    /// <summary>
    /// Every site a login's own worker is paid up to, for the report's drop-down — see <see cref="RosterPoolMine"/>.
    /// </summary>
    Task<IReadOnlyList<RosterPoolSite>> PoolSitesToldAsync(int userId);
}
