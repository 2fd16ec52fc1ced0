/*
 * Reports whether Outlook is present, checks its readiness, and sends an email with a result.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IOutlookMail
{
    bool Present { get; }
    Task<OutlookReady> CheckAsync();
    Task<OutlookSendResult> SendAsync(OutlookEmail email);
}
