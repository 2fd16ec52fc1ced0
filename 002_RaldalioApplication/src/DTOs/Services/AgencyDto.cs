/*
 * Carries an agency's Id, a Name that starts empty, and an optional IrdNumber.
 */
namespace Raldalio.Application.DTOs.Services;

public sealed class AgencyDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? IrdNumber { get; set; }
}
