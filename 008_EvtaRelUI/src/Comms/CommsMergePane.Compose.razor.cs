using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Comms;

/// <summary>
/// The compose half of the Comms letters view: who receives it, the letter, and the
/// check that runs before anything leaves.
/// </summary>
public partial class CommsMergePane : ComponentBase, IDisposable
{
    /// <summary>Whether this letter goes out through the sender's own Outlook rather than Raldalio's mailbox.</summary>
    private bool _viaOutlook => _outlookChosen && CanUseOutlook;

    private void OpenSentFromPopup()
    {
        // Once this page has been left there is no host to step across, so go straight to the sent tab.
        if (_disposed)
        {
            // The navigation neither forces a reload nor replaces the history entry.
            Nav.NavigateTo("/comms?tab=sent", false, false);
            return;
        }

        // Fire and forget; the host handles the switch to the sent tab.
        _ = OnOpenSent.InvokeAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        _loading = true;
        try
        {
            // The five requests start together and are awaited one by one, so they run in
            // parallel; the versions are taken before the awaits so a bump arriving meanwhile
            // still counts as unapplied.
            var people = Api.ListCommsPeopleAsync();
            var letters = Api.ListCommsLettersAsync();
            var head = Api.GetCommsLetterheadAsync();
            var signature = Api.GetCommsSignatureAsync();
            var groups = LoadGroupsAsync();
            _appliedGroupsVersion = GroupsVersion;
            _appliedLettersVersion = LettersVersion;
            _people = await people;

            _pickable = null; // People changed underneath the cached list.
            _primaryGetsClientsLetter = null;
            // Ordered by name, A-Z.
            _letters = (await letters).OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            _head = await head;
            _signature = await signature;
            // Runs before BuildColumns so the columns are built for the letter that actually
            // remains chosen.
            if (_letterId is { } chosen && _letters.All(l => l.Id != chosen))
            {
                // The letter was deleted while this page was open - step back to the gallery.
                _letterId = null;
                _step = CommsComposeStep.Letters;
            }

            BuildColumns();
            // The groups must be in before SetSourceRows, which drops a chosen group that no
            // longer exists.
            await groups;
            SetSourceRows();

            // What can no longer be written to, or was never reachable, cannot be what gets sent.
            PruneTicks();

            Changed();
            _freshnessSource?.Loaded();

            // The columns draw without the pictures, and the letter on screen fills in once they
            // have arrived.
            _ = PicturesThenDrawAsync();
        }
        catch (Exception e)
        {
            _failure = e.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task PicturesThenDrawAsync()
    {
        await LoadPicturesAsync();
        // After the page is left there is nothing to redraw, so the state change is skipped.
        if (!_disposed)
            await InvokeAsync(StateHasChanged);
    }

    /// <summary>Every image downloaded once - the letter, the letterhead and the signature read from here.</summary>
    private async Task LoadPicturesAsync()
    {
        var references = new List<int>();
        if (Letter is { } letter)
            references.AddRange(letter.Images.Select(i => i.Id));
        if (_head?.LogoFileId is { } logo)
            references.Add(logo);
        if (_signature?.ImageFileId is { } signatureImage)
            references.Add(signatureImage);

        // Distinct avoids fetching the same file twice when the letter, letterhead and signature
        // share an image; files already cached are skipped.
        var downloads = references.Distinct().Where(i => !_pictures.ContainsKey(i))
            .Select(async id =>
            {
                try { return (id, file: await Api.GetCommsFileAsync(id)); }
                catch (Exception) { return (id, file: (CommsFileContentDto?)null); }
            });
        // A picture that fails to download is left out of the cache rather than failing the load,
        // and is tried again on the next call because only successes are stored.
        foreach (var (id, file) in await Task.WhenAll(downloads))
        {
            if (file is not null)
                _pictures[id] = $"data:{file.ContentType};base64,{file.Base64}";
        }
    }

    /// <summary>Picks a letter, and follows a change of channel in the columns and the ticks.</summary>
    private async Task PickLetterAsync(int id)
    {
        // The channel is read before and after the new letter id, since the channel follows from
        // the chosen letter.
        var before = Channel;
        _letterId = id;
        _testLine = null;
        if (Channel != before)
        {
            // A different channel reaches different people, so the columns and the ticks follow it.
            BuildColumns();
            // A group chosen as the source with no hand changes is ticked afresh for the new
            // channel; a hand-picked list or hand-edited ticks are only trimmed, so nobody is
            // ticked the office did not choose.
            if (!_picking && _source is not null && !_ticksTouched)
                TickReachable();
            else
                PruneTicks();
        }
        Changed();
        await LoadPicturesAsync();
    }

    /// <summary>Drops every ticked person the letter can no longer be written to.</summary>
    private void PruneTicks()
    {
        var reachable = _sourceRows.Where(p => CommsLetterRules.CanTick(p, Channel)).Select(p => p.Key).ToHashSet(StringComparer.Ordinal);
        // Keys are compared ordinally, and anything in the selection that is not a string key is
        // dropped.
        _selected = _selected.OfType<string>().Where(reachable.Contains).Cast<object>().ToList();
    }

    /// <summary>Ticks every person in the source the letter can reach.</summary>
    private void TickReachable()
    {
        _selected = _sourceRows.Where(p => CommsLetterRules.CanTick(p, Channel)).Select(p => (object)p.Key).ToList();
    }

    private void OnTicked(IReadOnlyList<object> keys)
    {
        _selected = keys.ToList();
        _ticksTouched = true;
        _currentKey = null;
        Changed();
    }

    private void Fix(CommsPersonDto person)
    {
        Nav.NavigateTo($"/people/{person.PersonId}?tab=information", false, false);
    }

    private static string FixTitle(CommsPersonDto person)
    {
        if (person.Kind == CommsRecipientKind.Client && person.ClientName is { Length: > 0 } client)
            return $"Open {client}'s profile";
        return "Open their profile";
    }

    /// <summary>Starts a hand-picked list with nobody ticked.</summary>
    private void PickMyself()
    {
        _picking = true;
        _source = null;
        _groupPeople = null;
        // Bumping the serial marks the source as changed even when the same rows come back.
        _sourceSerial++;
        SetSourceRows();
        _selected = new();
        _ticksTouched = false;
        // A mouse over a name while the page changes is not something the office chose.
        _currentKey = null;
        Changed();
    }

    private async Task UseGroupFromTabAsync(int id)
    {
        // A group made on the Groups tab since the list was loaded is not in it yet, so reload first.
        if (_groups.All(g => g.Id != id))
            await LoadGroupsAsync();
        var group = _groups.FirstOrDefault(g => g.Id == id);
        if (group is null) return;
        _done = null;
        await UseGroupAsync(group);
        // Carry on at Letters when no letter is chosen yet, else at Who this is for.
        _step = Letter is null ? CommsComposeStep.Letters : CommsComposeStep.Who;
    }

    private async Task UseGroupAsync(CommsGroupDto group)
    {
        await GroupStepAsync(async () =>
        {
            CommsGroupPeopleDto? rows = null;
            // Only a Filter group needs its roster fetched; a null roster means the group cannot
            // be used and nothing on the page changes.
            if (group.Kind == CommsGroupKind.Filter && (rows = await Api.GetCommsGroupPeopleAsync(group.Id)) is null)
                return "That group is not a list you can use.";
            _picking = false;
            _source = group;
            _groupPeople = rows;
            // Keep the saved roster's keys so the list can be matched against People.
            if (rows is not null)
                _groupKeys[group.Id] = rows.Keys.ToHashSet(StringComparer.Ordinal);
            _sourceSerial++;
            SetSourceRows();
            TickReachable();
            _ticksTouched = false;
            _currentKey = null;
            Changed();
            return null;
        });
    }

    private void SetSourceRows()
    {
        // A group deleted since it was chosen can no longer be the source.
        if (!_picking && _source is { } chosen && _groups.All(g => g.Id != chosen.Id))
        {
            _source = null;
            _groupPeople = null;
        }

        // A hand-picked list takes everyone but clients; with no group and no picking the source
        // is empty.
        _sourceRows = _picking ? Pickable
            : _source is { } group ? MembersOnList(group)
            : [];
    }

    /// <summary>Everyone who can be picked by hand - every person but the clients.</summary>
    private List<CommsPersonDto> Pickable { get => _pickable ??= _people.Where(p => p.Kind != CommsRecipientKind.Client).ToList(); }

    private List<CommsPersonDto> MembersOnList(CommsGroupDto group)
    {
        // A saved list with nothing added by hand: its roster as fetched from the server, matched
        // against People by key.
        if (group is { Kind: CommsGroupKind.Filter, Added.Count: 0 } saved && saved.Members > 0)
            return _groupKeys.TryGetValue(group.Id, out var keys)
                ? _people.Where(p => keys.Contains(p.Key)).ToList()
                : [];

        // Otherwise the group is rebuilt from its rule over People.
        return CommsGroupEngine.Members(CommsGroupDraft.From(group), _people).Select(m => m.Person).ToList();
    }

    /// <summary>The source tab names the group, its count, and how many of those can also be
    /// ticked on the current channel (CommsComposeRules).</summary>
    private string GroupLine(CommsGroupDto group)
    {
        var rows = MembersOnList(group);
        // A saved list counts at least the members it held when it was saved.
        var members = group.Kind == CommsGroupKind.Filter ? Math.Max(group.Members, rows.Count) : rows.Count;
        return CommsComposeRules.GroupLine(members, rows.Count(p => CommsLetterRules.CanTick(p, Channel)), Channel);
    }

    /// <summary>The groups the office can name on the Source tab - mine first, then those shared
    /// with me, each A-Z.</summary>
    private IEnumerable<(string Name, List<CommsGroupDto> Set)> SourceSections
    {
        get
        {
            var all = _groups.OrderBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            var own = all.Where(g => g.IsMine).ToList();
            var shared = all.Where(g => !g.IsMine).ToList();
            if (own.Count > 0) yield return ("Your groups", own);
            if (shared.Count > 0) yield return ("Shared with you", shared);
        }
    }

    /// <summary>Which way to send - Raldalio's own mailbox or the sender's Outlook. Remembered
    /// per browser.</summary>
    private async Task SetFrom(ChangeEventArgs e)
    {
        // Any value other than "outlook" means the office mailbox.
        _outlookChosen = e.Value?.ToString() == "outlook";
        _sendProblem = null;
        _testLine = null;
        try
        {
            if (_outlookChosen)
                await Js.InvokeVoidAsync("localStorage.setItem", "raldalio.comms.from", "outlook");
            else
                await Js.InvokeVoidAsync("localStorage.removeItem", "raldalio.comms.from");
        }
        catch (Exception ex) when (ex is Microsoft.JSInterop.JSException
            or InvalidOperationException or TaskCanceledException)
        {
        }
    }

    private async Task LoadFromAsync()
    {
        // Without Outlook present the stored choice is not read and the office mailbox stays in
        // use.
        if (!Outlook.Present)
            return;
        try
        {
            var stored = await Js.InvokeAsync<string?>("localStorage.getItem", "raldalio.comms.from");
            _outlookChosen = stored == "outlook";
        }
        catch (Exception ex) when (ex is Microsoft.JSInterop.JSException
            or InvalidOperationException or TaskCanceledException)
        {
            // No localStorage to read - private browsing or a denied file origin.
            _outlookChosen = false;
        }
    }

    private DateTime? LaterAt { get => CommsLetterRules.LaterAt(_laterDate, _laterTime); }

    /// <summary>Why a booking can not be taken, or null (CommsLetterRules).</summary>
    private string? BookingProblem { get => CommsLetterRules.BookingProblem(LaterAt, NzClock.Now); }

    /// <summary>The send button: when Outlook is the way this letter goes, Outlook is checked first;
    /// otherwise straight to the confirm step.</summary>
    private Task SendPressedAsync()
    {
        if (_viaOutlook)
            return ConfirmOutlookAsync();
        Confirm(later: false);
        return Task.CompletedTask;
    }

    private void Confirm(bool later)
    {
        var state = Check;
        // With nobody who can be sent to, the confirm step does not open.
        if (state.Ok.Count == 0)
            return;
        _confirm = state.Plan;
        _outlookTest = null;
        _later = later;
        _outlook = false;
        // A booking defaults to tomorrow.
        _laterDate = NzClock.Today.AddDays(1).ToString("yyyy-MM-dd");

        // At nine in the morning.
        _laterTime = "09:00";
        _sendProblem = null;
        _testLine = null;
    }

    private void CancelConfirm()
    {
        _confirm = null;
        _outlookTest = null;
        _outlook = false;
        _sendProblem = null;
    }

    private async Task ConfirmOutlookAsync()
    {
        // A second press while Outlook is still being checked is ignored so the check runs once.
        if (_checkingOutlook)
            return;
        _checkingOutlook = true;
        _sendProblem = null;
        try
        {
            var ready = await Outlook.CheckAsync();
            if (ready.Problem is { } problem)
            {
                // The problem is shown and the confirm step is not opened.
                _sendProblem = problem;
                return;
            }

            // Confirm does nothing with nobody ticked, and then there are no accounts to take.
            Confirm(later: false);
            if (_confirm is null)
                return;

            _outlook = true;
            TakeAccounts(ready);
        }
        finally
        {
            _checkingOutlook = false;
        }
    }

    /// <summary>Keeps the account already chosen while Outlook still has it; otherwise
    /// CommsLetterRules.OutlookAccount picks one.</summary>
    private void TakeAccounts(OutlookReady ready)
    {
        _outlookAccounts = ready.Accounts;
        // The account is matched without regard to case, since Outlook may report the same address
        // in different casing.
        _outlookAccount = _outlookAccount is not null && ready.Accounts.Contains(_outlookAccount, StringComparer.OrdinalIgnoreCase)
            ? _outlookAccount
            : CommsLetterRules.OutlookAccount(ready.Accounts, ready.Own, _signature?.Email, Sending.FromAddress);
    }

    /// <summary>The Send from choice, drawn only when Outlook has more than one account.</summary>
    private RenderFragment OutlookFrom { get => builder =>
    {
        // With one account or none there is no choice to offer.
        if (_outlookAccounts.Count <= 1)
            return;
        builder.OpenElement(728, "label"); builder.AddAttribute(729, "class", "cmg-when-f");
        builder.AddMarkupContent(730, "<span class=\"cmg-sel-k\">Send from</span>\r\n                ");
        builder.OpenElement(731, "select"); builder.AddAttribute(732, "value", _outlookAccount ?? string.Empty);
        builder.AddAttribute(733, "aria-label", "Outlook account to send from");
        // An empty selection keeps the account already chosen.
        builder.AddAttribute(734, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => _outlookAccount = e.Value?.ToString() is { Length: > 0 } chosen ? chosen : _outlookAccount));
        foreach (var address in _outlookAccounts)
        { builder.OpenElement(735, "option"); builder.AddAttribute(736, "value", address); builder.AddContent(737, address); builder.CloseElement(); }
        builder.CloseElement();
        builder.CloseElement();
    }; }
}
