using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Items;

// One reading of the held offline capabilities as the gates see it: how
// the ask ended, what was held when it was found, and the server's clock
// at that moment.
public sealed record HeldCapabilitiesRead(HeldCapabilitiesOutcome Outcome, OfflineCapabilitiesDto Value, DateTime? ServerUtc) {
    /// <summary>
    /// Only a found read carries capabilities, and it refuses null so a Found outcome never holds
    /// an empty value.
    /// </summary>
    public static HeldCapabilitiesRead Of(OfflineCapabilitiesDto value, DateTime? serverUtc)
        => new(HeldCapabilitiesOutcome.Found, value ?? throw new ArgumentNullException(nameof(value)), serverUtc);

    /// <summary>
    /// Every other outcome carries no capabilities; passing Found here throws, so a found read can
    /// only be built through Of.
    /// </summary>
    public static HeldCapabilitiesRead Not(HeldCapabilitiesOutcome outcome, DateTime? serverUtc = null)
        => outcome == HeldCapabilitiesOutcome.Found
            ? throw new ArgumentException("A found read carries the capabilities.", nameof(outcome))
            : new(outcome, Value: null!, serverUtc);
}
