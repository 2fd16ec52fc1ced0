using ValraNix.Audit.Interfaces;
using ValraNix.Audit.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ValraNix.Audit.Configuration
{
    /// <summary>
    /// Extension methods for registering audit services in dependency injection.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the audit service with the dependency injection container.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <returns>The service collection for chaining.</returns>
        public static IServiceCollection AddAuditServices(this IServiceCollection services)
        {
            // Scoped to match a DbContext registered with the default scoped lifetime. The
            // container must also resolve the base DbContext type.
            services.AddScoped<IAuditService, AuditService>();
            return services;
        }

        /// <summary>
        /// Applies audit configurations to the entity framework model builder.
        /// Call this in your DbContext's OnModelCreating method.
        /// </summary>
        /// <param name="modelBuilder">The model builder.</param>
        public static void ConfigureAuditEntities(this ModelBuilder modelBuilder)
        {
            // Must run inside OnModelCreating of the same context AuditService receives, or
            // AuditEntry is not in its model.
            modelBuilder.ApplyConfiguration(new AuditEntryConfiguration());
        }
    }
}
