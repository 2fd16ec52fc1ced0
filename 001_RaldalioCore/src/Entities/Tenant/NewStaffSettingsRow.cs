using Raldalio.Core.Access;

namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// Backing row for <see cref="NewStaffSettings"/>. Single row, Id = 1.
/// </summary>
public class NewStaffSettingsRow
{
    /// <summary>
    /// The Id every read and write of the settings row uses; a second row would never be resolved.
    /// </summary>
    public const int OnlyRow = 1;

    public int Id { get; set; }

    // App ticks. Nullable so that a null column reads as "use the default".
    public bool? PhoneOn { get; set; }
    public bool? PcOn { get; set; }
    public bool? WebOn { get; set; }
    public bool? TerminalOn { get; set; }

    public bool? WorkPhones { get; set; }

    /// <summary>
    /// Comma-separated email domains. Null or empty reads as the seed value.
    /// </summary>
    public string? WorkDomains { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public int? UpdatedByUserId { get; set; }

    /// <summary>
    /// Projects the row into the value object the rest of the app works
    /// with. Any null column is replaced by the seed value.
    /// </summary>
    public NewStaffSettings Resolve()
    {
        var seed = NewStaffSettings.Seed;

        // Each tick falls back on its own, so one null column takes the seed for that app alone
        // and leaves the others as stored.
        var apps = new AppTicks(
            PhoneOn ?? seed.Apps.Phone,
            PcOn ?? seed.Apps.Pc,
            WebOn ?? seed.Apps.Web,
            TerminalOn ?? seed.Apps.Terminal);

        // A domain column that parses to nothing falls back to the seed domains.
        var domains = NewStaffSettings.ParseDomains(WorkDomains).Domains ?? seed.WorkDomains;

        // WorkPhones follows the same rule: null means the seed value, while a stored false stays
        // false.
        return new NewStaffSettings(apps, WorkPhones ?? seed.WorkPhones, domains);
    }
}
