/*
 * Checks which ending actions a service line chip offers for a set of permissions, through the
 * chip's Endings method, and whether ClientServicesRules shows those endings as a menu.
 */
using EvtaRel.UI.Profile;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.Profile;

public class ServiceEndingsTests
{
    /// <summary>
    /// Builds a chip in which only the document count and the exit notice id vary, so the
    /// permission flags passed to Endings alone decide the result.
    /// </summary>
    private static ServiceLineChip Chip(int documents, int? notice = null) =>
        new(7, "Home support", "HS", "1 Jan – 1 Jul", "Current", "ok", documents, "", true, false, "1", "",
            default(AuthorisationShape), false, 3, ExitNoticeId: notice);

    [Fact]
    public void Who_adds_authorisations_gets_the_cancellation_beside_the_ending()
    {
        // With the right to add authorisations and to exit, the cancellation comes before the
        // ending, and two endings are expected to be drawn as a menu.
        var endings = Chip(2).Endings(canAddAuthorisation: true, canExit: true, canManageServices: false, canApproveExits: false);
        Assert.Equal(["Load NASC cancellation", "End service"], endings.Select(e => e.Word));
        Assert.True(ClientServicesRules.EndingsAsMenu(endings));
    }

    [Theory]
    [InlineData(0, null, false, true, "Delete line")]       // no documents: deleting belongs to who manages services
    [InlineData(0, null, true, false, null)]
    [InlineData(2, 9, true, false, "Complete the exit")]    // a notice on file completes the exit
    public void A_line_offers_only_the_ending_the_user_may_take(int documents, int? notice, bool canExit, bool manages, string? word)
    {
        // When no ending is offered, SingleOrDefault yields the default element, whose Word is
        // null; the second case expects this for a line with no documents and no right to manage
        // services.
        var endings = Chip(documents, notice).Endings(false, canExit, manages, false);
        Assert.Equal(word, endings.SingleOrDefault().Word);
    }
}
