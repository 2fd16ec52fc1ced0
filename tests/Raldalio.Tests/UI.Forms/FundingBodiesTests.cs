/*
 * Renders two funding bodies over plain objects and checks that input reaches their state. The
 * payment review block writes a chosen date into the review state, and the provider edit body
 * turns away an oversized bank proof with a message.
 */
using Bunit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Funding.Workflows;
using Microsoft.AspNetCore.Components.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.Forms;

// Funding's record and workflow bodies: each draws on plain input and takes what is typed.
public class FundingBodiesTests
{
    [Fact]
    public void Finance_sets_the_date_the_GST_answer_takes_effect_from()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var panel = new PaymentPanel(new FundingPaymentRowDto { Id = 4, ClientName = "Ana Lee", PayeeName = "Harbour Care", ReviewStatus = PaymentReviewStatus.AwaitingFinance });
        var state = new PaymentReviewState(panel, null!, reviewsHere: false, canFinance: true);
        var cut = ctx.Render<PaymentReviewBlock>(p => p.Add(x => x.Panel, panel).Add(x => x.State, state));
        var date = cut.FindComponent<DsDateField<string>>();
        // The date field hands over its value as a string, and the state holds it as a DateTime at
        // midnight.
        cut.InvokeAsync(() => date.Instance.ValueChanged.InvokeAsync("2026-03-02"));
        Assert.Equal(new DateTime(2026, 3, 2), state.EffectiveFrom);
    }

    [Fact]
    public void A_bank_proof_over_20_MB_is_refused_with_a_message()
    {
        using var ctx = new BunitContext();
        var flow = new ProviderEditWorkflow(null!, new ProviderRecordDto { LegalName = "Harbour Care" }, ProviderScope.Bank);
        var cut = ctx.Render<ProviderEditBody>(p => p.Add(x => x.Flow, flow));
        // A file of 21 MiB of zeros is one mebibyte over the 20 MB limit, and the refused file's
        // name is not kept on the workflow.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[21 * 1024 * 1024], "statement.pdf"));
        Assert.Contains("larger than 20 MB", cut.Markup);
        Assert.Null(flow.ProofFileName);
    }
}
