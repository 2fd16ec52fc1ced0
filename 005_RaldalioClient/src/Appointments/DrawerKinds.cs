using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>How the booking drawer narrows a work type list: by who may claim the shift.</summary>
public static class DrawerKinds
{
    /// <summary>
    /// Removes a supervision type everywhere but the shift it is in, and a type whose client
    /// rule the shift cannot meet: a staff shift cannot need a client, and a shift with clients
    /// cannot forbid them.
    /// </summary>
    public static IEnumerable<ApptKindDto> Offered(
        IReadOnlyList<ApptKindDto> kinds, ApptBookRequest b, bool staffOnly) =>
        // A type that bans the shift's business on its own rule is not offered either: it would
        // only refuse the save, a round trip later.
        kinds.Where(k => DrawerSupervision.InTypeList(k, kinds, b.KindId))
             .Where(k => k.Category != WorkCategory.Supervision || k.Id == b.KindId)
             .Where(k => staffOnly
                 ? k.ClientRule != WorkClientRule.RequireClient
                 : b.Clients.Count == 0 || k.ClientRule != WorkClientRule.ForbidClient);

    /// <summary>
    /// The shift types that can be on a shift away from home, for swapping one home-only type for
    /// another without the client first. Its own current type stays listed.
    /// </summary>
    public static IReadOnlyList<ApptKindDto> AwayFromHouses(
        IReadOnlyList<ApptKindDto> kinds, int ownKindId) =>
        kinds.Where(k => !k.AtHouse || k.Id == ownKindId).ToList();
}
