/*
 * Maps the Document model onto the "documentstore" table through EF Core's fluent API, setting
 * column lengths, required columns and two database-side defaults. There is no foreign key,
 * because the (EntityType, EntityId) owner lives outside this library. Six named indexes cover the
 * owner pair, the uploader, upload time, category, DeletedAt and ExpiresAt.
 */
using ValraNix.DocumentStorage.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ValraNix.DocumentStorage.EntityConfigurations;

/// <summary>
/// EF configuration for the documents table, mapped to `documentstore`.
/// </summary>
public class DocumentConfiguration : IEntityTypeConfiguration<Document>
{
    public void Configure(EntityTypeBuilder<Document> builder)
    {
        builder.ToTable("documentstore");

        builder.HasKey(e => e.Id);
        // 36 is the length of a Guid in its hyphenated text form, and UploadedBy and the other
        // user-id columns use the same limit.
        builder.Property(e => e.Id).HasMaxLength(36).IsRequired();

        // Owning entity — a hierarchical (type, id) pair, no foreign key: the owner is in the
        // host application, not this library.
        builder.Property(e => e.EntityType).HasMaxLength(100).IsRequired();
        builder.Property(e => e.EntityId).HasMaxLength(100).IsRequired();

        builder.Property(e => e.Category).HasMaxLength(100).IsRequired();
        builder.Property(e => e.SubCategory).HasMaxLength(100);

        builder.Property(e => e.OriginalFileName).HasMaxLength(255).IsRequired();
        builder.Property(e => e.StoragePath).HasMaxLength(500).IsRequired();
        builder.Property(e => e.FileSize).IsRequired();
        builder.Property(e => e.ContentType).HasMaxLength(100).IsRequired();
        builder.Property(e => e.Hash).HasMaxLength(100).IsRequired();

        // EF only sends the database default when the property holds its CLR default, so an
        // explicit VersionNumber of 0 is stored as 1.
        builder.Property(e => e.VersionNumber).HasDefaultValue(1).IsRequired();
        builder.Property(e => e.PreviousVersionId).HasMaxLength(36);

        // The model already sets UploadedAt to DateTime.UtcNow, so this SQL default only applies
        // when the value is left at DateTime.MinValue.
        builder.Property(e => e.UploadedAt).HasDefaultValueSql("CURRENT_TIMESTAMP(6)").IsRequired();
        builder.Property(e => e.UploadedBy).HasMaxLength(36).IsRequired();

        builder.Property(e => e.DeletedAt);
        builder.Property(e => e.DeletedBy).HasMaxLength(36);

        builder.Property(e => e.Description).HasMaxLength(500);
        // By default EF stores the enum as its underlying integer: Private is 0, Restricted 1,
        // Normal 2 and Public 3.
        builder.Property(e => e.AccessLevel).IsRequired();
        builder.Property(e => e.ExpiresAt);

        builder.Property(e => e.VerifiedAt);
        builder.Property(e => e.VerifiedBy).HasMaxLength(36);

        // The column order (EntityType, EntityId) lets the index also serve filters on EntityType
        // alone.
        builder.HasIndex(e => new { e.EntityType, e.EntityId })
            .HasDatabaseName("IX_Documents_Entity");
        builder.HasIndex(e => e.UploadedBy)
            .HasDatabaseName("IX_Documents_UploadedBy");
        builder.HasIndex(e => e.UploadedAt)
            .HasDatabaseName("IX_Documents_UploadedAt");
        builder.HasIndex(e => e.Category)
            .HasDatabaseName("IX_Documents_Category");
        builder.HasIndex(e => e.DeletedAt)
            .HasDatabaseName("IX_Documents_DeletedAt");
        builder.HasIndex(e => e.ExpiresAt)
            .HasDatabaseName("IX_Documents_ExpiresAt");
    }
}
