using ValraNix.Audit.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace ValraNix.Audit.Configuration
{
    /// <summary>
    /// Entity Framework configuration for AuditEntry.
    /// Defines database table structure, indexes, and relationships for optimal query performance.
    /// </summary>
    public class AuditEntryConfiguration : IEntityTypeConfiguration<AuditEntry>
    {
        public void Configure(EntityTypeBuilder<AuditEntry> builder)
        {
            // ===================================
            // PRIMARY KEY
            // ===================================
            builder.HasKey(e => e.Id);

            // ===================================
            // PROPERTIES CONFIGURATION
            // ===================================
            builder.Property(e => e.Id)
                .HasMaxLength(36)
                .IsRequired();

            builder.Property(e => e.UserId)
                .HasMaxLength(36);

            builder.Property(e => e.UserIdentifier)
                .HasMaxLength(200);

            builder.Property(e => e.RealUserId)
                .HasMaxLength(36);

            builder.Property(e => e.RealUserIdentifier)
                .HasMaxLength(200);

            builder.Property(e => e.WasImpersonated)
                .IsRequired()
                .HasDefaultValue(false);

            builder.Property(e => e.Action)
                .HasMaxLength(50)
                .IsRequired();

            builder.Property(e => e.Result)
                .HasMaxLength(20)
                .IsRequired();

            builder.Property(e => e.EntityType)
                .HasMaxLength(100)
                .IsRequired();

            builder.Property(e => e.EntityId)
                .HasMaxLength(100);

            builder.Property(e => e.EntityIdentifier)
                .HasMaxLength(200);

            builder.Property(e => e.Timestamp)
                .IsRequired();

            builder.Property(e => e.SessionId)
                .HasMaxLength(100);

            builder.Property(e => e.CorrelationId)
                .HasMaxLength(100);

            builder.Property(e => e.TenantId)
                .IsRequired();

            // The builder does not truncate descriptions, so a longer string reaches the database.
            builder.Property(e => e.Description)
                .HasMaxLength(500);

            builder.Property(e => e.DescriptionTemplateKey)
                .HasMaxLength(100);

            // The column type "JSON" is passed to the database as-is, so the provider must support
            // it.
            builder.Property(e => e.TemplateArgs)
                .HasColumnType("JSON");

            builder.Property(e => e.ErrorMessage)
                .HasMaxLength(1000);

            builder.Property(e => e.IpAddress)
                .HasMaxLength(45);

            // ===================================
            // JSON COLUMNS
            // ===================================
            builder.Property(e => e.OldValues)
                .HasColumnType("JSON");

            builder.Property(e => e.NewValues)
                .HasColumnType("JSON");

            // ===================================
            // INDEXES FOR OPTIMAL QUERY PERFORMANCE
            // ===================================

            // Query pattern: Recent actions (all types)
            // Used by: General audit review
            builder.HasIndex(e => e.Timestamp)
                .HasDatabaseName("IX_AuditEntries_Timestamp");

            // Primary query pattern: Get all changes to a specific entity
            // Used by: GetEntityHistoryAsync
            builder.HasIndex(e => new { e.EntityType, e.EntityId })
                .HasDatabaseName("IX_AuditEntries_Entity");

            // Query pattern: Get all actions by a specific user
            // Used by: GetUserHistoryAsync
            builder.HasIndex(e => e.UserId)
                .HasDatabaseName("IX_AuditEntries_UserId");

            // Query pattern: Get all actions in a session
            // Used by: GetSessionHistoryAsync
            builder.HasIndex(e => e.SessionId)
                .HasDatabaseName("IX_AuditEntries_SessionId");

            // Query pattern: Get all actions in a correlated operation
            // Used by: GetCorrelatedActionsAsync
            builder.HasIndex(e => e.CorrelationId)
                .HasDatabaseName("IX_AuditEntries_CorrelationId");

            // Query pattern: Detect impersonation activity and security events
            // Used for security monitoring and compliance auditing of admin actions
            builder.HasIndex(e => new { e.WasImpersonated, e.Timestamp })
                .HasDatabaseName("IX_AuditEntries_Impersonation");

            // Query pattern: Find all actions by admin impersonating users
            // Shows all actions where a specific admin was acting as another user
            builder.HasIndex(e => e.RealUserId)
                .HasDatabaseName("IX_AuditEntries_RealUserId");
        }
    }
}
