/*
 * Follows a started comms send from the client side. WatchSendAsync polls progress until the queue
 * empties or nobody is watching, and feeds both the save-status job notice and the pane's finished
 * view in _done. KeepPolling decides when following stops. StopSendAsync asks the server to stop a
 * send and records a result line. Each write to _done first checks that the pane still shows the
 * same send id, because the pane may move on during an await.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Comms;

public partial class CommsMergePane : ComponentBase, IDisposable
{
    private sealed record GroupProposal(List<CommsGroupRuleDto> Rules, List<string> NotKept,
        int RuleMembers, string Family, bool ByRules, int Filters);

    // Follows a started send until its queue is empty: polls the progress,
    // keeps the finished view and the job notice current, and closes the
    // notice once everything has gone out.
    private async Task WatchSendAsync(CommsSendResultDto start, string letterName, CommsChannel channel)
    {
        // Without a send id there is nothing to poll, so no notice is started.
        if (start.SendId is not int sendId)
            return;

        // A scheduled send gets SaveJobHandle.Inert instead of a started job notice.
        var job = start.ScheduledFor.HasValue
            ? SaveJobHandle.Inert
            : SaveStatus.BeginJob(letterName, CommsLetterRules.JobStep(start), "Sending");
        // The starting queue size is kept apart from latest and passed to every Report.
        var queued = start.Queued;
        var latest = start;
        Report(job, latest, queued, channel);

        while (latest.Queued > 0 && KeepPolling(sendId, job))
        {
            // A scheduled send with nothing sent yet waits 30 s between polls; otherwise the wait
            // is 3 s.
            await Task.Delay(TimeSpan.FromSeconds(latest.ScheduledFor.HasValue && latest.Sent == 0 ? 30 : 3));
            // This is checked again after the delay because the notice may have closed or the pane
            // been disposed.
            if (!KeepPolling(sendId, job))
                return;

            var (unchanged, progress) = await PollTurns.SendProgressAsync(Connection, Api, sendId);
            if (unchanged)
                continue;
            if (progress is null)
                return;

            latest = progress;
            if (_done?.SendId == sendId)
            {
                _done = progress;
                await Repaint();
            }

            Report(job, latest, queued, channel);
        }

        // The completion notice only appears when the queue drained, not when watching simply
        // stopped.
        if (job.IsLive && latest.Queued == 0)
            await job.CompletedAsync(
                CommsLetterRules.JobDoneTitle(letterName, latest),
                CommsLetterRules.DoneLine(latest, channel),
                Viewer.CanSeeSent ? "Open in Sent" : null,
                Viewer.CanSeeSent ? new Action(OpenSentFromPopup) : null);
    }

    /// <summary>
    /// A send is followed while its job notice is open, or while this pane is still open on it.
    /// </summary>
    private bool KeepPolling(int sendId, Services.SaveStatus.SaveJobHandle job) =>
        job.IsLive || (!_disposed && _done?.SendId == sendId);

    private async Task RefreshDoneAsync(int sendId)
    {
        try
        {
            // Failures are ignored and leave _done as it was.
            if (await Api.GetCommsSendProgressAsync(sendId) is { } progress && _done?.SendId == sendId)
                _done = progress;
        }
        catch (Exception)
        {
        }
    }

    private async Task StopSendAsync(int sendId)
    {
        // While a stop is in flight, further calls return at once.
        if (_stopping)
            return;

        _stopping = true;
        _outlookStop = true;
        _stopLine = null;
        try
        {
            var stopped = await Api.StopCommsSendAsync(sendId);
            // A problem reported by the server takes precedence over the standard stopped line.
            _stopLine = stopped.Problem
                ?? CommsLetterRules.StoppedLine(stopped.Id.GetValueOrDefault(), _doneChannel);

            if (await Api.GetCommsSendProgressAsync(sendId) is { } progress && _done?.SendId == sendId)
                _done = progress;
        }
        catch (Exception ex)
        {
            _stopLine = ex.Message;
        }
        finally
        {
            // This is reset in finally so that a failed stop does not block another attempt.
            _stopping = false;
        }
    }
}
