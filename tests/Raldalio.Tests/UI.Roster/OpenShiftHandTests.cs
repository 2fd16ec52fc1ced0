using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace Raldalio.Tests.UI.Roster;

/// <summary>The one button an open shift gives on the available-shifts page (OpenShiftWords.HandOf):
/// ask, take the ask back, or only say it is asked.</summary>
public class OpenShiftHandTests
{
    [Theory]
    [InlineData(false, true, false, OpenShiftWords.Hand.Ask)]
    [InlineData(false, false, true, OpenShiftWords.Hand.None)]
    [InlineData(true, true, true, OpenShiftWords.Hand.Withdraw)]
    [InlineData(true, true, false, OpenShiftWords.Hand.WithdrawBlocked)]
    public void Once_asked_the_ask_is_taken_back_only_while_it_may_be(bool asked, bool canAsk, bool canWithdraw, OpenShiftWords.Hand hand)
    {
        var shift = new ApptOpenShiftDto { Asked = asked, CanAsk = canAsk, CanWithdraw = canWithdraw };

        Assert.Equal(hand, OpenShiftWords.HandOf(shift));
    }
}
