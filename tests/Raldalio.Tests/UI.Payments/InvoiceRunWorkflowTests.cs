/*
 * Checks that InvoiceRunWorkflow keeps only the answer to the latest stream pick when two setup
 * reads overlap. The stub hands out a separate pending task for each stream, so the test decides
 * which read finishes first.
 */
using EvtaRel.UI.Payments.Workflows;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Payments;

/// <summary>A new invoice run, with one stream picked and then another.</summary>
public class InvoiceRunWorkflowTests
{
    [Fact]
    public async Task A_stream_read_that_answers_after_the_next_pick_is_not_kept()
    {
        var first = new TaskCompletionSource<InvoiceSetupDto>();
        var second = new TaskCompletionSource<InvoiceSetupDto>();
        var flow = new InvoiceRunWorkflow(ApiStub.With((name, args) => name == "GetInvoiceSetupAsync"
            ? ((InvoiceStream)args![0]! == InvoiceStream.Nzno ? first.Task : second.Task) : null), null);

        // Both picks start before either read answers.
        var nzno = flow.PickAsync(InvoiceStream.Nzno);
        var residential = flow.PickAsync(InvoiceStream.Residential);
        // The later pick's read answers first and the earlier one answers last. A flow that kept
        // whichever answer arrived last would end up on Nzno.
        second.SetResult(new InvoiceSetupDto { Stream = InvoiceStream.Residential, PeriodStart = new DateTime(2026, 3, 2) });
        first.SetResult(new InvoiceSetupDto { Stream = InvoiceStream.Nzno, PeriodStart = new DateTime(2026, 1, 5) });
        await Task.WhenAll(nzno, residential);

        // Setup and PeriodStart must both come from Residential, the later pick.
        Assert.Equal(InvoiceStream.Residential, flow.Setup?.Stream);
        Assert.Equal(new DateTime(2026, 3, 2), flow.PeriodStart);
    }
}
