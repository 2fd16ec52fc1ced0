using Raldalio.Application.DTOs.Pharmacies;

namespace Raldalio.Application.Interfaces;

/// <summary>Back-office console page 1: the clients whose Overview
/// appointment list this computer's pharmacy is listed on.</summary>
public interface IPharmacyClientsService
{
    /// <summary>Every client linked to the signed-in pharmacy; nothing is
    /// refused, so a client who has signed the pharmacy away shows with
    /// the consent withdrawn and a draft record is shown
    /// as unfinished.</summary>
    Task<List<PharmacyClientRowDto>> ListAsync(CancellationToken ct = default);

    /// <summary>One client's columns: name, date of birth, details of
    /// birth, Medicare number (on file only), address and phone. Null
    /// when their record is not a completed Open one of the pharmacy
    /// they are linked to.</summary>
    Task<PharmacyClientPageDto> GetAsync(int clientId, CancellationToken ct = default);
}
