using Raldalio.Application.DTOs.Pharmacies;

namespace Raldalio.Application.Interfaces;

/// <summary>Back-office console page 2, switching from the <c>USERREQUEST</c>:
/// when each pharmacy's login window opens and closes.</summary>
public interface IPharmacyLoginService
{
    /// <summary>The state of each of these pharmacies' login window.</summary>
    Task<Dictionary<int, PharmacyLoginStateDto>> StatesAsync(IReadOnlyCollection<int> pharmacyIds,
        CancellationToken ct = default);

    /// <summary>Switches an organisation's login window on, opening it on
    /// separate tabs where it is already open.</summary>
    Task<PharmacyLoginResultDto> SwitchOnAsync(int pharmacyId, CancellationToken ct = default);

    /// <summary>Switches an organisation's login window off.</summary>
    Task<PharmacyLoginResultDto> SwitchOffAsync(int pharmacyId, CancellationToken ct = default);

    /// <summary>Sets the organisation's password and lets them back in with it.</summary>
    Task<PharmacyLoginResultDto> NewPasswordAsync(int pharmacyId, CancellationToken ct = default);
}
