/*
 * Opens a mail draft with recipient, subject, body and an optional cc, and the second call also
 * attaches a file by path. Each call returns a bool.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IMailDrafter
{
    Task<bool> OpenDraftAsync(string to, string subject, string body, string? cc = null);
    Task<bool> OpenDraftWithFileAsync(string to, string subject, string body, string? cc, string attachmentPath);
}
