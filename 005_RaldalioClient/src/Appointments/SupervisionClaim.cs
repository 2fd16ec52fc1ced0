using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

// The clients a supervised shift is claimed for, each with the quarter-hours
// of the shift that fall to them.
public sealed class SupervisionClaim {
    /// <summary>
    /// Rows keep the order clients were added; Reshare, Asks and Rows all pair entries by that
    /// index.
    /// </summary>
    private readonly List<(int ClientId, string Name, int Quarters)> _rows = [];
    private readonly IReadOnlyDictionary<int, int> _caps;

    // caps: the most quarters each client can still take
    public SupervisionClaim(int quarters, IEnumerable<ApptSupervisionClaimDto> claim,
                            IReadOnlyDictionary<int, int>? caps = null) {
        _quarters = quarters;
        _rows = claim.Select(c => (c.ClientId, c.Name, c.Quarters)).ToList();
        _caps = caps ?? new Dictionary<int, int>();
    }

    private readonly int _quarters;

    public int Count => _rows.Count;
    /// <summary>
    /// Full compares the number of clients, not quarters, with the shift's quarters, so a shift of
    /// n quarters takes at most n clients.
    /// </summary>
    public bool Full => _rows.Count >= _quarters;
    public bool Has(int clientId) => _rows.Any(r => r.ClientId == clientId);
    /// <summary>
    /// An unknown client yields the default tuple, so its quarters read as 0 rather than failing.
    /// </summary>
    public int QuartersOf(int clientId) => _rows.FirstOrDefault(r => r.ClientId == clientId).Quarters;

    // The most quarters a client can still take - null when no cap is known
    public int? CapOf(int clientId) =>
        _caps.TryGetValue(clientId, out var cap) ? cap : null;

    /// <summary>
    /// A known cap of zero or below blocks the client; an unknown cap never does.
    /// </summary>
    public bool Capped(int clientId) => CapOf(clientId) is < 1;

    // The quarters left unclaimed. Zero while empty
    public int NotClaimed => _rows.Count == 0
        ? 0
        : SupervisionRules.NotClaimed(_rows.Select(r => r.Quarters).ToList(), _quarters);

    public bool Add(int clientId, string name) {
        // A refused add leaves the shares untouched, so the caller can tell from false that
        // nothing changed.
        if (Has(clientId) || Full || Capped(clientId)) return false;
        _rows.Add((clientId, name, 0));
        Reshare();
        return true;
    }

    public bool Remove(int clientId) {
        if (_rows.RemoveAll(r => r.ClientId == clientId) == 0) return false;
        Reshare();
        return true;
    }

    // Recompute the shares so the clients on the sheet always share the day
    private void Reshare() {
        // Caps are passed in row order, with null for clients that have none, so share i belongs
        // to row i.
        var shares = SupervisionRules.ShareCapped(
            _quarters, _rows.Select(r => CapOf(r.ClientId)).ToList());
        for (var i = 0; i < _rows.Count; i++) {
            // If fewer shares come back than there are rows, the remaining rows keep their old
            // quarters.
            if (i >= shares.Length) break;
            _rows[i] = (_rows[i].ClientId, _rows[i].Name, shares[i]);
        }
    }

    public List<ApptSupervisionClaimAsk> Asks() =>
        _rows.Select(r => new ApptSupervisionClaimAsk { ClientId = r.ClientId, Quarters = r.Quarters }).ToList();

    // Each client's row with the slot its quarters take from the given start
    public List<ApptSupervisionClaimDto> Rows(DateTime start) {
        var slots = SupervisionRules.Slots(start, _rows.Select(r => r.Quarters).ToList());
        return _rows.Select((r, i) => new ApptSupervisionClaimDto {
            ClientId = r.ClientId, Name = r.Name, Quarters = r.Quarters,
            SlotStart = slots[i].Start, SlotEnd = slots[i].End
        }).ToList();
    }

    /// <summary>
    /// The start passed to Rows only sets slot times, which the constructor drops, so MinValue is
    /// enough here.
    /// </summary>
    public SupervisionClaim Copy(int quarters) =>
        new(quarters, Rows(DateTime.MinValue), _caps);
}
