using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Stores and reads the editing trails the products send, and the feedback
/// windows they opened.
/// </summary>
public interface IEditorTrailService
{
    /// <summary>
    /// Stores one batch of editing trail rows; returns the count stored.
    /// </summary>
    Task<int> StoreAsync(EditorTrailBatch batch, CancellationToken ct = default);

    /// <summary>The trails over the recent days, optionally for one app.</summary>
    Task<EditorTrailReading> GetAsync(int days, string? app = null, CancellationToken ct = default);

    /// <summary>Stores one batch of feedback window opens; returns the count stored.</summary>
    Task<int> StoreFeedbackOpensAsync(FeedbackOpenBatch batch, CancellationToken ct = default);

    /// <summary>The feedback windows opened over the recent days.</summary>
    Task<FeedbackOpenReading> GetFeedbackOpensAsync(int days, string? app = null, CancellationToken ct = default);
}
