using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Core.Property;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The edits made in the Property settings screen, kept until they are saved. Like the
/// rest of Administration, the screen applies nothing as you tick it: one Save applies
/// the lot, and navigating away, or signing out, loses it.
///
/// A repairer is never deleted: to stop using one is to take them off the list.
/// </summary>
public sealed partial class PropertySettingsDraft(PropertySettingsDto saved)
{
    /// <summary>What the screen showed, and the save is applied on top of.</summary>
    public PropertySettingsDto Saved { get; private set; } = saved;

    /// <summary>How many changes are waiting to be saved.</summary>
    public int Changes => _offices.Count + _repairers.Count + _added.Count + _removed.Count + _newOffices.Count
        + (RuleChanged ? 1 : 0) + (WarnKmChanged ? 1 : 0) + (WarnDaysChanged ? 1 : 0);

    // The servicing reminder, held until it is saved.
    private VehicleServiceRule? _rule;
    private int? _warnKm;
    private int? _warnDays;

    /// <summary>
    /// The servicing reminder to show: this draft's answer, falling back to the one saved
    /// on the server. The thresholds are held whatever the rule says, so switching the
    /// rule back on resumes the thresholds the property set.
    /// </summary>
    public VehicleServiceRule Rule => _rule ?? Saved.Service.Rule;
    public int WarnKm => _warnKm ?? Saved.Service.WarnKm;
    public int WarnDays => _warnDays ?? Saved.Service.WarnDays;

    /// <summary>
    /// Choosing the saved answer clears the held one, so going back to what was saved never counts
    /// as a change.
    /// </summary>
    public void SetRule(VehicleServiceRule rule) => _rule = rule == Saved.Service.Rule ? null : rule;

    public void SetWarnKm(int km) => _warnKm = km == Saved.Service.WarnKm ? null : km;

    public void SetWarnDays(int days) => _warnDays = days == Saved.Service.WarnDays ? null : days;

    private bool RuleChanged => _rule != null;
    private bool WarnKmChanged => _warnKm != null;
    private bool WarnDaysChanged => _warnDays != null;

    /// <summary>
    /// The numbers the screen offers: the fixed choices, plus the current setting when it
    /// was set to something else, so the screen always shows it rather than snapping to
    /// the nearest offered number.
    /// </summary>
    public IEnumerable<int> WarnKmChoices =>
        VehicleServiceRules.WarnKmChoices.Append(Saved.Service.WarnKm).Distinct().Order();

    public IEnumerable<int> WarnDayChoices =>
        VehicleServiceRules.WarnDayChoices.Append(Saved.Service.WarnDays).Distinct().Order();

    #region Repairers

    /// <summary>What a repairer is named on, for the list.</summary>
    public static string Named(PropertyRepairerDto r)
    {
        var uses = new List<string>();
        if (r.Services > 0) uses.Add(r.Services + (r.Services == 1 ? " service" : " services"));
        if (r.Repairs > 0) uses.Add(r.Repairs + (r.Repairs == 1 ? " repair" : " repairs"));

        // With 1 service and 3 repairs this gives "Named on 1 service and 3 repairs".
        return uses.Count == 0 ? "Not named yet" : "Named on " + string.Join(" and ", uses);
    }

    /// <summary>The named places, offices first, then alphabetically.</summary>
    public IReadOnlyList<PropertyPlaceDto> Places => Saved.Places
        .Where(p => !string.IsNullOrWhiteSpace(p.Name))
        .OrderByDescending(p => p.IsOffice)
        .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    private readonly Dictionary<int, bool> _offices = new();

    /// <summary>Whether a place is, or is to become, an office.</summary>
    public bool IsOffice(PropertyPlaceDto place) => _offices.TryGetValue(place.Id, out var office) ? office : place.IsOffice;

    /// <summary>Whether a place's office is waiting to be saved.</summary>
    public bool OfficeChanged(PropertyPlaceDto place) => _offices.ContainsKey(place.Id);

    /// <summary>How many places count as offices: the ones saved as offices and not being
    /// taken off, plus the new ones.</summary>
    public int OfficeCount => Places.Count(p => IsOffice(p) && !IsRemoved(p)) + _newOffices.Count;

    private readonly HashSet<int> _removed = new();

    /// <summary>Whether a place is to be taken off the property.</summary>
    public bool IsRemoved(PropertyPlaceDto place) => _removed.Contains(place.Id);

    /// <summary>
    /// What keeps a place from being removed: a house at that address, or an office that
    /// staff have as their office. Null when a place can be removed.
    /// </summary>
    public static string? Keeps(PropertyPlaceDto place)
    {
        if (!string.IsNullOrEmpty(place.HouseName))
            return "The address of " + place.HouseName + ", so it stays.";
        return place.IsOffice && place.Staff > 0
            ? place.Staff + " staff " + (place.Staff == 1 ? "has" : "have") + " this as their office."
            : null;
    }

    public void SetRemoved(PropertyPlaceDto place, bool removed)
    {
        // Removing a place also drops any office answer held for it, so a removed place is not
        // sent an office change as well.
        if (removed) { _removed.Add(place.Id); _offices.Remove(place.Id); }
        else _removed.Remove(place.Id);
    }

    private readonly List<AddOfficeRequest> _newOffices = new();
    public IReadOnlyList<AddOfficeRequest> NewOffices => _newOffices;

    /// <summary>An office's address, for the screen's list of them.</summary>
    public static string AddressOf(AddOfficeRequest o) =>
        string.Join(", ",
            new[] { o.AddressLine1, o.Suburb, string.Join(' ', new[] { o.City, o.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim())) }
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));

    /// <summary>Holds a new office until the screen is saved: one saved, or matching one, is
    /// already on the list. Null when it was put on, otherwise what is wrong with it.</summary>
    public string? AddOffice(AddOfficeRequest office)
    {
        // The name is trimmed once here and stored trimmed, so the duplicate checks and the saved
        // request all use the same text.
        var name = office.Name?.Trim() ?? "";
        if (name.Length == 0) return "Type the office's name.";
        if (string.IsNullOrWhiteSpace(office.AddressLine1)) return "Pick the office's address from the list.";

        // Places being removed do not block the name, so a place taken off can be added back as a
        // new office in the same save.
        if (Saved.Places.Any(p => !IsRemoved(p) && string.Equals(p.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)))
            return name + " is already on the list. Mark it as an office instead of adding it again.";
        if (_newOffices.Any(o => string.Equals(o.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)))
            return name + " is already being added.";

        // A copy is held rather than the request passed in, with every text trimmed.
        _newOffices.Add(new AddOfficeRequest
        {
            Name = name,
            AddressLine1 = office.AddressLine1?.Trim(),
            Suburb = office.Suburb?.Trim(),
            City = office.City?.Trim(),
            PostCode = office.PostCode?.Trim(),
            Latitude = office.Latitude,
            Longitude = office.Longitude,
        });
        return null;
    }

    public void RemoveNewOffice(AddOfficeRequest office) => _newOffices.Remove(office);

    /// <summary>Sets a place's office answer for the save. Choosing the saved answer takes
    /// any change back.</summary>
    public void SetOffice(PropertyPlaceDto place, bool isOffice)
    {
        // Same rule as the servicing reminder: picking the saved answer takes the change back, so
        // Changes stays accurate.
        if (isOffice == place.IsOffice) _offices.Remove(place.Id);
        else _offices[place.Id] = isOffice;
    }

    private readonly Dictionary<int, bool> _repairers = new();

    /// <summary>The repairers, alphabetically.</summary>
    public IReadOnlyList<PropertyRepairerDto> Repairers => Saved.Repairers
        .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>Whether a repairer is, or is to become, in use.</summary>
    public bool IsActive(PropertyRepairerDto r) => _repairers.TryGetValue(r.Id, out var active) ? active : r.IsActive;

    /// <summary>Whether a repairer's in-use answer is waiting to be saved.</summary>
    public bool RepairerChanged(PropertyRepairerDto r) => _repairers.ContainsKey(r.Id);

    /// <summary>Sets a repairer's in-use answer. A repairer is never deleted, only taken off
    /// the list.</summary>
    public void SetActive(PropertyRepairerDto r, bool active)
    {
        if (active == r.IsActive) _repairers.Remove(r.Id);
        else _repairers[r.Id] = active;
    }

    private readonly List<string> _added = new();
    public IReadOnlyList<string> Added => _added;

    /// <summary>Holds a new repairer until the screen is saved: one saved, or matching a name
    /// held here, is already on the list. Null when it was put on, otherwise what is wrong
    /// with it.</summary>
    public string? Add(string? name)
    {
        var n = name?.Trim() ?? "";
        if (n.Length == 0) return "Type the repairer's name.";
        // The name is compared without case, so "Smith" blocks "smith" from being added.
        if (Saved.Repairers.Any(r => string.Equals(r.Name.Trim(), n, StringComparison.OrdinalIgnoreCase))
            || _added.Any(a => string.Equals(a, n, StringComparison.OrdinalIgnoreCase)))
            return n + " is already on the list.";

        _added.Add(n);
        return null;
    }

    /// <summary>Takes a held-back repairer off the list before it is saved.</summary>
    public void RemoveAdded(string name) => _added.Remove(name);
    #endregion

    public void Discard()
    {
        _offices.Clear();
        _repairers.Clear();
        _added.Clear();
        _removed.Clear();
        _newOffices.Clear();
        _rule = null;
        _warnKm = null;
        _warnDays = null;
    }

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // Each change is taken off the draft as soon as the server accepts it, so when a later
        // call fails, only what is left gets sent again on the next save. The loops run over a
        // copy because the draft is changed inside them.
        foreach (var (id, office) in _offices.ToList())      { Check(await api.SetPropertyOfficeAsync(id, office)); _offices.Remove(id); }
        // Removals run after office changes and before new offices, so a name freed by a removal
        // is gone before a new office with that name is added.
        foreach (var id in _removed.ToList())                { Check(await api.RemovePropertyPlaceAsync(id)); _removed.Remove(id); }
        foreach (var office in _newOffices.ToList())         { Check(await api.AddPropertyOfficeAsync(office)); _newOffices.Remove(office); }
        foreach (var (id, active) in _repairers.ToList()) { Check(await api.SetPropertyRepairerActiveAsync(id, active)); _repairers.Remove(id); }
        foreach (var name in _added.ToList())                { Check(await api.AddPropertyRepairerAsync(name)); _added.Remove(name); }

        // The three values go together in one request, so an unchanged one is sent as its saved
        // value.
        if (RuleChanged || WarnKmChanged || WarnDaysChanged)
        {
            Check(await api.SaveVehicleServiceSettingsAsync(
                new VehicleServiceSettingsDto { Rule = Rule, WarnKm = WarnKm, WarnDays = WarnDays }));
            _rule = null;
            _warnKm = null;
            _warnDays = null;
        }

        // Re-read after every write so Saved holds what the server now has; an exception from any
        // step leaves Saved as it was and the rest of the draft held.
        Saved = await api.GetPropertySettingsAsync();
    }

    private static void Check(PropertyWriteResultDto result)
    {
        if (!result.Ok) throw new InvalidOperationException(result.Problem ?? "The property settings were not saved.");
    }
}
