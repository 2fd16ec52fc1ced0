using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The verify read as the API client fills it: a status, the server's words, each key's verdict,
/// and the server's time of the answer. A read made by <see cref="None"/> or <see cref="Of"/> reads
/// the same through these.
/// </summary>
public sealed partial record ReceiptsVerifyRead
{
    private VerifyReceiptsStatus? _status;
    private IReadOnlyDictionary<string, ReceiptVerdictDto>? _statuses;

    public ReceiptsVerifyRead() : this(ReceiptsVerifyOutcome.NotAnswered, null)
    {
    }

    /// <summary>What the ask found; a read made from an outcome is Answered or Unknown.</summary>
    public VerifyReceiptsStatus Status
    {
        get => _status ?? (Outcome == ReceiptsVerifyOutcome.Answered ? VerifyReceiptsStatus.Answered : VerifyReceiptsStatus.Unknown);
        set => _status = value;
    }

    /// <summary>The server's words, or the client's own, when the ask was not answered.</summary>
    public string? Message { get; set; }

    /// <summary>Each key's verdict, by key; empty when nothing was answered.</summary>
    public IReadOnlyDictionary<string, ReceiptVerdictDto> Statuses
    {
        get => _statuses ?? Value?.Receipts.GroupBy(r => r.Key, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Last(), StringComparer.Ordinal)
            ?? new Dictionary<string, ReceiptVerdictDto>();
        set => _statuses = value;
    }

    /// <summary>When the answer was read, by the server's clock; never set on a read that proved nothing.</summary>
    public DateTimeOffset? ReadUtc { get; set; }
}
