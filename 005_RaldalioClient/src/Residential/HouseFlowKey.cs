using System.Text.Json;

namespace Raldalio.Client.Residential;

/// <summary>
/// The house-move workflow's idempotency key - one value threading a step's
/// attempts together, so a retry after a lost response carries the key of the
/// first attempt rather than minting a second.  A fresh key is minted only when
/// the values sent change and no earlier attempt may have landed.
/// </summary>
public sealed class HouseFlowKey
{
    private readonly Func<string> _mint;
    /// <summary>
    /// Null until the first For call, so the first attempt keeps the key minted in the constructor.
    /// </summary>
    private string? _sentWith;

    /// <summary>
    /// Fingerprints of the values sent with attempts that failed and may still
    /// have reached the server.  <see cref="MayHoldOtherValues"/> reads the set;
    /// <see cref="Settled"/> clears it.
    /// </summary>
    private readonly HashSet<string> _mayHaveLandedWith = new(StringComparer.Ordinal);

    public HouseFlowKey()
        : this(() => Guid.NewGuid().ToString())
    {
    }

    /// <param name="mint">Mints a key - a fresh GUID unless a test drives the rotation.</param>
    public HouseFlowKey(Func<string> mint)
    {
        _mint = mint;
        // A key exists from construction, so Current is never null even before the first For call.
        Current = mint();
    }

    /// <summary>The key the next attempt carries.</summary>
    public string Current { get; private set; }

    /// <summary>Whether a failed attempt may have reached the server.</summary>
    public bool MayHaveLanded { get; private set; }

    /// <summary>
    /// The key for the <paramref name="values"/> about to be sent - a fresh one
    /// when they differ from the last values sent and no attempt may have landed.
    /// </summary>
    public string For(IReadOnlyDictionary<string, string> values)
    {
        var fingerprint = Fingerprint(values);

        // Once any attempt may have landed, the key is kept even for changed values, so the server
        // can match the retry to that attempt.
        if (_sentWith is not null && _sentWith != fingerprint && !MayHaveLanded)
        {
            Current = _mint();
        }

        // Recorded after the key decision, so Failed remembers the values of the attempt just
        // keyed.
        _sentWith = fingerprint;
        return Current;
    }

    /// <summary>Notes a step that failed without confirmation - may or may not have reached the server.</summary>
    public void Failed(Exception ex)
    {
        // A failure known not to have been sent, or a settled refusal, never
        // leaves the step ambiguous.
        if (ex is ConnectivityException { NothingSent: true } || ex.IsRefusal())
        {
            // No fingerprint is recorded here, since the server cannot hold these values.
            return;
        }

        // Stays true for the object's lifetime; Settled clears only the remembered values, not
        // this flag.
        MayHaveLanded = true;

        // Remember which values the ambiguous attempt carried.
        if (_sentWith is not null)
        {
            _mayHaveLandedWith.Add(_sentWith);
        }
    }

    /// <summary>
    /// Whether an attempt that may have landed carried values other than
    /// <paramref name="values"/>.
    /// </summary>
    public bool MayHoldOtherValues(IReadOnlyDictionary<string, string> values)
    {
        if (!MayHaveLanded)
        {
            return false;
        }

        // No values recorded for the ambiguous attempts.
        if (_mayHaveLandedWith.Count == 0)
        {
            // After Settled, or when Failed ran before any For, nothing can be compared and the
            // answer is false.
            return false;
        }

        var now = Fingerprint(values);
        // With two ambiguous attempts carrying different values, any current values differ from at
        // least one, so this is true.
        return _mayHaveLandedWith.Any(sent => sent != now);
    }

    /// <summary>Forgets the values of attempts that may have landed, once the flow has settled.</summary>
    public void Settled()
    {
        _mayHaveLandedWith.Clear();
    }

    // Order-insensitive, so the same content always yields the same fingerprint.
    static string Fingerprint(IReadOnlyDictionary<string, string> values)
        => JsonSerializer.Serialize(
            values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => new[] { v.Key, v.Value ?? string.Empty }));
}
