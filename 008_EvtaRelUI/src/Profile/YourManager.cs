using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Who a staff member reports to, read from their account.
/// </summary>
public static class YourManager
{
    public static async Task<Manager?> ReadAsync(
        IRaldalioApiClient api, UserDetailDto? self, Manager? shown = null)
    {
        // A blank or whitespace name counts as no manager at all, so nothing is looked up.
        var name = Blank(self?.SupervisorName);
        if (name is null) return null;

        var role = Blank(self!.SupervisorRole);
        var email = Blank(self.SupervisorEmail);
        // When the role or email is missing it is looked up on the manager's own account.
        if (role is null || email is null)
        {
            // Without a supervisor id, any missing role or email simply stays null.
            if (self.SupervisorId is { } id)
            {
                try
                {
                    var manager = await api.GetUserByIdAsync(id);
                    // ??= keeps a value already taken from self and only fills in the missing one.
                    role ??= Blank(manager?.RoleName);
                    email ??= WorkEmail(manager);
                }
                catch (Exception)
                {
                    // Keep what was already on show rather than blanking a line that was there.
                    if (shown is not null && shown.Name == name)
                    {
                        (role, email) = (role ?? shown.Role, email ?? shown.Email);
                    }
                }
            }
        }

        // The phone comes only from self and is never looked up.
        return new Manager(name, role, Blank(self.SupervisorPhone), email);
    }

    /// <summary>
    /// The manager's work email, the primary one first.
    /// </summary>
    /// <remarks>
    /// Only when the account holds no work email is the work email on their staff details taken.
    /// </remarks>
    public static string? WorkEmail(UserDetailDto? manager) =>
        manager?.Emails
            .Where(e => e.Type == EmailAddressType.WorkEmail && !string.IsNullOrWhiteSpace(e.Email))
            .OrderByDescending(e => e.IsPrimary)
            .ThenBy(e => e.DisplayOrder)
            .Select(e => e.Email.Trim())
            .FirstOrDefault()
        ?? Blank(manager?.StaffDetails?.WorkEmail);

    private static string? Blank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The manager a staff member reports to, as their own account names them.</summary>
    public sealed record Manager(string Name, string? Role, string? Phone, string? Email);
}
