using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// Comms's own settings for the tenant - which name and address sends go out from, how replies
/// are handled, and the credentials for the text service.
/// </summary>
public class CommsSettings
{
    /// <summary>
    /// Store key for the tenant's Comms settings.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The name sends go out under.</summary>
    public string? FromName { get; set; }

    /// <summary>The address sends go out from.</summary>
    public string? FromAddress { get; set; }

    /// <summary>How replies to what is sent are handled.</summary>
    public CommsReplies Replies { get; set; }

    /// <summary>The text service's API key, stored encrypted rather than as plain text.</summary>
    public string? TextApiKeyEncrypted { get; set; }
    /// <summary>
    /// The text service's secret, also stored encrypted.
    /// </summary>
    public string? TextApiSecretEncrypted { get; set; }
    /// <summary>
    /// When the settings were last changed, and by whom.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
