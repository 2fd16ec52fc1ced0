using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Each operation answered: plus the sessions it closed — clear the app RIGHT
/// NOW means a closed session's next call must be refused, which is a fact
/// about the session and so belongs to this service, not to whoever called it.
/// </summary>
public interface IOfflineRegister
{
    /// <summary>
    /// The adopting device's call. Anonymous; the account is the signed column.
    /// </summary>
    Task<OfflineOutcome<EnrolDeviceResponse>> EnrolAsync(EnrolDeviceRequest request, CancellationToken ct = default);

    /// <summary>
    /// The 180-day routine. Signed by the OUTGOING key, carrying a new one. On success the keys
    /// the device holds up to that moment close (offline model: "all active sessions on this
    /// device are invalidated") — recorded inside this service, not left to the controller.
    /// The WRITE, not the read, walks the window (rule: a read alone need not settle it).
    /// </summary>
    Task<OfflineOutcome<PinKeyReplacedResponse>> ReplacePinKeyAsync(Guid deviceId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>
    /// Every device in the register with its status, the list the office acts on for approve,
    /// suspend, bar and restore.
    /// </summary>
    Task<OfflineOutcome<List<OfflineDeviceDto>>> ListDevicesAsync(CancellationToken ct = default);

    /// <summary>
    /// Approve. Carries the surface transition: Pending or Suspended above Approved. The
    /// approval claims IMMEDIATE SUBSTRATE FINALISATION because the shape actually exists on the
    /// listener right now; a client staged ahead of the shape waits for the profile-3
    /// transition codes rather than being finalised here.
    /// </summary>
    Task<OfflineOutcome<OfflineDeviceDto>> ApproveAsync(Guid deviceId, CancellationToken ct = default);

    /// <summary>
    /// Carries the surface transition: every pre-anchor state to Withdrawn — no
    /// restore (reapply creates a fresh anchoring).
    /// </summary>
    Task<OfflineOutcome<OfflineDeviceDto>> WithdrawAsync(Guid deviceId, string? reason, CancellationToken ct = default);

    /// <summary>
    /// An org action, reversible by its restore twin: the client's late
    /// credentials must meet the same wall held truths meet, and a suspension
    /// carries its own reason rather than leaving the decision out of sight.
    /// Carries the surface transition: Approved → Suspended.
    /// </summary>
    Task<OfflineOutcome<OfflineDeviceDto>> SuspendAsync(Guid deviceId, string? reason, CancellationToken ct = default);

    /// <summary>
    /// The bar — named for the act, which is what the offline SOP and the checklist call it
    /// ("Bar device", given register). <paramref name="lostOrStolen"/> marks a device that was
    /// reported lost or stolen.
    /// </summary>
    Task<OfflineOutcome<OfflineDeviceDto>> BarAsync(Guid deviceId, string? reason, bool lostOrStolen, CancellationToken ct = default);

    /// <summary>
    /// The twin of suspend, lifting a suspension; a withdrawal is never restored this way, and
    /// reapplying creates a fresh anchoring instead.
    /// </summary>
    Task<OfflineOutcome<OfflineDeviceDto>> RestoreAsync(Guid deviceId, string? reason, CancellationToken ct = default);

    /// <summary>
    /// The OWN sheets — the first self-service verb, and it needs no security permission (the
    /// compiled own declarations). The service layer fixes the grip to the
    /// authenticated account: a token cannot name whose device to read, and the own surface has no
    /// method that takes an id to misuse. Own tenant only.
    /// </summary>
    Task<OfflineOutcome<List<OwnOfflineDeviceDto>>> ListOwnDevicesAsync(CancellationToken ct = default);

    /// <summary>
    /// The explicit manager authorisation the withdraw contract names (explicit
    /// authorisation is required for withdrawing a device) — carries the change-of-mind rule: a
    /// device the organisation has touched is the organisation's sheet, and withdrawing it is a
    /// setter action, not self-service. The operating account is not recorded — this codebase's
    /// notification does not carry an authorising account.
    /// </summary>
    Task<OfflineOutcome<OwnOfflineDeviceDto>> WithdrawOwnAsync(Guid deviceId, string? reason, CancellationToken ct = default);

    /// <summary>
    /// The explicit manager authorisation the lost-or-stolen report contract names
    /// (the setting-out report: the act that cancels it for the customer's security) — carries the rule
    /// IN CODE: a report naming a device with no anchor is refused, typed no-session. The withdraw
    /// counterpart's change-of-mind rule: an organisation sheet is the setter's decision, and the
    /// report against it belongs to the setter act.
    /// </summary>
    Task<OfflineOutcome<OwnOfflineDeviceDto>> ReportOwnLostOrStolenAsync(Guid deviceId, string? reason, CancellationToken ct = default);

    // ---- OFFLINE NAMING OF APP HOLDERS -----------------------------

    /// <summary>The roster of in-app holders on a device, with its status — the office's register.</summary>
    Task<OfflineOutcome<List<OfflineNamedHolderDto>>> ListNamedHoldersAsync(CancellationToken ct = default);

    /// <summary>A billing worker names an app person into the device's roster.</summary>
    Task<OfflineOutcome<OfflineNamedHolderDto>> NameHolderAsync(NameHolderRequest request, CancellationToken ct = default);

    /// <summary>The person's own approval — accepted, recorded against the line.</summary>
    Task<OfflineOutcome<OfflineNamedHolderDto>> ApproveNamedHolderAsync(int id, CancellationToken ct = default);

    /// <summary>Sets the date by which a named holder is next to be reviewed.</summary>
    Task<OfflineOutcome<OfflineNamedHolderDto>> ReviewNamedHolderAsync(int id, DateTime reviewBy, CancellationToken ct = default);

    /// <summary>Archive a named holder — its status is the matter's, never deleted.</summary>
    Task<OfflineOutcome<OfflineNamedHolderDto>> EndNamedHolderAsync(int id, string? reason, CancellationToken ct = default);

    // ---- OVERNIGHT WORKER CHECK AND GRANT-TIME OPTION ------------------------

    /// <summary>
    /// The office's switch for the overnight check — the toggle that decides whether new devices
    /// issue a grant time. The site is the tenant, as every register here; <b>opening</b> the page
    /// creates the tenant's row, so a tenant that has never been asked answers switched off, never a
    /// fault ("off unless the office switches it on"). Once any MODE and the
    /// switch are populated, the grant time is SIGNED into the device's client row — so a switch
    /// back off does not void credentials already given away.
    /// </summary>
    Task<OfflineOutcome<OfflineSettingsDto>> GetSettingsAsync(CancellationToken ct = default);

    /// <summary>Save the tenant's switch, and the two times the overnight check is measured against.</summary>
    Task<OfflineOutcome<OfflineSettingsDto>> SaveSettingsAsync(UpdateOfflineSettingsRequest request, CancellationToken ct = default);

    /// <summary>
    /// The signed revocation list — the answer, and the ordering between it and the device's own
    /// copy. UNSIGNED, so the caller must have a device first: reachability is the
    /// client's, never a separately unsigned request of its own, and having a device is all this
    /// needs — the list names nobody.
    /// </summary>
    Task<OfflineOutcome<Raldalio.Application.DTOs.Offline.RevocationListBodyDto>> RevocationListAsync(CancellationToken ct = default);

    /// <summary>
    /// The emergency switch — three states and nothing below (the additional model). AUTHORISED only.
    /// On actually REVOKED it also HOLDS new issue
    /// for the stated interval, and it BROADCASTS a desktop signal — the holding is never left to
    /// catch somebody by surprise. Releasing the hold does not reinstate anything revoked.
    /// </summary>
    Task<OfflineOutcome<StormWatchDto>> SetStormWatchAsync(SetStormWatchRequest request, CancellationToken ct = default);
}
