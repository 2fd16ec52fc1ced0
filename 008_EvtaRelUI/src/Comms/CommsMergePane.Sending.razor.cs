/*
 * Sends a merge letter to the ticked people and manages the saved groups and opt-outs behind that
 * list. Most actions set a busy flag (_sending, _testing or _groupBusy) so a repeat call does
 * nothing, clear the last problem, call Api, and put any returned Problem or exception message
 * into a field for the view instead of throwing. On the Outlook route the server first queues the
 * copies. They are then fetched by SendId and handed to Outlook.SendAsync one at a time, and each
 * outcome is reported back while a background job tracks progress. Group changes run through
 * GroupStepAsync and AfterChangeAsync, which reload the groups and rebuild the source rows and
 * ticks.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

public partial class CommsMergePane : ComponentBase, IDisposable
{
    /// <summary>Queues the letter for the ticked people, then hands the copies to Outlook one by one from the chosen
    /// inbox, reporting each one back and stopping after three failures in a row or when asked to stop.</summary>
    async Task SendThroughOutlookAsync()
    {
        // Returns early when no letter is loaded or a send is already running, so a second call
        // while one runs queues nothing.
        if (Letter is not { } letter || _sending) return;

        var keys = Check.Chosen.Select(c => c.Person.Key).ToList();
        // With nobody ticked there is nothing to queue, so no request goes out.
        if (keys.Count == 0) return;

        _sending = true;
        _sendProblem = null;
        CommsSendResultDto done;
        try
        {
            // The request is flagged ThroughOutlook, and the copies it queues are fetched below by
            // SendId and sent from here.
            done = await Api.SendCommsAsync(new SendCommsRequest { LetterId = letter.Id, Keys = keys, ThroughOutlook = true });
            if (done.Problem is { } problem) { _sendProblem = problem; return; }
        }
        catch (Exception e) { _sendProblem = e.Message; return; }
        finally { _sending = false; }

        // This is reached only when queuing succeeded, because every other path has returned.
        // _sending is already false, so it covers only the queuing request and not the hand-off
        // loop below.
        _confirm = null;
        _outlook = false;
        _stopLine = null;
        _outlookStop = false;
        _done = done;
        _doneLetter = letter.Name;
        _doneChannel = letter.Channel;

        // Nothing is handed off unless at least one copy was queued and a SendId came back. The
        // pattern also binds sendId for the calls below.
        if (done is not { Queued: > 0, SendId: int sendId }) return;

        // The account is read once, so every copy in this run uses the same account even if
        // _outlookAccount changes during the run.
        var account = _outlookAccount;
        int sent = 0, failed = 0;
        string? lastProblem = null;

        var job = SaveStatus.BeginJob(letter.Name, "Keep Raldalio open. Getting the copies ready for Outlook", "Sending");
        job.Report(0, CommsLetterRules.JobCount(0, done.Queued, CommsChannel.Email), null);

        try
        {
            var copies = await Api.GetCommsOutlookCopiesAsync(sendId);
            // A null response and a server Problem both end the run. The return still passes
            // through finally, which puts lastProblem into the closing line.
            if (copies is null || copies.Problem is not null) { lastProblem = copies?.Problem ?? "The copies could not be read."; return; }

            // Inline and attached files are built once and reused for every copy. Attachments drop
            // their ContentId.
            var inline = copies.Inline
                .Select(f => new OutlookFile(f.FileName, f.Content, f.ContentId))
                .ToList();
            var attached = copies.Attachments
                .Select(f => new OutlookFile(f.FileName, f.Content, ContentId: null))
                .ToList();

            // Counts only consecutive failures, because a success resets it. Failures at copies 1,
            // 2, 4 and 5 never stop the run, but failures at 3, 4 and 5 stop it after copy 5.
            var failedInARow = 0;

            for (var i = 0; i < copies.Copies.Count; i++)
            {
                // The stop flag is checked only before each copy, so a stop request lets the copy
                // in flight finish and be reported.
                if (_outlookStop) break;

                var copy = copies.Copies[i];
                var batch = CommsLetterRules.JobCount(i, copies.Copies.Count, CommsChannel.Email);

                _outlookLine = CommsLetterRules.OutlookProgress(i + 1, copies.Copies.Count, copy.Name);
                // Progress is the share already done, i / count. With 4 copies, the first reports
                // 0 and the fourth reports 0.75.
                job.Report(i / (double)copies.Copies.Count, batch, CommsLetterRules.OutlookJobStep(copy.Name));
                await Repaint();

                var handing = Outlook.SendAsync(new OutlookEmail(copy.To, copy.Subject, copy.Html, inline, attached, account));

                // If the hand-off takes longer than ten seconds, a waiting line replaces the
                // progress line. The loop still awaits the same task and never abandons it.
                if (await Task.WhenAny(handing, Task.Delay(TimeSpan.FromSeconds(10))) != handing)
                {
                    _outlookLine = OutlookWaitLine;
                    job.Report(i / (double)copies.Copies.Count, batch, OutlookWaitLine);
                    await Repaint();
                }

                var outcome = await handing;
                // Every outcome, sent or not, is reported against this copy's MessageId.
                var problem = await Api.ReportCommsOutlookAsync(sendId, copy.MessageId,
                    new CommsOutlookResultRequest { Sent = outcome.Sent, From = outcome.From, Problem = outcome.Problem });

                // If the server rejects the report, the run stops at once without counting this
                // copy as sent or failed.
                if (problem.Problem is not null) break;

                if (outcome.Sent) { sent++; failedInARow = 0; }
                else
                {
                    failed++; lastProblem = outcome.Problem;
                    if (++failedInARow >= 3) break;
                }

                // At i = 4, 9, 14 and so on the summary is refreshed, so counts move during long
                // runs without a request per copy.
                if (i % 5 == 4) await RefreshDoneAsync(sendId);
                // The pause follows every copy except the last, so a finished run ends without a
                // trailing wait.
                if (i < copies.Copies.Count - 1) await Task.Delay(CommsLetterRules.OutlookPace);
            }
        }
        catch (Exception e) { lastProblem = e.Message; }
        finally
        {
            // Runs whether the loop finished, was stopped, broke off or threw, so the closing line
            // uses the server's latest counts. It falls back to 0 queued when _done is null.
            await RefreshDoneAsync(sendId);

            _outlookLine = CommsLetterRules.OutlookDone(sent, failed, _done?.Queued ?? 0, lastProblem);

            await Repaint();
            // The job offers "Open in Sent" only when the viewer may see sent items.
            await job.CompletedAsync(CommsLetterRules.OutlookDoneTitle(letter.Name, sent), _outlookLine,
                Viewer.CanSeeSent ? "Open in Sent" : null, Viewer.CanSeeSent ? OpenSentFromPopup : null);
        }
    }

    async Task Repaint()
    {
        // StateHasChanged goes through InvokeAsync so it runs on the component's dispatcher.
        // ObjectDisposedException is ignored, so a pane closed during a send does not end the loop
        // with an exception.
        try { await InvokeAsync(StateHasChanged); }
        catch (ObjectDisposedException) { }
    }

    async Task TestAsync(CommsPersonDto person)
    {
        if (Letter is not { } letter || _testing) return;

        _testing = true;
        _testLine = null;
        _sendProblem = null;
        try
        {
            // On the Outlook route a test only checks Outlook and records the person here.
            // TestThroughOutlookAsync sends the test afterwards.
            if (_viaOutlook)
            {
                await ConfirmOutlookTestAsync(person);
                return;
            }

            var result = await Api.TestCommsAsync(new TestCommsRequest { LetterId = letter.Id, Key = person.Key });
            if (result.Problem is { } problem) { _sendProblem = problem; return; }

            // A null To shows as an empty address.
            _testLine = CommsLetterRules.TestLine(person.Name, letter.Channel, result.To ?? "");
        }
        catch (Exception e) { _sendProblem = e.Message; }
        finally { _testing = false; }
    }

    async Task ConfirmOutlookTestAsync(CommsPersonDto person)
    {
        // A problem from the check stops here. Otherwise its result goes to TakeAccounts, and
        // _outlookTest records which person the test is for.
        var ready = await Outlook.CheckAsync();
        if (ready.Problem is { } problem) { _sendProblem = problem; return; }

        _confirm = null;
        _outlook = false;
        TakeAccounts(ready);
        _outlookTest = person;
    }

    async Task TestThroughOutlookAsync(CommsPersonDto person)
    {
        if (Letter is not { } letter || _testing) return;

        _testing = true;
        _sendProblem = null;
        try
        {
            var test = await Api.GetCommsOutlookTestAsync(new TestCommsRequest { LetterId = letter.Id, Key = person.Key });
            if (test.Problem is { } problem) { _sendProblem = problem; return; }

            // Only the first copy is sent, and an empty list is treated as a problem.
            var copy = test.Copies.FirstOrDefault();
            if (copy is null) { _sendProblem = "The test was not made for Outlook."; return; }

            var account = _outlookAccount;
            var inline = test.Inline
                .Select(f => new OutlookFile(f.FileName, f.Content, f.ContentId))
                .ToList();
            var attached = test.Attachments
                .Select(f => new OutlookFile(f.FileName, f.Content, ContentId: null))
                .ToList();

            // Unlike the bulk run, this has no ten-second waiting line and reports nothing back to
            // the server.
            var outcome = await Outlook.SendAsync(new OutlookEmail(copy.To, copy.Subject, copy.Html, inline, attached, account));
            if (!outcome.Sent)
            {
                _sendProblem = "Outlook did not send the test: " + (outcome.Problem ?? "no reason given");
                return;
            }

            // _outlookTest is cleared only on success, so after a failed test it stays set for
            // another try.
            _outlookTest = null;
            // When Outlook does not say which account it used, the chosen account is shown.
            _testLine = CommsLetterRules.OutlookTestSentLine(person.Name, copy.To, outcome.From ?? account);
        }
        catch (Exception e) { _sendProblem = e.Message; }
        finally { _testing = false; }
    }

    /// <summary>Sends the letter to the ticked people, now or at the booked time. Nothing moves while the request is
    /// travelling.</summary>
    async Task SendAsync()
    {
        if (Letter is not { } letter || _sending) return;

        var keys = Check.Chosen.Select(c => c.Person.Key).ToList();
        if (keys.Count == 0) return;

        // A booked send does nothing while BookingProblem has text.
        if (_later && BookingProblem.Length > 0) return;

        _sending = true;
        _sendProblem = null;
        try
        {
            var done = await Api.SendCommsAsync(new SendCommsRequest
            {
                LetterId = letter.Id,
                Keys = keys,
                SendAt = _later ? LaterAt : null
            });
            if (done.Problem is { } problem) { _sendProblem = problem; return; }

            _confirm = null;
            _stopLine = null;
            _done = done;
            _doneLetter = letter.Name;
            _doneChannel = letter.Channel;

            // The watch task is started but not awaited, so _sending clears while progress is
            // followed in the background.
            if (done is { Queued: > 0, SendId: not null })
                _ = WatchSendAsync(done, letter.Name, letter.Channel);
        }
        catch (Exception e) { _sendProblem = e.Message; }
        finally { _sending = false; }
    }

    void StartAnother()
    {
        // Resets the pane to picking people from scratch. _sourceSerial is bumped before
        // SetSourceRows rebuilds the rows.
        _stopLine = null;
        _outlookLine = null;
        _done = null;
        _picking = true;
        _source = null;
        _groupPeople = null;
        _sourceSerial++;
        SetSourceRows();
        _also.Clear();
        _naming = null;
        _selected = [];
        _ticksTouched = false;
        _currentKey = null;
        _step = CommsComposeStep.People;
        Changed();
    }

    async Task LoadGroupsAsync()
    {
        // Without merge rights the groups are never loaded.
        if (!Viewer.CanMerge) return;

        try
        {
            _groups = await Api.ListCommsGroupsAsync();
            _groupsFailure = null;

            // The group in use is swapped for its reloaded copy. If it no longer exists, the
            // source and its people are both cleared.
            if (_source is { } inUse)
            {
                _source = _groups.FirstOrDefault(g => g.Id == inUse.Id);
                if (_source is null) _groupPeople = null;
            }
        }
        catch (Exception e)
        {
            // On failure the previously loaded _groups stays in place.
            _groupsFailure = "The groups did not load. " + e.ToUserMessage();
        }
    }

    Task TidyGroupAsync()
    {
        if (_source is not { } group) return Task.CompletedTask;

        return GroupStepAsync(async () =>
        {
            // The step returns the problem text, or null on success. Groups are reloaded only
            // after a tidy that reported no problem.
            if ((await Api.TidyCommsGroupAsync(group.Id)).Problem is { } problem) return problem;
            await AfterChangeAsync(group.Id);
            return null;
        });
    }

    async Task AfterChangeAsync(int id)
    {
        await LoadGroupsAsync();

        // Only a picked group in use outside picking mode has its people refetched. A null reply
        // keeps the current people.
        if (!_picking && _source is { Kind: CommsGroupKind.Picked } source && source.Id == id)
            _groupPeople = await Api.GetCommsGroupPeopleAsync(id) ?? _groupPeople;

        // Keys are compared ordinally before and after the rows are rebuilt. Ticks are reset to
        // the reachable rows only when the key set changed, so a reload that changes nothing keeps
        // the user's ticks.
        var before = _sourceRows.Select(p => p.Key).ToHashSet(StringComparer.Ordinal);
        SetSourceRows();

        if (!_picking && !before.SetEquals(_sourceRows.Select(p => p.Key)))
        {
            _sourceSerial++;
            TickReachable();
            _ticksTouched = false;
        }

        PruneTicks();
        Changed();
    }

    async Task GroupStepAsync(Func<Task<string?>> step)
    {
        // A group action started while another runs is ignored, not queued.
        if (_groupBusy) return;

        _groupBusy = true;
        _groupProblem = null;
        // Whatever the step returns, including null, replaces _groupProblem.
        try { _groupProblem = await step(); }
        catch (Exception e) { _groupProblem = e.ToUserMessage(); }
        finally { _groupBusy = false; }
    }

    void FlipAlso(string key)
    {
        // Remove returns false when the key is absent, so the key is added instead, which makes
        // this a toggle.
        if (!_also.Remove(key)) _also.Add(key);
        _currentKey = null;
        Changed();
    }

    void OnGridFilters(GridFilterSet set) => _filters = set;

    GroupProposal SaveProposal(CheckState check)
    {
        var family = CommsComposeRules.FamilyFor(_also);

        var (rules, skipped) = _filters is { } set
            ? CommsGroupEngine.FromMergeFilters(set.Picks, set.LeftOut, set.Ranges, set.Query, LabelOf)
            : (new List<CommsGroupRuleDto>(), new List<string>());

        // Counted before the type rule below is added, so fromFilters holds only rules that came
        // from the filters.
        var fromFilters = rules.Count;

        // When picking from filters that do not touch the type column, the group is limited to
        // Client and Staff.
        if (_picking && fromFilters > 0 && rules.All(r => r.Field != TypeColumn))
            rules.Add(new CommsGroupRuleDto { Field = TypeColumn, Op = "is", Values = ["Client", "Staff"] });

        var members = rules.Count == 0 ? 0
            : CommsGroupEngine.Members(new CommsGroupDraft { Rules = rules, Family = family }, _people).Count;

        // With no mode chosen, the group saves by rules whenever there are any. Otherwise any mode
        // other than "rules" saves by people.
        var byRules = _saveMode is null ? rules.Count > 0 : _saveMode == "rules";

        return new GroupProposal(rules, skipped, members, family, byRules, fromFilters);
    }

    string LabelOf(string key) => _columns.FirstOrDefault(c => c.Key == key)?.Label ?? key;

    bool CanSaveGroup(CheckState check) =>
        _picking && _naming is null && Viewer.CanMerge && (check.TickedPeople.Count > 0 || SaveProposal(check).Rules.Count > 0);

    void StartSaveGroup()
    {
        // An empty string, not null, marks naming as open, and CanSaveGroup tests for null.
        _naming = string.Empty;
        _saveMode = null;
        _saveProblem = null;
        _focusName = true;
    }

    void CancelSaveGroup()
    {
        _naming = null;
        _saveMode = null;
        _saveProblem = null;
    }

    async Task SaveGroupKey(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") CancelSaveGroup();
        else if (e.Key == "Enter") await SaveGroupAsync();
    }

    async Task SaveGroupAsync()
    {
        var check = Check;
        var proposal = SaveProposal(check);

        var draft = CommsGroupDraft.New(Viewer.Name);
        draft.Name = (_naming ?? string.Empty).Trim();
        draft.Family = proposal.Family;

        // By rules, the group stores the rules. Otherwise it stores the ticked people plus any
        // chosen people with an AddedWith entry, deduplicated by the hash set.
        if (proposal.ByRules)
            draft.Rules = proposal.Rules;
        else
            draft.Added = check.TickedPeople
                .Concat(check.Chosen.Select(c => c.Person).Where(p => check.AddedWith.ContainsKey(p.Key)))
                .Select(CommsGroupEngine.Who)
                .ToHashSet();

        // The draft is checked against the loaded groups before any request is sent.
        if (CommsGroupEngine.SaveProblem(draft, _groups) is { } problem) { _saveProblem = problem; return; }

        int? savedId = null;
        // A create failure sets _saveProblem and returns null, so it shows in the save box rather
        // than as a group problem. savedId is set only on success.
        await GroupStepAsync(async () =>
        {
            var result = await Api.CreateCommsGroupAsync(CommsGroupEngine.Create(draft, _people));
            if (result.Problem is { } failure) { _saveProblem = failure; return null; }

            savedId = result.Id;
            await LoadGroupsAsync();
            return null;
        });

        // The new group is used only if it appears in the reloaded list.
        if (savedId is int id && _groups.FirstOrDefault(g => g.Id == id) is { } saved)
        {
            _naming = null;
            _saveMode = null;
            await UseGroupAsync(saved);
        }
    }

    IReadOnlyList<GridMenuItem> OptOutMenu(CommsPersonDto person) =>
    [
        new GridMenuItem(CommsLetterRules.OptOutAction(person, CommsChannel.Email), () => SetOptOutAsync(person, CommsChannel.Email), false, null),
        new GridMenuItem(CommsLetterRules.OptOutAction(person, CommsChannel.Text), () => SetOptOutAsync(person, CommsChannel.Text), false, null),
    ];

    async Task SetOptOutAsync(CommsPersonDto person, CommsChannel channel)
    {
        // The new value is the opposite of the current one, so each menu choice toggles that
        // channel.
        var declines = !CommsLetterRules.Declines(person, channel);
        try
        {
            var result = await Api.SetCommsOptOutAsync(new CommsOptOutRequest { Key = person.Key, Channel = channel, Declines = declines });
            if (result.Problem is { } problem)
            {
                _sendProblem = problem;
            }
            else
            {
                // The local person changes only after the server accepts the request. The ticks
                // and columns are then rebuilt from the new value.
                if (channel == CommsChannel.Text) person.DeclinesText = declines;
                else person.DeclinesEmail = declines;

                PruneTicks();
                BuildColumns();
                Changed();
            }
        }
        catch (Exception e) { _sendProblem = e.Message; }

        // Repaints after both success and failure.
        await InvokeAsync(StateHasChanged);
    }
}
