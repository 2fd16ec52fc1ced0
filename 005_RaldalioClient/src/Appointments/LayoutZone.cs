using System.Collections.Immutable;

namespace Raldalio.Client.Appointments;

/// <summary>
/// One cell of an appointment card. Immutable: built whole.
/// </summary>
public sealed record LayoutZone
{
    /// <summary>What the cell is.</summary>
    public required ZoneKind Kind { get; init; }

    /// <summary>
    /// The person record for the cell.
    /// </summary>
    public required int PersonId { get; init; }

    /// <summary>Whether the person is a client.</summary>
    public bool IsClient { get; init; }

    /// <summary>Where the zone starts.</summary>
    public required DateTime Start { get; init; }

    /// <summary>Where the zone ends.</summary>
    public required DateTime End { get; init; }

    /// <summary>What to print on the cell. May be empty.</summary>
    public string Label { get; init; } = "";

    /// <summary>The short form of the label.</summary>
    public string Abbreviation { get; init; } = "";

    /// <summary>Whether the booking came from a phone.</summary>
    public bool FromPhone { get; init; }

    /// <summary>The zone's note.</summary>
    public string? Note { get; init; }

    /// <summary>Whether the client has asked for a cancellation.</summary>
    public bool CancelAsked { get; init; }

    /// <summary>
    /// Whether the appointment has been paid. Absence means yes.
    /// </summary>
    public bool Paid { get; init; } = true;

    /// <summary>
    /// From when the zone counts as unpaid, if set.
    /// </summary>
    public DateTime? UnpaidFrom { get; init; }

    /// <summary>The stretches of time the treatment takes.</summary>
    public IReadOnlyList<LayoutTime> Taken { get; init; } = [];

    /// <summary>Products the card impacts.</summary>
    public IReadOnlyList<LayoutTook> Took { get; init; } = [];
}
