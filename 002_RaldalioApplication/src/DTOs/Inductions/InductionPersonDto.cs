/*
 * Pairs a user's id and name with their optional induction, start flag and optional start options.
 */
namespace Raldalio.Application.DTOs.Inductions;

public sealed class InductionPersonDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public InductionDto? Induction { get; set; }
    public bool CanStart { get; set; }
    public InductionStartOptionsDto? Start { get; set; }
}
