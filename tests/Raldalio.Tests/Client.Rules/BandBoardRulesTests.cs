/*
 * Checks that the band board lists all six authority bands in a fixed order, senior management
 * down to client, even when no position sits in a band. Each row counts the positions in that band
 * and sums their holders as people.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client.Admin;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The band board draws each band once, with the positions that sit in it.</summary>
public class BandBoardRulesTests
{
    [Fact]
    public void Every_band_stands_once_with_its_positions()
    {
        var editor = new PermissionEditorDto
        {
            Positions =
            [
                new() { RoleId = 1, RoleName = "Service manager", AuthorityLevel = "Management", HolderCount = 2 },
                new() { RoleId = 2, RoleName = "Support worker", AuthorityLevel = "Staff", HolderCount = 5 },
            ],
        };

        var rows = BandBoardRules.Rows(editor);

        Assert.Equal(["Senior management", "Management", "Supervisor", "Staff", "Contractor", "Client"],
            rows.Select(r => r.Label));
        Assert.Equal([0, 1, 0, 1, 0, 0], rows.Select(r => r.Positions));
        // Staff holds only one position, so People equals that position's holder count of 5.
        Assert.Equal(5, rows.Single(r => r.Label == "Staff").People);
    }
}
