using Raldalio.Application.DTOs.Documents;

namespace Raldalio.Client.Profile;

/// <summary>Document row view model for the profile sheet — adapts <see cref="DocumentListDto"/> for the existing documents UI.</summary>
public sealed record PersonDocumentRow(
    Guid Id,
    string Name,
    string Kind,
    string Size,
    DateTime UploadedAt,
    string Uploaded,
    string By,
    DocumentListDto Source);
