namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>Writes done to settings take effect from this date forward, not back.</summary>
public sealed class ApptLeaveSettingsRequest
{
    /// <summary>
    /// When these settings start applying.  Defaults to the coming Monday inside the
    /// service, which is useful for settings turned off rather than on, since turning
    /// a rule off retrospectively is the same surprise turning it on would be.
    /// </summary>
    public DateTime? From { get; set; }
    /// <summary>
    /// Null here means this setting is not being changed, which is why every field of the request
    /// is nullable.
    /// </summary>
    public int? KeepBackHalfWeeks { get; set; }
    public bool? AnniversaryHold { get; set; }
}

/// <summary>The <c>On</c> date is echoed back so that what is displayed is what is returned.</summary>
public sealed class ApptLeaveSettingsDto
{
    /// <summary>
    /// EarliestFrom bounds how early a From date may be asked for.
    /// </summary>
    public DateTime On { get; set; }
    public DateTime EarliestFrom { get; set; }
    public int KeepBackHalfWeeks { get; set; }
    public bool AnniversaryHold { get; set; }
    public List<ApptSettingChangeDto> Upcoming { get; set; } = new();
}

public sealed class ApptLeaveSettingsResultDto
{
    /// <summary>
    /// Settings is null when Problem explains why nothing was written.
    /// </summary>
    public ApptLeaveSettingsDto? Settings { get; set; }
    public List<ApptSettingChangeDto> Changed { get; set; } = new();
    public string? Problem { get; set; }
}
