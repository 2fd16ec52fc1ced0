using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Makes a person for testing and unmakes it — so a developer's own work can be done AS one.
///
/// A test person is NOT a role's demonstration profile. A demonstration profile is business
/// shaped, made for and viewed only inside the role-based access management screen. A test
/// person is a real, ordinary person: the same user, profile, staff, client and referral
/// pipeline rows a real person has, except each row is flagged as a test row. Because it is
/// ordinary, every part of the application that works for a real person works for it.
/// </summary>
public interface ITestPersonService
{
    /// <summary>
    /// Builds a test person through the same user, profile, staff, client and referral rows a real
    /// person gets, each one flagged as a test row.
    /// </summary>
    Task<MakeTestPersonResultDto> MakeAsync(
        MakeTestPersonRequest request, CancellationToken ct = default);

    /// <summary>
    /// Unmakes a test person and makes them again, so they end up exactly as they were at
    /// the start. Resuming before making them again is what makes the retry safe: presence is
    /// decided by whether an open episode exists, so a client already made is made once, and
    /// one not yet reached is made then.
    /// </summary>
    Task<StartAgainResultDto> StartAgainAsync(int userId, CancellationToken ct = default);

    /// <summary>
    /// The people who could be client patterns — those carrying a Client Management demonstration
    /// profile. What the role-based access management screen was dismantled into: the pairings are
    /// what makes this the record that tells the switching dialog which clients a non-clinician
    /// can be switched into. Not editable here; a client pattern is changed where demonstration
    /// profiles are made for a role.
    /// </summary>
    Task<IReadOnlyList<TestClientChoiceDto>> TestClientsAsync(
        CancellationToken ct = default);
}
