namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// Backing row for <see cref="PhoneSetupSettings"/>. Single row, Id = 1.
/// Every column is nullable so a null column reads as the seed default
/// rather than an error.
/// </summary>
public class PhoneSetupSettingsRow
{
    /// <summary>
    /// The Id every read of the settings row uses.
    /// </summary>
    public const int OnlyRow = 1;

    public int Id { get; set; }

    public bool? CodesOn { get; set; }
    /// <summary>
    /// Null hands the seed hours to PhoneSetupSettings.From, so an unset column never reaches
    /// callers as zero.
    /// </summary>
    public int? CodeHours { get; set; }
    public bool? CodeEmail { get; set; }
    public bool? CodeText { get; set; }
    public bool? CodeQr { get; set; }
    public bool? CodeSelf { get; set; }
    public bool? PasswordOn { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public int? UpdatedByUserId { get; set; }

    /// <summary>Projects the row into the value object, seed for any null column.</summary>
    public PhoneSetupSettings Resolve() =>
        PhoneSetupSettings.From(CodesOn, CodeHours, CodeEmail, CodeText, CodeQr, CodeSelf, PasswordOn);
}
