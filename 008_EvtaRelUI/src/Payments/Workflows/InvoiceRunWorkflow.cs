using Raldalio.Application.DTOs.Funding;
using Raldalio.Core;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.SaveStatus;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>
/// Invoice a stream of claims.
///
/// One question — which stream? — and then the run is made. A refusal from generation is shown
/// as the failure.
/// </summary>
public sealed class InvoiceRunWorkflow(IRaldalioApiClient api, SaveStatusState? status) : WfWorkflow
{
    public InvoiceStream Stream { get; private set; } = InvoiceStream.Nzno;

    public static readonly InvoiceStream[] Streams =
        [InvoiceStream.Nzno, InvoiceStream.Residential, InvoiceStream.JobSeeker];

    public string Number { get; private set; } = "";

    /// <summary>What the chosen stream has to invoice, with its default dates. Null until a stream has
    /// been read, or when reading it failed.</summary>
    public InvoiceSetupDto? Setup { get; private set; }

    public DateTime? PaidTo { get; private set; }
    public DateTime? PeriodStart { get; private set; }
    public DateTime? PeriodEnd { get; private set; }

    public void SetPaidTo(DateTime? v) { PaidTo = v; Subtitle = SubtitleFor(); Notify(); }
    public void SetPeriodStart(DateTime? v) { PeriodStart = v; Subtitle = SubtitleFor(); Notify(); }
    public void SetPeriodEnd(DateTime? v) { PeriodEnd = v; Subtitle = SubtitleFor(); Notify(); }

    /// <summary>Whether the funder's invoice number is already in use; null when it is blank or has
    /// not been checked.</summary>
    public InvoiceNumberClashDto? Clash { get; private set; }

    /// <summary>True while <see cref="PickAsync"/> is reading what is owing.</summary>
    public bool Loading { get; private set; }

    // Counts picks, so only the reply to the latest one is kept.
    private int _picks;

    /// <summary>The run once it has been made.</summary>
    public InvoiceRunDetailDto? Made { get; private set; }

    /// <summary>
    /// Dirty only once a stream has been read and nothing made: a typed number, or any date moved
    /// off the defaults the stream came with.
    /// </summary>
    public override bool IsDirty => Made == null && Setup is { } setup
        && (Number.Length > 0
            || PaidTo != setup.PaidTo
            || PeriodStart != setup.PeriodStart
            || PeriodEnd != setup.PeriodEnd);

    /// <summary>
    /// Chooses the stream and reads what there is to invoice on it, with its default dates.
    /// </summary>
    public async Task PickAsync(InvoiceStream stream)
    {
        // The stream is set before the read, so a failed read still leaves the chosen stream
        // showing, with Setup null.
        int pick = ++_picks;
        Stream = stream;
        // A failure from an earlier pick is cleared so it does not stand over the new read.
        Failure = null;
        Loading = true;
        Notify();

        try
        {
            InvoiceSetupDto setup = await api.GetInvoiceSetupAsync(stream);
            if (pick != _picks) return;
            Setup = setup;
            PaidTo = Setup.PaidTo;
            PeriodStart = Setup.PeriodStart;
            PeriodEnd = Setup.PeriodEnd;
        }
        catch (Exception ex)
        {
            if (pick != _picks) return;
            // Setup is cleared on failure so a stream that could not be read never shows another
            // stream's dates or subtitle.
            Setup = null;
            Failure = ex.ToUserMessage();
        }

        Loading = false;
        Subtitle = SubtitleFor();
        Notify();
    }

    /// <summary>
    /// What the run is about, said above it. Null when there is nothing to say.
    /// </summary>
    private string? SubtitleFor()
    {
        // A stream that was refused, or never read, gets no subtitle.
        if (Setup is not { Refusal: null } s) return null;

        // A stream priced by paid-to date is described by that date alone; the others by their
        // period, and a missing date falls back to the label.
        if (s.UsesPaidTo)
        {
            return PaidTo is { } paidTo
                ? InvoiceRules.Label(Stream) + " · claims paid up to " + paidTo.ToString("d MMMM yyyy", NzCulture.Nz)
                : InvoiceRules.Label(Stream);
        }

        return PeriodStart is { } start && PeriodEnd is { } end
            ? $"{InvoiceRules.Label(Stream)} · {start.ToString("d MMM", NzCulture.Nz)} – {end.ToString("d MMM yyyy", NzCulture.Nz)}"
            : InvoiceRules.Label(Stream);
    }

    public override string Eyebrow => "Payments";
    public override string Title => "New invoice run";
    public override IReadOnlyList<string> StepNames => [Title];
    public override string FinishLabel => "Generate";
    public override bool Wide => false;
    public override string Rule => "Nothing is generated until you press Generate, and nothing is invoiced until you press Invoice on the run.";
    public override string DiscardLine => "No run has been generated.";

    /// <summary>
    /// Generate opens once a stream has been read without a refusal, with the number it requires
    /// and no number already in use.
    /// </summary>
    public override bool CanNext => !Loading && Setup is { Refusal: null } setup
        && (!setup.NumberRequired || Number.Length > 0)
        && Clash?.Clash != true;

    /// <summary>Normalises the number — trimmed, blank left blank — and asks whether it is taken.</summary>
    public async Task SetNumberAsync(string value)
    {
        Number = value.Trim();
        // The old answer is cleared first, so a clash for a number since changed is never shown
        // against the new one.
        Clash = null;
        Notify();

        // A blank number is not checked and stays with no clash.
        if (Number.Length == 0) return;

        try
        {
            Clash = await api.CheckInvoiceNumberAsync(Number, null);
        }
        catch
        {
            // A failed check leaves the number unchecked.
        }

        Notify();
    }

    protected override async Task FinishAsync()
    {
        SaveJobHandle? job = status?.BeginJob("Invoice run", "Pricing the lines");
        string? refusal = null;

        bool ok = await RunAsync(async () =>
        {
            (InvoiceRunDetailDto? run, string? why) = await api.GenerateInvoiceRunAsync(new InvoiceGenerateRequest
            {
                Stream = Stream, FunderInvoiceNumber = Number,
                PaidTo = PaidTo, PeriodStart = PeriodStart, PeriodEnd = PeriodEnd,
            });

            // A refusal is thrown so RunAsync treats it as a failure; it is kept in refusal so the
            // save job shows the service's own words.
            if (why != null)
                throw new InvalidOperationException(refusal = why);

            Made = run;
        });

        if (!ok)
        {
            // The job shows the refusal first, then whatever failure RunAsync recorded, then a
            // plain fallback.
            if (job != null) await job.FailedAsync(refusal ?? Failure ?? "The run was not generated.");
            return;
        }

        if (job != null) await job.CompletedAsync("Invoice run made");
        // Made is set whenever the call succeeds without a refusal.
        Done(Made!.Run.Id);
    }
}
