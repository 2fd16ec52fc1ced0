/*
 * Record of two flags plus a Rows list that defaults to empty.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record SurveyListDto
{
    public bool CanSend { get; init; }
    public bool TeamScoped { get; init; }
    public List<SurveySendRowDto> Rows { get; init; } = new List<SurveySendRowDto>();
}
