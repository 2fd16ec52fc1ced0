using Raldalio.Core.Entities.Tenant.Services;

namespace Raldalio.Application.DTOs.Payments;

/// <summary>The bank links: one SSH and one PGP key per bank.</summary>
public sealed class BankLinksDto
{
    public List<BankLinkDto> Banks { get; set; } = new();
    /// <summary>
    /// The reason new keys cannot be made, shown in place of the make button.
    /// </summary>
    public string? CannotMakeNote { get; set; }
}

public sealed class BankLinkDto
{
    public BankLinkBank Bank { get; set; }
    public string BankName { get; set; } = string.Empty;
    /// <summary>Keys exist on file for the bank.</summary>
    public bool Made { get; set; }
    public string? SshPublicKey { get; set; }
    public string? SshFingerprint { get; set; }
    public string? PgpPublicKey { get; set; }
    public string? PgpFingerprint { get; set; }
    public DateTime? MadeAt { get; set; }
    public string? MadeByName { get; set; }
}

/// <summary>The confirmation step: false stops at the warning that keys already exist, true makes new keys and
/// lays the earlier ones aside.</summary>
public sealed class MakeBankLinkKeysRequest
{
    public BankLinkBank Bank { get; set; }
    /// <summary>
    /// Replace false with keys already on file returns a warning and changes nothing.
    /// </summary>
    public bool Replace { get; set; }
}

/// <summary>Either the refreshed list or a line of words under a Problem.</summary>
public sealed class BankLinkResultDto
{
    public string? Problem { get; set; }
    public BankLinksDto? Links { get; set; }
}
