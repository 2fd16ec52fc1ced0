using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

// One holder of an IRD number client. Deliberately flat rather than reusing
// UserDto: a contractor's holder is a Contractor row that can carry no roles, so
// the Person role cannot be consulted here and the name/kind mapping would have
// to be repeated on every call site.
public class IrdHolderDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Read with Kind for display, since a contractor holder cannot be described through roles.
    /// </summary>
    public bool IsContractor { get; set; }
    public string Kind { get; set; } = string.Empty;
}
