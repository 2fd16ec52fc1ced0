/*
 * Contact preference; Phone is zero, so the default value is Phone.
 */
namespace Raldalio.Core.Enums;

public enum PreferredCommunicationType
{
    Phone = 0,
    Text = 1,
    Email = 2
}
