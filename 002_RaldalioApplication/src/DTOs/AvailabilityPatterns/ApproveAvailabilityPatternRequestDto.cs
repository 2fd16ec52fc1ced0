/*
 * Carries a manager's answer to one availability request: which request, whether it was approved,
 * and an optional note.
 */
namespace Raldalio.Application.DTOs.AvailabilityPatterns;

public class ApproveAvailabilityPatternRequestDto
{
    public int RequestId { get; set; }
    public bool Approved { get; set; }
    public string? ManagerNote { get; set; }
}
