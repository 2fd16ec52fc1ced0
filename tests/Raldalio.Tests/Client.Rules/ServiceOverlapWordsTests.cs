/*
 * Checks the two gates on the form that settles two service authorisations covering the same days.
 * CanGo decides whether the chosen outcome may be submitted, and CanFirst decides whether cutting
 * the earlier one short is offered.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Resolving two authorisations that cover the same days (job 18).</summary>
public class ServiceOverlapWordsTests
{
    /// <summary>
    /// Shortened goes without a reason. Neither (keeping both) needs a keep reason. With no pick
    /// the form cannot go, even when a reason is set.
    /// </summary>
    [Theory]
    [InlineData(ServiceOverlapOutcome.Shortened, null, true)]
    [InlineData(ServiceOverlapOutcome.Neither, null, false)]
    [InlineData(ServiceOverlapOutcome.Neither, ServiceOverlapKeepReason.NascIssuedBoth, true)]
    [InlineData(null, ServiceOverlapKeepReason.NascIssuedBoth, false)]
    public void Keeping_both_needs_a_reason(ServiceOverlapOutcome? pick, ServiceOverlapKeepReason? reason, bool go) =>
        Assert.Equal(go, ServiceOverlapWords.CanGo(pick, reason));

    /// <summary>
    /// Cutting the first authorisation short is allowed only when the pair is not twins, can be
    /// shortened and does not start on the same day. Any one of these failing gives false.
    /// </summary>
    [Theory]
    [InlineData(false, true, false, true)]
    [InlineData(false, true, true, false)]
    [InlineData(true, false, false, false)]
    public void The_earlier_one_is_cut_short_only_when_it_can_be(bool twin, bool canShorten, bool sameStart, bool canFirst) =>
        Assert.Equal(canFirst, ServiceOverlapWords.CanFirst(new ServiceOverlapDto { IsTwin = twin, CanShorten = canShorten, SameStart = sameStart }));
}
