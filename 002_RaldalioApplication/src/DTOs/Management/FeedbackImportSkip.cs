namespace Raldalio.Application.DTOs.Management;

    /// <summary>One row the feedback import refused, and the reason.</summary>
    public sealed record FeedbackImportSkip(int Id, string Why);
