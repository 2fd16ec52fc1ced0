namespace Raldalio.Application.DTOs.Governance;

public sealed class GovComplaintDto
{
    public string Accountable { get; set; } = string.Empty;
    public string Acknowledged { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public bool AnyInWindow { get; set; }
    public int ApprovedAtId { get; set; }
    public string? ApprovedBy { get; set; }
    public string Area { get; set; } = string.Empty;
    public string Asked { get; set; } = string.Empty;
    public string AskerName { get; set; } = string.Empty;
    public DateTime At { get; set; }
    public string BoardOnly { get; set; } = string.Empty;
    public string? By { get; set; }
    public string Category { get; set; } = string.Empty;
    public DateTime? CeasedOn { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public bool Closed { get; set; }
    public DateTime ClosedOn { get; set; }
    public string Consequence { get; set; } = string.Empty;
    public string Controls { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public int Days { get; set; }
    public string Declared { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public string Draft { get; set; } = string.Empty;
    public string Due { get; set; } = string.Empty;
    public string End { get; set; } = string.Empty;
    public DateTime EnrolledAt { get; set; }
    public string Event { get; set; } = string.Empty;
    public string? Evidence { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string FollowUp { get; set; } = string.Empty;
    public int FormId { get; set; }
    public string Frequency { get; set; } = string.Empty;
    public string Funder { get; set; } = string.Empty;
    public string Heading { get; set; } = string.Empty;
    public string HolderName { get; set; } = string.Empty;
    public int Id { get; set; }
    public string InForce { get; set; } = string.Empty;
    public bool IsPhone { get; set; }
    public string Issue { get; set; } = string.Empty;
    public string Item { get; set; } = string.Empty;
    public int ItemId { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string LastDone { get; set; } = string.Empty;
    public string Learning { get; set; } = string.Empty;
    public string Likelihood { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string Managed { get; set; } = string.Empty;
    public string Measure { get; set; } = string.Empty;
    public string Meeting { get; set; } = string.Empty;
    public int MeetingId { get; set; }
    public string Monitor { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NextDue { get; set; } = string.Empty;
    public string NextReview { get; set; } = string.Empty;
    public bool NowWarning { get; set; }
    public int Number { get; set; }
    public bool Open { get; set; }
    public int Order { get; set; }
    public string Outcome { get; set; } = string.Empty;
    public string OutcomeTold { get; set; } = string.Empty;
    public string OutstandingRows { get; set; } = string.Empty;
    public bool Overdue { get; set; }
    public string? Owner { get; set; }
    public List<int> OwnerIds { get; set; } = new();
    public int PersonId { get; set; }
    public string PreparedBy { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public decimal Rate { get; set; }
    public string Readers { get; set; } = string.Empty;
    public string Received { get; set; } = string.Empty;
    public string Record { get; set; } = string.Empty;
    public DateTime? RecordedAt { get; set; }
    public string Ref { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string Register { get; set; } = string.Empty;
    public DateTime ReportedAt { get; set; }
    public string Requirement { get; set; } = string.Empty;
    public bool Resolved { get; set; }
    public string RoomName { get; set; } = string.Empty;
    public DateTime SentAt { get; set; }
    public string SentByName { get; set; } = string.Empty;
    public int SetByItemId { get; set; }
    public string Setting { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public List<string> Signed { get; set; } = new();
    public DateTime? Since { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Standing { get; set; } = string.Empty;
    public string Start { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime StatusAt { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string SubjectName { get; set; } = string.Empty;
    public string SupportService { get; set; } = string.Empty;
    public string Target { get; set; } = string.Empty;
    public string Task { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Tone { get; set; } = string.Empty;
    public string Topic { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime? Until { get; set; }
    public List<string> Updates { get; set; } = new();
    public string Verdict { get; set; } = string.Empty;
    public string? WaitingOn { get; set; }
    public string What { get; set; } = string.Empty;
    public DateTime When { get; set; }
    public string Words { get; set; } = string.Empty;
    public string WrittenBy { get; set; } = string.Empty;
}

public sealed class GovContractServiceTypeDto
{
}

public sealed class GovFileContentDto
{
    public string? ContentType { get; set; }
    public string FileName { get; set; } = string.Empty;
}

public sealed class GovPriorityDto
{
}

public sealed class GovUpdateRequest
{
    public int DocumentId { get; set; }
    public DateTime OnDate { get; set; }
    public int RecordId { get; set; }
    public string State { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
}

public sealed class SaveGovMeetingRequest
{
    public List<string> Apologies { get; set; } = new();
    public List<string> Attending { get; set; } = new();
    public int ChairId { get; set; }
    public int ConfirmMeetingId { get; set; }
    public List<string> Conflicts { get; set; } = new();
    public DateTime? Date { get; set; }
    public int DocumentId { get; set; }
    public string GeneralBusiness { get; set; } = string.Empty;
    public int Id { get; set; }
    public List<string> Items { get; set; } = new();
    public List<string> Present { get; set; } = new();
    public string Type { get; set; } = string.Empty;
}
