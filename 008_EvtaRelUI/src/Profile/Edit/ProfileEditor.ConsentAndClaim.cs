using Raldalio.Application.DTOs.Services;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// The one piece of the first commit's BuildClaimForm that does not stand again in ProfileEditor.cs: its
/// split-hold note, which stood between the invoice number's row and the same-invoice check. It reads
/// the organisation's funding terms (tenant.Funding.Divides, tenant.AdminFee.PaysGst), a split of the
/// claim (FundingCalc.ClaimShares, FundingSheetState.CrossCheck, FundingSplit.Decide and MessageFor) and
/// ServiceClaimListDto.OwnAmount, which stand under no name: nothing in the program decides when a
/// split claim is held or words it, and the organisation's settings carry no such terms to read.
/// </summary>
public sealed partial class ProfileEditor
{
    void AddSplitHoldNote(bool readOnly, TextField amount, TextField reference, ServiceClaimListDto claim)
    {
        // The hold message appears only when every condition holds and the amount and invoice
        // number both parse. Otherwise the note shows nothing.
        if (!readOnly)
            Items.Add(new LiveNote(() => amount.TryParse(out decimal n)
                && tenant.Funding.Divides
                && !tenant.AdminFee.PaysGst
                && Raldalio.Client.Funding.FundingCalc.ClaimShares(n)
                && reference.TryParse(out string r)
                && Raldalio.Client.Funding.FundingSheetState.CrossCheck(tenant.Funding, n, false, r, false) is not null
                && Raldalio.Client.Funding.FundingSplit.MessageFor(
                    Raldalio.Client.Funding.FundingSplit.Decide(tenant.Funding, n, r,
                        false, claim?.OwnAmount ?? false, false)) is { Length: > 0 } hold
                    ? hold
                    : null, () => "warn"));
    }
}
