namespace Raldalio.Application.Interfaces;

/// <summary>
/// C-001 slice — provisioning primitives for a new tenant: dedicated database,
/// connection string, and first admin user. Separated from the CRUD service so
/// the file/DB work stays swappable against the remaining DB-delivery migration.
/// </summary>
public interface ITenantProvisioningService
{
    /// <summary>
    /// Creates the tenant's dedicated database from the operational schema
    /// template. Returns false if the database already exists.
    /// </summary>
    Task<bool> ProvisionTenantDatabaseAsync(Guid tenantId, string connectionString);

    /// <summary>
    /// Inserts the tenant's first admin user with a BCrypt-hashed password
    /// and the IT Administrator role.
    /// </summary>
    Task<bool> SeedTenantAdminUserAsync(
        Guid tenantId,
        string adminEmail,
        string password,
        string firstName,
        string lastName);

    /// <summary>
    /// Checks platform-wide subdomain uniqueness — a subdomain already used by a
    /// tenant OR a provisioning application is taken.
    /// </summary>
    Task<bool> ValidateTenantSubdomainAsync(string subdomain);

    /// <summary>
    /// Generates a 32-char temporary password with upper + lower + digits.
    /// </summary>
    string GenerateSecurePassword();

    /// <summary>
    /// Builds the connection string this tenant's database uses, by naming it. Every
    /// tenant's database is named the same way, in the installation this tenant lives in,
    /// so the string is derived wherever one is needed — at provisioning, and for a tenant
    /// already on the platform whose own request carries none. Where a tenant is served is
    /// not written on it; it is this installation, because that is where its table is.
    /// </summary>
    string BuildConnectionString(string subdomain);
}
