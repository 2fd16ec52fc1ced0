namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// An open approval on file: what it covers, until when (null when
/// open-ended), and who approved it and when.
/// </summary>
public class OpenAccessApprovalDto
{
    public int Id { get; set; }

    public string What { get; set; } = string.Empty;

    /// <summary>
    /// Null means the approval is open-ended.
    /// </summary>
    public DateTime? Until { get; set; }

    public string ApprovedByName { get; set; } = string.Empty;

    public DateTime ApprovedOn { get; set; }

    /// <summary>
    /// Its value comes from the service; nothing here sets or checks it.
    /// </summary>
    public int Days { get; set; }
}
