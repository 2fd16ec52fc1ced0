/*
 * Identity document kinds; None is zero, so the default value is None.
 */
namespace Raldalio.Core.Enums;

public enum IdentityDocumentType
{
    None = 0,
    Passport = 1,
    BirthCertificate = 2
}
