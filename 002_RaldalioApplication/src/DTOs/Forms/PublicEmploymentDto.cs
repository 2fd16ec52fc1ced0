/*
 * Record whose init-only properties are set through an object initializer; every string and list
 * defaults to empty rather than null, so readers skip null checks on them, while both dates and
 * CodeTo stay nullable.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record PublicEmploymentDto
{
    public string Tenant { get; init; } = "";
    public string FirstName { get; init; } = "";
    public string Contact { get; init; } = "";
    public System.DateTime? AcceptBy { get; init; }
    /// <summary>
    /// Offer and Agreement each get their own new instance, not a shared one.
    /// </summary>
    public EmploymentDocumentTextDto Offer { get; init; } = new EmploymentDocumentTextDto();
    public EmploymentDocumentTextDto Agreement { get; init; } = new EmploymentDocumentTextDto();
    public string Between { get; init; } = "";
    public string Approval { get; init; } = "";
    public List<string> Confirmations { get; init; } = new List<string>();
    public string AcceptWords { get; init; } = "";
    public string? CodeTo { get; init; }
    public System.DateTime? QuestionAt { get; init; }
    public bool Closed { get; init; }
    public bool Accepted { get; init; }
    public List<KeyValuePair<string, string>> Record { get; init; } = new List<KeyValuePair<string, string>>();
}
