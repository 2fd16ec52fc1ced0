using Raldalio.Application.DTOs.Documents;
using ValraNix.Foundation.Common;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service for managing documents with tenant isolation
/// All operations are automatically filtered by the current tenant context
/// </summary>
public interface IDocumentService
{
    #region Upload & Download Operations

    /// <summary>
    /// Upload a new document with metadata
    /// </summary>
    /// <param name="request">Document upload request containing file data and metadata</param>
    /// <returns>Result containing the created document's GUID on success</returns>
    Task<Result<Guid>> UploadDocumentAsync(UploadDocumentRequest request);

    /// <summary>
    /// Download a document by its ID
    /// </summary>
    /// <param name="documentId">The document GUID</param>
    /// <returns>Result containing the document data and content on success</returns>
    Task<Result<DownloadDocumentResponse>> DownloadDocumentAsync(Guid documentId);

    /// <summary>
    /// Get document metadata by ID without downloading the content
    /// </summary>
    /// <param name="documentId">The document GUID</param>
    /// <returns>Result containing the document details on success</returns>
    Task<Result<DocumentDetailDto>> GetDocumentByIdAsync(Guid documentId);

    #endregion

    #region List & Query Operations

    /// <summary>
    /// Get all documents for a specific business entity (e.g., all documents for a Client or Care Plan)
    /// </summary>
    /// <param name="entityType">The type of business entity (e.g., "Client", "CarePlan")</param>
    /// <param name="entityId">The entity's ID in the main application</param>
    /// <param name="category">Optional category filter (e.g., "Assessment", "Contract")</param>
    /// <param name="includeDeleted">Whether to include soft-deleted documents (default: false)</param>
    /// <returns>Result containing list of documents on success</returns>
    Task<Result<List<DocumentListDto>>> GetDocumentsForEntityAsync(
        string entityType,
        string entityId,
        string? category = null,
        bool includeDeleted = false);

    /// <summary>
    /// Get all documents in a specific category
    /// </summary>
    /// <param name="category">The category name (e.g., "Assessment", "Contract")</param>
    /// <param name="entityType">Optional entity type filter</param>
    /// <param name="includeDeleted">Whether to include soft-deleted documents (default: false)</param>
    /// <returns>Result containing list of documents on success</returns>
    Task<Result<List<DocumentListDto>>> GetDocumentsByCategoryAsync(
        string category,
        string? entityType = null,
        bool includeDeleted = false);

    #endregion

    #region Update & Delete Operations

    /// <summary>
    /// Update document metadata (title, description, category, etc.)
    /// Does not affect the file content itself
    /// </summary>
    /// <param name="documentId">The document GUID to update</param>
    /// <param name="request">Update request with new metadata</param>
    /// <returns>Result indicating success or failure</returns>
    Task<Result> UpdateDocumentAsync(Guid documentId, UpdateDocumentRequest request);

    /// <summary>
    /// Soft delete a document (retains the record but marks it as deleted)
    /// Document can still be retrieved with includeDeleted=true
    /// </summary>
    /// <param name="documentId">The document GUID to delete</param>
    /// <returns>Result indicating success or failure</returns>
    Task<Result> DeleteDocumentAsync(Guid documentId);

    /// <summary>
    /// Permanently delete a document and its file content
    /// This operation cannot be undone
    /// </summary>
    /// <param name="documentId">The document GUID to permanently delete</param>
    /// <returns>Result indicating success or failure</returns>
    Task<Result> PermanentlyDeleteDocumentAsync(Guid documentId);

    /// <summary>
    /// Restore a soft-deleted document
    /// </summary>
    /// <param name="documentId">The document GUID to restore</param>
    /// <returns>Result indicating success or failure</returns>
    Task<Result> RestoreDocumentAsync(Guid documentId);

    #endregion
    
    /// <summary>
    /// Check if a document exists
    /// </summary>
    /// <param name="documentId">The document GUID to check</param>
    /// <returns>True if the document exists and belongs to the current tenant, false otherwise</returns>
    Task<bool> ExistsAsync(Guid documentId);

    /// <summary>
    /// Mark a document as verified.
    /// </summary>
    Task<Result> MarkVerifiedAsync(Guid documentId);
}
