using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Raldalio.Client.Export;
using Raldalio.Core.Comms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using static Raldalio.Client.ExceptionUserMessageExtensions;

namespace EvtaRel.UI.Comms;

public partial class CommsMergePane : ComponentBase, IDisposable
{
    /// <summary>                 Letter handed over to be merged.</summary>
    [Parameter] public int? LetterId { get; set; }

    /// <summary>                 Counter so the same letter handed over again is still opened.</summary>
    [Parameter] public int LetterSerial { get; set; }

    /// <summary>                 Open a letter in the Letter tab.</summary>
    [Parameter] public EventCallback<int?> OnEditLetter { get; set; }

    /// <summary>                 Open the Sent tab after a push or a recorded send.</summary>
    [Parameter] public EventCallback OnOpenSent { get; set; }

    /// <summary>                 Group handed over from the Groups tab.</summary>
    [Parameter] public int? GroupId { get; set; }

    /// <summary>                 Bumps when member rows change elsewhere, so open tabs can refresh.</summary>
    [Parameter] public int GroupsVersion { get; set; }

    /// <summary>                 Bumps when letters change elsewhere, so other tabs can refresh.</summary>
    [Parameter] public int LettersVersion { get; set; }

    /// <summary>                 Open the Groups tab to edit who is in a group.</summary>
    [Parameter] public EventCallback<int?> OnOpenGroups { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>                 Counter so the same group picked again is still handed over.</summary>
    [Parameter] public int GroupSerial { get; set; }

    /// <summary>                 Build a send-result file from the screen. Null until there is one.</summary>
    public CsvExport? BuildExport() => !_loading && _failure == null && _step == CommsComposeStep.People
        && HasSource ? _grid?.BuildExport(CommsExport.Title("merge")) : null;

    /// <summary>                 The letter picked, which sets the channel and what is needed.</summary>
    private CommsLetterDto? Letter => _letterId is int id
        ? _letters.FirstOrDefault(l => l.Id == id) : null;

    /// <summary>
    /// With no letter picked, the screen behaves as email.
    /// </summary>
    private CommsChannel Channel => Letter?.Channel ?? CommsChannel.Email;

    /// <summary>
    /// Whether a source has been picked. A picked source may have no rows in it, which is a result
    /// rather than an absence.
    /// </summary>
    private bool HasSource => _picking || _source != null;

    /// <summary>                 Who the current source is called. Null while picking people.</summary>
    private string? SourceName => _picking ? "People you pick" : _source?.Name;

    /// <summary>                 An email letter, and Outlook is installed.</summary>
    private bool CanUseOutlook => Outlook.Present && Channel == CommsChannel.Email;

    /// <summary>
    /// An email letter on a machine without Outlook, while the linked mailbox is available.
    /// </summary>
    private bool PointsToLinking => !Outlook.Present && Mailbox.Available
        && Channel == CommsChannel.Email;

    private string OutlookWaitLine => Mailbox.Available
        ? "Waiting for Microsoft to take the copy. Keep Raldalio open."
        : "Waiting for Outlook. If Outlook asks whether to allow another program to send email, "
            + "choose Allow.";

    // ==================== The numbers ====================

    /// <summary>
    /// Everything the screen shows depends on the same ticks and the same letter, and running the
    /// checks more than once changes nothing. They run when the screen asks for them, and stay
    /// until a tick or the letter changes.
    /// </summary>

    private CheckState Check
    {
        get
        {
            // The kept result is used only while the version it was worked out for is the current
            // one. Any tick, source or letter change goes through Changed, which bumps the
            // version, so the next read works it all out again.
            if (_check is (int version, CheckState state) && version == _version)
            {
                return state;
            }

            var fresh = Work();
            _check = (_version, fresh);
            return fresh;
        }
    }

    private CheckState Work()
    {
        // With no letter or no source, every list is empty and the plan counts zero, so nothing
        // can be sent.
        var empty = new CheckState([], [], [], [], new CommsPlan(0, 0, 0, 0), new(), [], new());
        var letter = Letter;
        if (letter == null || !HasSource)
        {
            return empty;
        }

        var channel = letter.Channel;
        // Ticks are matched by ordinal string compare, and only rows that can still be ticked on
        // this channel are kept.
        var ticked = _selected.OfType<string>().ToHashSet(StringComparer.Ordinal);

        // What is ticked, then who else is added on top.
        var chosen = _sourceRows
            .Where(p => ticked.Contains(p.Key) && CommsLetterRules.CanTick(p, channel))
            .ToList();
        var added = CommsComposeRules.AlsoAdded(chosen, _people, channel, _also,
            PrimaryGetsClientsLetter);

        // Keys must be unique here, because ToDictionary throws on a repeated key. A missing
        // client name becomes an empty string rather than null.
        var lookup = added.ToDictionary(k => k.Key, k => k.ClientName ?? "", StringComparer.Ordinal);

        // Primary rows cover any joint or alternate the list has in the same send, so the child is
        // written once.
        var everyone = chosen.Concat(added).ToArray();
        // Both the ticked rows and those added on top go in, so that a primary covered by someone
        // else in the same send is dropped before blanks are counted.
        var final = CommsPrimaryCopy.WithoutCoveredPrimaries(everyone,
            channel == CommsChannel.Email);

        var picks = final.Select(p => new Pick(p,
            MergeFields.Blanks(letter.Subject, letter.Body, p.Merge, Viewer.Name))).ToList();
        var ok = picks.Where(c => c.Blanks.Count == 0).ToList();
        var blanked = picks.Where(c => c.Blanks.Count > 0).ToList();

        // While picking by hand, nobody is listed as unreachable, because only people who can be
        // ticked are offered.
        var skipped = _picking ? [] : _sourceRows
            .Where(p => !CommsLetterRules.CanTick(p, channel)).ToList();

        bool email = channel == CommsChannel.Email;
        var forms = ok.Select(c =>
        (
            key: c.Person.Key,
            who: c.Person.Name,
            to: email
                ? CommsLetterRules.Contact(c.Person, channel)
                : NzMobile.ToE164(c.Person.Mobile) ?? c.Person.Mobile ?? "",
            subject: email
                ? MergeFields.Plain(MergeFields.Fill(letter.Subject, c.Person.Merge, Viewer.Name))
                : null,
            body: MergeFields.Plain(MergeFields.Fill(letter.Body, c.Person.Merge, Viewer.Name))
        )).ToList();

        // Where a copy also goes to a second address, that address gets a copy of its own.
        if (email)
        {
            // Each ready copy that names a second email address gets a further copy with the same
            // subject and body, keyed by the person's key plus "~primary" so it stays apart from
            // the first. The list is copied with ToList before AddRange, because adding to a list
            // while reading it would throw.
            forms.AddRange(forms.Where(c => ok.First(o => o.Person.Key == c.key).Person.AlsoToEmail is { Length: > 0 })
                .ToList()
                .Select(c =>
                {
                    var p = ok.First(o => o.Person.Key == c.key).Person;
                    return (key: c.key + "~primary", who: p.AlsoToName ?? p.AlsoToEmail,
                        to: p.AlsoToEmail.Trim(), c.subject, c.body);
                }));
        }

        // The plan counts copies across both first and second-address copies, so a person with a
        // second address counts twice.
        var plan = CommsLetterRules.Plan(forms.Select(c => (c.to, c.subject, c.body)), channel);
        return new CheckState(picks, ok, blanked, skipped, plan,
            CommsComposeRules.SharedCopies(forms), chosen, lookup);
    }

    /// <summary>
    /// Marks the kept checks stale and clears what was worked out from them.
    /// </summary>
    private void Changed()
    {
        // Every cached check carries the version it was built at, so raising this one number is
        // enough to make all of them stale without clearing them one by one.
        _version++;          // which is what stops a kept result being reused
        _confirm = null;
        // A word from the last send is about the screen it was sent from, not this one.
        _sendProblem = null;
        _testLine = null;
    }

    /// <summary>
    /// Who the shown copy is for: the one picked to read, else the first ready copy, else the
    /// first of all.
    /// </summary>
    private CommsPersonDto? Current(CheckState check) =>
        check.Chosen.FirstOrDefault(c => c.Person.Key == _currentKey)?.Person
        ?? check.Ok.FirstOrDefault()?.Person
        ?? check.Chosen.FirstOrDefault()?.Person;

    /// <summary>
    /// The person the sample copy is for: the one asked for, else the first picked, else a
    /// preview person from everyone who can be ticked.
    /// </summary>
    private CommsPersonDto Sample => _people.FirstOrDefault(p => p.Key == _sampleKey)
        ?? Check.Chosen.FirstOrDefault()?.Person
        ?? CommsLetterRules.PreviewPerson(_people.Where(
            p => CommsLetterRules.CanTick(p, Channel)).ToList());

    /// <summary>
    /// Who a copy can be shown for. The shown copy need not be one of the first fourteen, so it
    /// is put in front when missing.
    /// </summary>
    private List<CommsPersonDto> SampleChoices(CommsPersonDto shown)
    {
        // At most fourteen people who can be ticked are offered as samples.
        var people = CommsLetterRules.PreviewChoices(
            _people.Where(p => CommsLetterRules.CanTick(p, Channel)).ToList(), 14);
        // The shown person may not be in the list, for example one asked for by key, so it goes
        // first to keep the picker showing who is on screen.
        if (!people.Contains(shown))
        {
            people.Insert(0, shown);
        }
        return people;
    }

    private RenderFragment Copy(CommsLetterDto letter, CommsPersonDto? person) => builder =>
    {
        if (letter.Channel == CommsChannel.Email)
        {
            builder.OpenComponent<CommsLetterPaper>(0);
            builder.AddComponentParameter(1, "Channel", CommsChannel.Email);
            builder.AddComponentParameter(2, "Subject", letter.Subject);
            builder.AddComponentParameter(3, "Body", letter.Body);
            builder.AddComponentParameter(4, "Letterhead", letter.Letterhead);
            builder.AddComponentParameter(5, "Signature", letter.Signature);
            builder.AddComponentParameter(6, "Attachments", letter.Attachments);
            builder.AddComponentParameter(7, "Person", person?.Merge);
            builder.AddComponentParameter(8, "Sender", Viewer.Name);
            builder.AddComponentParameter(9, "Head", _head);
            builder.AddComponentParameter(10, "Sig", _signature);
            builder.AddComponentParameter(11, "Images", _pictures);
            // Replies are switched off only when the send goes through the app's own channel,
            // never through Outlook.
            builder.AddComponentParameter(12, "NoReplies", Sending.NoReply && !_viaOutlook);
            builder.AddComponentParameter(13, "ToLine", person is null ? null
                : CommsLetterRules.ToLine(person, CommsChannel.Email));
            builder.CloseComponent();
            return;
        }

        // A text: who it is going to, what it says, and what that is worth. The filled text is
        // worked out once for both the bubble and the count.
        var runs = MergeFields.Fill(letter.Body, person?.Merge, Viewer.Name);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "cml-text");
        if (person is not null)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "cml-text-to");
            builder.AddContent(18, CommsLetterRules.ToLine(person, CommsChannel.Sms));
            builder.CloseElement();
        }
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "cml-bubble");
        builder.OpenComponent<CommsRuns>(21);
        builder.AddComponentParameter(22, "Runs", runs);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "cml-text-n");
        builder.AddContent(25, CommsLetterRules.TextLine(TextLengths.Of(MergeFields.Plain(runs))));
        builder.CloseElement();
        builder.CloseElement();
    };

    private static string PersonSub(CommsPersonDto person) =>
        person.Kind == CommsRecipientKind.Client ? "Client" : CommsLetterRules.Sub(person);

    private string FootLine(CheckState check) => _step switch
    {
        CommsComposeStep.Pick => Letter is { } l
            ? CommsComposeRules.LetterLine(l.Name, l.Channel)
            : "Pick the letter first. It decides whether this is an email or a text.",
        CommsComposeStep.People => !HasSource
            ? "Pick a group, or pick people yourself."
            : CommsComposeRules.PeopleLine(check.TickedPeople.Count, check.AddedWith.Count,
                _picking ? 0 : _sourceRows.Count(p => CommsLetterRules.CanTick(p, Channel)
                    && !_selected.Contains(p.Key) && !check.AddedWith.ContainsKey(p.Key)),
                check.Unreachable.Count, Channel),
        _ => Letter is { } l
            ? CommsComposeRules.CheckLine(check.Ok.Count, l.Name, check.Plan.Copies, l.Channel) : ""
    };

    /// <summary>
    /// Something is ready to go, and the route chosen is open: Outlook when sending through it,
    /// otherwise the letter's own channel.
    /// </summary>
    private bool CanSend(CheckState check) => check.Ok.Count > 0 && Letter is { } letter
        && (_viaOutlook ? CanUseOutlook : CommsLetterRules.ChannelOn(letter.Channel, Sending));

    // ==================== Focus ====================

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is tried once per request. The flag is cleared before the await, so a render
        // during the await does not try again.
        if (!_focusName || _naming == null)
        {
            return;
        }

        _focusName = false;
        try
        {
            await _nameBox.FocusAsync();
        }
        catch (Exception ex) when (ex is Microsoft.JSInterop.JSException
            or InvalidOperationException or TaskCanceledException)
        {
            // No script runtime, or the box left between the check and the focus.
        }
    }

    // ==================== Loading ====================

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps a second initialisation from registering twice with the tracker.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
        await LoadFromAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Letters changed elsewhere.
        if (LettersVersion != _appliedLettersVersion && !_loading)
        {
            _appliedLettersVersion = LettersVersion;
            await LoadAsync();
        }

        // Group changed elsewhere. The pick is kept by id, and its people and counts are read
        // again.
        if (GroupsVersion != _appliedGroupsVersion && !_loading)
        {
            _appliedGroupsVersion = GroupsVersion;
            // When there is no group, 0 is passed as the id.
            await AfterChangeAsync(_source?.Id ?? 0);
        }

        if (GroupId is int wanted && GroupSerial != _appliedGroupSerial && !_loading)
        {
            _appliedGroupSerial = GroupSerial;
            await UseGroupFromTabAsync(wanted);
        }

        // The serial, not the id, decides whether to act, so handing over the same letter again
        // still reopens it. This check does not wait for loading to finish, unlike the group
        // checks above.
        if (LetterId is int letterId && LetterSerial != _appliedSerial)
        {
            _appliedSerial = LetterSerial;
            _done = null;
            try
            {
                // The letter list is read again before picking, so a letter saved elsewhere just
                // now can be found. If that read fails, the pick still goes ahead against the list
                // already held, and the error is shown as the send problem.
                var all = await Api.ListCommsLettersAsync();
                _letters = [.. all.OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase)];
            }
            catch (Exception ex)
            {
                _sendProblem = ex.ToUserMessage();
            }

            await PickLetterAsync(letterId);
            // The step is set after the pick, so the screen always lands on the letter step,
            // whatever the pick did.
            _step = CommsComposeStep.Pick;
        }
    }

    /// <summary>
    /// Whether a client's primary contact is sent the client's own letter: by email they are
    /// (see CommsPrimaryCopy), so Primary contact is not offered as an extra.
    /// </summary>
    private bool PrimaryGetsClientsLetter => Letter?.Channel == CommsChannel.Email;

    // Unsubscribed and the trackers freed.
    public void Dispose()
    {
        Mailbox.Changed -= MailboxChanged;
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
        _disposed = true;
    }

    // ==================== Unsaved work ====================

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // The tracker asks for a name only while something would be lost. A null answer means
        // there is nothing unsaved here.
        _tracked = Editors.Track(() => HoldsTyping ? "Mail merge" : null,
            Lifetime?.Closed ?? default);
        Mailbox.Changed += MailboxChanged;
    }

    /// <summary>
    /// Mailbox changes can arrive from outside the render thread, so the redraw is marshalled
    /// through InvokeAsync and not awaited.
    /// </summary>
    private void MailboxChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Whether anything typed here would be lost by closing. A finished result does not count, and
    /// nor does a group left as the people when nobody is ticked, because that is what a group is.
    /// </summary>
    private bool HoldsTyping =>
        _done == null && (((_picking || _ticksTouched) && _selected.Count > 0)
            || _naming is { } name && name.Trim().Length > 0);

    /// <summary>
    /// Move between the steps. Leaving the check clears what last happened, so going back and on
    /// again does not show it still standing.
    /// </summary>
    private void Go(CommsComposeStep step)
    {
        _step = step;
        _confirm = null;
        _sendProblem = null;
    }

    /// <summary>
    /// The count shown is how many have left the queue: with 10 in total and 3 still queued, it
    /// reports 7 of 10. A missing step line is shown as empty.
    /// </summary>
    private static void Report(Services.SaveStatus.SaveJobHandle job, CommsSendResultDto now, int total,
        CommsChannel channel) =>
        job.Report(CommsLetterRules.JobProgress(now, total),
            CommsLetterRules.JobCount(total - now.Queued, total, channel),
            CommsLetterRules.JobStep(now) ?? "");
}
