using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The sent-forms history page. It reads the forms the forms-sending service has already moved to their
/// end state, so it has to agree with what that service can still do to them.
/// </summary>
public interface IFormHistoryService
{
    /// <summary>
    /// The forms sent in the last <paramref name="days"/> days, regardless of their state or status.
    /// </summary>
    Task<List<FormHistoryRowDto>> ListAsync(int days);
}
