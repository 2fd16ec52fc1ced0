namespace Raldalio.Application.DTOs.Users;

// One holder of an NHI number. Same flatness argument as IrdHolderDto, plus
// the add-time warning needs a flag that names which kind of record the
// number already sits on. A past holder carries when their service with us ended
// — a number returning to its own previous holder is a re-surfacing, not a
// duplicate, and the flag has to say so — and what that service was, so the card
// can run the same end-of-service explanation the People list uses.
public class NhiHolderDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A past holder can be the same person the number returns to, so the duplicate warning reads
    /// this with LastServiceEnded.
    /// </summary>
    public bool IsPast { get; set; }
    public string? LastService { get; set; }
    /// <summary>
    /// Null for a current holder, who has no ended service to explain.
    /// </summary>
    public DateTime? LastServiceEnded { get; set; }
}
