/*
 * Checks which chase step an agreement is on and the date that step counts from, given its status,
 * creation time, publish time and the signatures so far.
 */
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Core;

public class AgreementChaseRulesTests
{
    private static readonly DateTime Created = new(2026, 2, 1);

    [Fact]
    public void A_draft_waits_on_publishing_from_its_generation()
    {
        // A draft has no publish time yet, so null is passed and the step counts from the creation
        // time.
        Assert.Equal((AgreementChase.NotPublished, (DateTime?)Created),
            AgreementChaseRules.Of(SaDocumentStatus.Draft, Created, null, []));
    }

    [Fact]
    public void Both_sides_signed_is_to_finalise_from_the_later_signature()
    {
        var step = AgreementChaseRules.Of(SaDocumentStatus.Published, Created, new DateTime(2026, 2, 3),
            [(SaSigneeSide.Person, new DateTime(2026, 3, 2)), (SaSigneeSide.Provider, new DateTime(2026, 3, 5))]);
        Assert.Equal((AgreementChase.ToFinalise, (DateTime?)new DateTime(2026, 3, 5)), step);
    }

    [Fact]
    public void One_side_signed_is_not_signed_from_publishing()
    {
        // Only the Person side has signed. The step stays NotSigned and keeps the publish time
        // rather than the signing time.
        var step = AgreementChaseRules.Of(SaDocumentStatus.Published, Created, new DateTime(2026, 2, 3),
            [(SaSigneeSide.Person, new DateTime(2026, 3, 2))]);
        Assert.Equal((AgreementChase.NotSigned, (DateTime?)new DateTime(2026, 2, 3)), step);
    }
}
