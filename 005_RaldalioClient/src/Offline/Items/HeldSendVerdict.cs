namespace Raldalio.Client.Offline.Items;

// What the outbox worker does with the answer to one held send: the kind
// of verdict, what the server said for the member to read, and why the
// worker stopped when the kind is Stop.
public sealed record HeldSendVerdict(HeldSendVerdictKind Kind, HeldServerSaid? Said = null, HeldStopReason? Reason = null);
