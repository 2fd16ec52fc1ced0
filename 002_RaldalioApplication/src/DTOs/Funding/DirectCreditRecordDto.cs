namespace Raldalio.Application.DTOs.Funding;

/// <summary>One run in the history — when it was downloaded, what it paid out,
/// and what, if anything, it's been confirmed as.</summary>
public class DirectCreditRecordDto
{
    /// <summary>
    /// The stored run itself, with Claims holding the work it covers.
    /// </summary>
    public DirectCreditRowDto Record { get; set; } = new();
    public List<DirectCreditClaimDto> Claims { get; set; } = new();

    public List<DirectCreditLineDto> Lines { get; set; } = new();
    public List<DirectCreditFlagDto> Flags { get; set; } = new();

    /// <summary>
    /// The account and narration the run's statement shows for the provider side.
    /// </summary>
    public string? ProviderAccount { get; set; }
    public string? StatementNarration { get; set; }
    /// <summary>Why this run can't produce a bank file, in one line. Empty when it can.</summary>
    public string? ExportRefusal { get; set; }
    /// <summary>
    /// Totals only the lines that produce a bank row, so it can differ from the sum of all lines.
    /// </summary>
    public decimal BankFileTotal { get; set; }

    /// <summary>
    /// The count and value of work still waiting outside this run.
    /// </summary>
    public int Waiting { get; set; }
    public decimal WaitingTotal { get; set; }

    /// <summary>The list's fingerprint — the explicit confirm echoes it, which
    /// is how the run can't pay for something written after the person looked.</summary>
    public string? ClaimSetHash { get; set; }

    /// <summary>Present once the run's outcome has been recorded.</summary>
    public List<string> PartiesPaid { get; set; } = new();
    /// <summary>
    /// Paid parties that have no email address on record.
    /// </summary>
    public List<string> PartiesWithoutEmail { get; set; } = new();
}
