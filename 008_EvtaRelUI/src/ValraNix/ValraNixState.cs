using Raldalio.Application.DTOs.PlatformAdmin;

namespace EvtaRel.UI.ValraNix;

/// <summary>Scoped state for ValraNix's pages: the signed-in account name and the organisations loaded for it.
/// Raises <see cref="Changed"/> whenever either is set or cleared.</summary>
public sealed class ValraNixState
{
    public string AccountName { get; private set; }

    /// <summary>
    /// Starts empty so readers can enumerate before any load.
    /// </summary>
    public IReadOnlyList<OrganisationListItemDto> Organisations { get; private set; } = Array.Empty<OrganisationListItemDto>();

    public event Action Changed;

    /// <summary>
    /// Blank or whitespace names are stored as null, others trimmed, so screens need only a null
    /// check.
    /// </summary>
    public void Signed(string name) { AccountName = string.IsNullOrWhiteSpace(name) ? null : name.Trim(); Changed?.Invoke(); }

    /// <summary>
    /// Stores the list as given, without copying; null is not replaced by an empty list.
    /// </summary>
    public void Read(IReadOnlyList<OrganisationListItemDto> organisations) { Organisations = organisations; Changed?.Invoke(); }

    public void Clear() { AccountName = null; Organisations = Array.Empty<OrganisationListItemDto>(); Changed?.Invoke(); }
}
