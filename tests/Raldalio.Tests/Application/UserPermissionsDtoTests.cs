/*
 * Guards that FromPermissions sets CanViewAllClients only from the all-clients permission, never
 * from the own-clients one.
 */
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Tests.Application;

public class UserPermissionsDtoTests
{
    [Fact]
    public void Viewing_only_ones_own_clients_does_not_read_as_viewing_every_client()
    {
        Assert.False(UserPermissionsDto.FromPermissions(1, "Worker", 1, ["CLIENTS_VIEW_OWN"]).CanViewAllClients);
        Assert.True(UserPermissionsDto.FromPermissions(1, "Manager", 2, ["CLIENTS_VIEW_ALL"]).CanViewAllClients);
    }
}
