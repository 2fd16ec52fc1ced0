using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Surveys: sending them, answering them, and reading their results.
/// </summary>
public interface ISurveyService
{
    /// <summary>The surveys sent and the surveys asking.</summary>
    Task<SurveyListDto> ListAsync();

    /// <summary>The send form's lists.</summary>
    Task<SurveySendSetupDto> SetupAsync();

    /// <summary>
    /// Send a survey; the result reports how the write went rather than throwing for the screen.
    /// </summary>
    Task<SurveyWriteResultDto> SendAsync(SendSurveyRequest request);

    /// <summary>
    /// A survey's results, or null when the send does not exist.
    /// </summary>
    Task<SurveyResultsDto?> ResultsAsync(int sendId);

    /// <summary>Remind whoever has not answered a survey.</summary>
    Task<SurveyWriteResultDto> RemindAsync(int sendId);

    /// <summary>Close a survey.</summary>
    Task<SurveyWriteResultDto> CloseAsync(int sendId);

    /// <summary>The surveys asking the current user.</summary>
    Task<List<SurveyInviteDto>> MineAsync();

    /// <summary>Leave it for now: the send still out.</summary>
    Task<SurveyWriteResultDto> NotNowAsync(int sendId);

    /// <summary>Answer a survey.</summary>
    Task<SurveyWriteResultDto> AnswerAsync(int sendId, AnswerSurveyRequest request);
}
