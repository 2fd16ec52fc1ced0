/*
 * Who decides an offline matter, with Administrator as the zero default.
 */
namespace Raldalio.Core.Offline;

public enum OfflineDecider
{
    Administrator = 0,
    PrivacyOfficer = 1,
}
