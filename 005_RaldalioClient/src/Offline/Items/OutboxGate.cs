using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Items;

public static class OutboxGate {
    // Reads a family's held rows from the capabilities answer; the family
    // asked when none is named is notes.
    public static OutboxGateState Decide(HeldCapabilitiesRead read) => Decide(read, "notes");

    // A failed or missing read decides by its outcome; otherwise the
    // family's state: "on" opens the gate, "starting" waits, anything
    // else is off.
    public static OutboxGateState Decide(HeldCapabilitiesRead read, string family) {
        ArgumentNullException.ThrowIfNull(read);
        ArgumentException.ThrowIfNullOrEmpty(family);

        switch (read.Outcome) {
            // A read that found nothing closes the gate; the other failures keep their own state
            // so the member sees why.
            case HeldCapabilitiesOutcome.NotFound: return OutboxGateState.Off;
            case HeldCapabilitiesOutcome.SignedOut: return OutboxGateState.SignedOut;
            case HeldCapabilitiesOutcome.Unreachable: return OutboxGateState.Unreachable;
            case HeldCapabilitiesOutcome.Failed: return OutboxGateState.Unanswered;
        }

        // Family names match ignoring case, and the state is trimmed and lowered, so " On " opens
        // the gate; a missing family, null list entry state or any unknown word is Off.
        return read.Value?.Families.FirstOrDefault(f => string.Equals(f.Family, family, StringComparison.OrdinalIgnoreCase))?.State?.Trim().ToLowerInvariant() switch {
            "on" => OutboxGateState.Open,
            "starting" => OutboxGateState.Starting,
            _ => OutboxGateState.Off,
        };
    }

    // How long the gate waits while a family is starting.
    public static readonly TimeSpan StartingWait = TimeSpan.FromSeconds(30);
}
