namespace Raldalio.Core.Enums;

/// <summary>
/// Whether a pharmacy staff member is a registered pharmacist or a pharmacy
/// technician. A technician dispenses under supervision; the two are kept
/// distinct so a technician is never listed as a supervising pharmacist.
/// </summary>
public enum PharmacyStaffRole
{
    /// <summary>
    /// Values start at 1; zero is not a valid role.
    /// </summary>
    Pharmacist = 1,
    Technician = 2
}
