/*
 * What happens when a supervision session is not tapped.
 */
namespace Raldalio.Core.Roster;

public enum SupervisionNoTap : byte
{
    Lapses = 1,
    ManagerSays = 2,
}
