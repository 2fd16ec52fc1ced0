using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn
{
    /// <summary>
    /// The result of <see cref="IOfflineDeviceCheck.CheckAsync"/>: how the check ended, and -- when
    /// Raldalio answered with a device's state -- what the server says now.
    /// </summary>
    public sealed record DeviceCheckOutcome(DeviceCheckEnding Ending,
        OfflineDeviceStatus? Status = null,
        string? Reason = null,
        DateTime? ServerUtc = null,
        DateTime? UsableUntilCapUtc = null,
        bool EraseCopy = false,
        string? Code = null,

        // The reader support floor and format versions the ValraNix copy should be built to.
        string? CopyReaderFloor = null,
        int CopyFormat = 0,

        // The update notice, and the rotation epoch this device still holds.
        string? MinimumVersion = null,
        string? Epoch = null,
        string? EpochReason = null,

        // The server's current start instant.
        string? ServerStart = null,

        // The caller should follow with a fresh status read instead of adopting this outcome.
        bool RefreshNow = false)
    {
        /// <summary>True when Raldalio stepped in with its own decision.</summary>
        public bool RaldalioAnswered => Ending is DeviceCheckEnding.Answered
            or DeviceCheckEnding.CheckFailed or DeviceCheckEnding.EraseOnlyFailed;

        /// <summary>Deleting the device's key succeeded (<c>null</c> = erase-only not tried).</summary>
        public bool? PinKeyDeleted { get; init; }
        /// <summary>Erasing the ValraNix copy succeeded (<c>null</c> = none held, or not tried).</summary>
        public bool? CopyErased { get; init; }

        /// <summary>
        /// The server did not record this device's answer.
        /// </summary>
        public bool NotRecorded { get; init; }

        /// <summary>A terminal outcome with nothing else to report.</summary>
        public static DeviceCheckOutcome Of(DeviceCheckEnding ending, string? code = null)
            => new(ending, Code: code);
    }
}
