namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Which actions the current user can take here, for the report viewer.
/// </summary>
public sealed record FormsViewerDto
{
    public bool CanDesign { get; init; }
    public bool CanPublish { get; init; }
    public bool CanReadHistory { get; init; }

    /// <summary>True when the history shown is only what this caller may see.</summary>
    public bool HistoryIsScoped { get; init; }

    /// <summary>
    /// Separate from ReadsByWhoSeesWhat, so a viewer can tell a full read grant from reads answered
    /// by who sees what.
    /// </summary>
    public bool CanReadAll { get; init; }

    /// <summary>True for a request-writer whose reads are answered by who sees what.</summary>
    public bool ReadsByWhoSeesWhat { get; init; }

    /// <summary>
    /// Each of these flags defaults to false, so an action stays hidden unless it is granted.
    /// </summary>
    public bool CanFileAny { get; init; }
    public bool CanSendComplaints { get; init; }
    public bool CanReadSurveys { get; init; }
}
