using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Access;
using Raldalio.Core.Comms;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Admin;

// The draft holds every edit; Saved is what the server said. A page reads what is on screen from its draft and writes it with
// Save, which commits each part that changed.

/// <summary>How an organisation sends: the name and address its emails go from, where replies go, and the text account its
/// texts are sent through.</summary>
public sealed partial class CommsSetupDraft
{
    public CommsSetupDraft(CommsSetupDto saved)
    {
        Saved = saved;
    }

    public CommsSetupDto Saved { get; private set; }

    // The name emails go from.
    string? _fromName;
    /// <summary>
    /// A null edit means the saved value is shown. A missing saved value shows as "".
    /// </summary>
    public string FromName => _fromName ?? Saved.FromName ?? "";

    // The address emails go from.
    string? _fromAddress;
    public string FromAddress => _fromAddress ?? Saved.FromAddress ?? "";

    // Where a staff member's reply goes: on their signature, or nowhere, in which case each email ends with the notice.
    CommsReplies? _replies;
    public CommsReplies Replies => _replies ?? Saved.Replies;
    /// <summary>The sender is saved as one: its name, address and where replies go.</summary>
    public bool SenderChanged => _fromName is not null || _fromAddress is not null || _replies is not null;
    public bool RepliesChanged => _replies is not null;

    // The text account's key and secret. Left blank, an account already saved stays as it is; blank with "clear" ticked removes it.
    string? _textKey, _textSecret;
    public string TextKey => _textKey ?? "";
    public string TextSecret => _textSecret ?? "";

    bool _textClear;
    public bool TextClearing => _textClear;
    /// <summary>
    /// A blank key or secret alone is not a change. Only typed text or the clear tick makes the
    /// text account part save.
    /// </summary>
    public bool TextChanged => _textClear || !string.IsNullOrEmpty(_textKey) || !string.IsNullOrEmpty(_textSecret);

    /// <summary>
    /// Counts changed parts, not fields, so it is 0, 1 or 2.
    /// </summary>
    public int Changes => (SenderChanged ? 1 : 0) + (TextChanged ? 1 : 0);

    /// <summary>
    /// The trimmed value is compared with the saved one, but the value is kept untrimmed. Matching
    /// the saved value resets the edit to null, so Changes drops back.
    /// </summary>
    public void SetFromName(string value) => _fromName = value.Trim() == (Saved.FromName ?? "") ? null : value;
    public void SetFromAddress(string value) => _fromAddress = value.Trim() == (Saved.FromAddress ?? "") ? null : value;
    public void SetReplies(CommsReplies value) => _replies = value == Saved.Replies ? null : value;
    /// <summary>
    /// Typing a key or secret unticks "clear", so a new account replaces the old one rather than
    /// removing it.
    /// </summary>
    public void SetTextKey(string? value) { _textKey = value; _textClear = false; }
    public void SetTextSecret(string? value) { _textSecret = value; _textClear = false; }

    public void ClearText()
    {
        _textKey = _textSecret = null;
        // The clear flag is set only when an account is already saved. With nothing saved there is
        // nothing to remove, so TextChanged stays false.
        _textClear = Saved.TextAccountSaved;
    }

    public void Discard()
    {
        // Clears every edit, so each value reads from Saved again.
        _fromName = _fromAddress = _textKey = _textSecret = null;
        _replies = null;
        _textClear = false;
    }

    /// <summary>What the reply setting means, shown beneath it.</summary>
    public string RepliesCaption => Replies == CommsReplies.NoReply
        ? $"There is no reply address, and each email ends like this: {Saved.NoReplyNotice} The phone and email are the sender's signature's, and the letterhead's phone stands in when the signature has none."
        : "A reply goes to the email on the sender's own signature.";

    /// <summary>What an email's From line reads: the name, and the address when there is one.</summary>
    public string FromLine
    {
        get
        {
            // A blank name falls back to the organisation's name, so the From line is never empty.
            var name = string.IsNullOrWhiteSpace(FromName) ? Saved.OrganisationName : FromName.Trim();
            return string.IsNullOrWhiteSpace(FromAddress) ? name : $"{name} <{FromAddress.Trim()}>";
        }
    }

    /// <summary>What the address means as things stand: a demo organisation sends nothing, whatever is here; an address sends
    /// only once its domain is verified.</summary>
    public string FromCaption
    {
        get
        {
            if (Saved.Demo) return "A demo organisation: nothing it sends leaves the server, whatever is set here.";
            if (string.IsNullOrWhiteSpace(FromAddress))
                return "No email goes until there is an address here, on one of your organisation's verified domains.";
            if (SenderChanged) return "Saved with the page. It sends once its domain is verified.";
            return Saved.FromVerified
                ? "Emails go from this address."
                : "This address sends once its domain, under Domains, is verified.";
        }
    }

    /// <summary>What the text account fields mean as things stand.</summary>
    public string TextCaption => !_textClear
        ? Saved.TextAccountSaved
            ? $"Saved{(Saved.TextAccountHint is { } hint ? $" (key ending {hint.TrimStart('…')})" : "")}. Enter both again to replace it."
            : "Your organisation's own 2degrees Group Text key and secret. Texts are paid for on this account."
        : "The text account is removed when you press Save.";

    /// <summary>Sends each part that changed to the server: the sender first, then the text account.</summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // The sender is saved before the text account. If the text account save then throws, the
        // sender is already saved and its edits are cleared, while the text edits stay for another
        // try.
        if (SenderChanged)
        {
            var changed = await api.SaveCommsSenderAsync(new SaveCommsSenderRequest
            {
                FromName = FromName, FromAddress = FromAddress, Replies = Replies,
            });
            // Check throws when the server returns no setup. The sender edits are then kept,
            // because the line that clears them never runs.
            Saved = Check(changed);
            (_fromName, _fromAddress, _replies) = (null, null, null);
        }
        if (TextChanged)
        {
            var changed = await api.SaveCommsTextAccountAsync(new SaveCommsTextAccountRequest
            {
                ApiKey = _textKey, ApiSecret = _textSecret, Clear = _textClear,
            });
            // As with the sender, the key, secret and clear tick are cleared only after the server
            // returns a setup.
            Saved = Check(changed);
            (_textKey, _textSecret) = (null, null);
            _textClear = false;
        }
    }

    /// <summary>Adds a domain for the organisation to send from. Returns the server's problem, or null.</summary>
    public async Task<string?> AddDomainAsync(IRaldalioApiClient api, string domain)
    {
        var result = await api.AddCommsDomainAsync(domain);
        return Take(result);
    }

    /// <summary>Asks again whether a domain's records are in place.</summary>
    public async Task<string?> CheckDomainAsync(IRaldalioApiClient api, string domain)
    {
        var result = await api.CheckCommsDomainAsync(domain);
        return Take(result);
    }

    public async Task<string?> RemoveDomainAsync(IRaldalioApiClient api, string domain)
    {
        var result = await api.RemoveCommsDomainAsync(domain);
        return Take(result);
    }

    /// <summary>One line for a domain's status, with the day it was verified when there is one.</summary>
    public static string DomainLine(CommsDomainDto d)
    {
        if (d.Status == CommsDomainStatus.Verified)
            return d.VerifiedAt is { } v
                ? $"Verified {NzStamp.ToStamp(NzClock.FromUtc(v), "d MMM yyyy")}"
                : d.StatusWords;
        return d.StatusWords;
    }

    /// <summary>What the last check of a domain not yet verified found, or null for a verified one.</summary>
    /// <param name="justNow">True when the check has just run.</param>
    public static string? CheckedLine(CommsDomainDto d, bool justNow)
    {
        if (d.Status == CommsDomainStatus.Verified) return null;
        var waiting = d.Status == CommsDomainStatus.Failed
            ? "the email provider did not find the records."
            : "the email provider has not seen the records yet. It keeps looking by itself, so check again later.";
        // When the check has not just run and there is no recorded check, this returns null and no
        // line is shown.
        return justNow
            ? $"Checked just now: {waiting}"
            : d.CheckedAt is { } last ? $"Last checked {NzStamp.ToStamp(NzClock.FromUtc(last), "d MMM yyyy")}: {waiting}" : null;
    }

    /// <summary>Takes the setup the server returned, when there is one, and returns the server's problem.</summary>
    string? Take(CommsSetupResultDto result)
    {
        // With no setup returned, Saved stays as it was and only the problem is passed back.
        if (result.Setup is { } setup) Saved = setup;
        return result.Problem;
    }

    /// <summary>
    /// Turns a missing setup into an exception carrying the server's problem, or a general line
    /// when there is none.
    /// </summary>
    static CommsSetupDto Check(CommsSetupResultDto result) => result.Setup
        ?? throw new InvalidOperationException(result.Problem ?? "How your organisation sends was not saved.");
}

public static class InvitationTicks
{
    /// <summary>What the page says when no app is ticked.</summary>
    public const string NoneLine = "Tick at least one app. An account that can use none cannot open Raldalio anywhere.";

    /// <summary>Where the ticks start, when the page opens: the invitation's own, else the default, else the standard seed.</summary>
    public static AppTicks Start(InvitationStateDto state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // An invitation whose ticks have none on counts as no suggestion. It starts from the
        // default, then from the standard seed.
        return state.Apps is { Any: true } suggested
            ? suggested
            : state.DefaultApps ?? NewStaffSettings.Seed.Apps;
    }

    /// <summary>Whether an app's column is ticked.</summary>
    public static bool On(AppTicks ticks, string app) => app switch
    {
        "Phone" => ticks.Phone,
        "Pc" => ticks.Pc,
        "Web" => ticks.Web,
        "Terminal" => ticks.Terminal,
        _ => false,
    };

    /// <summary>The ticks with one column changed, every other column left as it stood.</summary>
    public static AppTicks With(AppTicks ticks, string app, bool on) => app switch
    {
        "Phone" => ticks with { Phone = on },
        "Pc" => ticks with { Pc = on },
        "Web" => ticks with { Web = on },
        "Terminal" => ticks with { Terminal = on },
        _ => ticks,
    };

    /// <summary>The line about where the invitation's email goes, or null when there is nothing to say.</summary>
    public static string? EmailLine(InvitationStateDto state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // HasEmail with an empty personal email gives null, not the missing-email warning.
        return state.HasEmail
            ? state.PersonalEmail is { Length: > 0 } personal ? $"Goes to {personal}, their personal email." : null
            : "There is no personal email on their record, so the invitation cannot be emailed. Add one to their profile: their account needs an email of their own, never a work one.";
    }
}

public sealed class InvitationWordingDraft
{
    public InvitationWordingDraft(InvitationWordingDto saved)
    {
        Saved = saved;
    }

    public InvitationWordingDto Saved { get; private set; }

    string? _subject;
    string? _email;
    string? _text;

    /// <summary>What is on screen for each box: the edit made, or what the organisation has already.</summary>
    public string Subject => _subject ?? Saved.Subject ?? "Set up your Raldalio account for {organisation}";
    public string Email => _email ?? Saved.Email ?? "Hello {first name},\n\n{sent by} at {organisation} has invited you to set up your Raldalio account.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.\n\n{organisation}";
    public string Text => _text ?? Saved.Text ?? "{organisation} has invited you to set up your Raldalio account. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.";

    public bool Changed => _subject is not null || _email is not null || _text is not null;
    public int Changes => Changed ? 1 : 0;

    /// <summary>Whether what is on screen for the three boxes is Raldalio's own wording.</summary>
    public bool IsStandard => Same(Subject, "Set up your Raldalio account for {organisation}")
                              && Same(Email, "Hello {first name},\n\n{sent by} at {organisation} has invited you to set up your Raldalio account.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.\n\n{organisation}")
                              && Same(Text, "{organisation} has invited you to set up your Raldalio account. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.");

    /// <summary>A mistake Raldalio can see without sending anything.</summary>
    public IReadOnlyList<string> Problems => InvitationWording.Problems(Subject, Email, Text);

    /// <summary>
    /// When the value matches the saved wording, or the standard one when nothing is saved, the
    /// edit resets to null. Changed then stays false.
    /// </summary>
    public void SetSubject(string value) => _subject = Same(value, Saved.Subject ?? "Set up your Raldalio account for {organisation}") ? null : value;
    public void SetEmail(string value) => _email = Same(value, Saved.Email ?? "Hello {first name},\n\n{sent by} at {organisation} has invited you to set up your Raldalio account.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.\n\n{organisation}") ? null : value;
    public void SetText(string value) => _text = Same(value, Saved.Text ?? "{organisation} has invited you to set up your Raldalio account. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.") ? null : value;

    /// <summary>
    /// When the saved wording is already standard, this clears the edits rather than recording new
    /// ones.
    /// </summary>
    public void UseStandard()
    {
        SetSubject("Set up your Raldalio account for {organisation}");
        SetEmail("Hello {first name},\n\n{sent by} at {organisation} has invited you to set up your Raldalio account.\n\n{button}\n\nOr open Raldalio, choose Set up your account, and type this code:\n\n{code}\n\nYou then choose your own sign-in name, email and password. The code works once, until {until}. If you were not expecting this, you can ignore it.\n\n{organisation}");
        SetText("{organisation} has invited you to set up your Raldalio account. Open Raldalio, choose Set up your account, and enter this code:\n{code}\nOr go to {link}. It works once, until {until}.");
    }

    public void Discard() => _subject = _email = _text = null;

    /// <summary>The example words the preview fills an invitation in with, and the preview in its parts: the subject, the
    /// email's HTML and the text.</summary>
    public IReadOnlyDictionary<string, string> Example => InvitationWording.Example(Saved.Organisation, Saved.SentBy, Saved.Link);
    public string PreviewSubject => InvitationWording.Subject(Subject, Example);
    public string PreviewHtml => InvitationWording.EmailHtml(Email, Example);
    public string PreviewText => InvitationWording.Text(Text, Example);

    /// <summary>How a text with the example filled in looks: one message, or a few when it runs long.</summary>
    public string TextCount
    {
        get
        {
            // The length is taken after the example words are filled in, so it can differ from the
            // length of the wording itself.
            var length = PreviewText.Length;
            var messages = InvitationWording.TextMessages(length);
            return $"{length} characters with the example filled in: {(messages == 1 ? "one text" : $"{messages} texts, joined into one message on most phones")}.";
        }
    }

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // Nothing is sent when no box differs from what is saved.
        if (!Changed) return;

        var result = await api.SaveInvitationWordingAsync(new SaveInvitationWordingRequest
        {
            Subject = Subject, Email = Email, Text = Text,
        });
        // A reply without wording throws before Discard, so the edits stay on screen.
        Saved = result.Wording ?? throw new InvalidOperationException(result.Problem ?? "The invitation's wording was not saved.");
        Discard();
    }

    /// <summary>Sends the wording on screen to one real address or number, as it is, with nothing at all saved.</summary>
    public Task<CommsTestResultDto> TestAsync(IRaldalioApiClient api, string channel)
        => api.TestInvitationWordingAsync(new TestInvitationWordingRequest { Channel = channel, Subject = Subject, Email = Email, Text = Text });

    /// <summary>
    /// Surrounding whitespace and line-ending style are ignored. Text with CRLF from a text box
    /// matches saved text with LF.
    /// </summary>
    static bool Same(string a, string b) => a.Trim().ReplaceLineEndings("\n") == b.Trim().ReplaceLineEndings("\n");
}

/// <summary>The annual leave settings being edited, and the day the change starts from.</summary>
public sealed class LeaveSettingsDraft
{
    public LeaveSettingsDraft(ApptLeaveSettingsDto saved)
    {
        Saved = saved;
    }

    public ApptLeaveSettingsDto Saved { get; private set; }

    // The choices for how much of the leave still building up is kept back, in half weeks.
    public static IReadOnlyList<(int Half, string Words)> KeepBackChoices { get; } =
        [.. Enumerable.Range(AnnualLeaveSettingRules.SettingRanges["AnnualLeaveKeepBackHalfWeeks"].Item1, AnnualLeaveSettingRules.SettingRanges["AnnualLeaveKeepBackHalfWeeks"].Item2 + 1)
            .Select(h => (h, AnnualLeaveSettingRules.WeeksWords(h / 2.0)))];
    public static readonly string KeepBackKey = "AnnualLeaveKeepBackHalfWeeks", HoldKey = "AnnualLeaveAnniversaryHold";

    public int KeepBack => _keepBack ?? Saved.KeepBackHalfWeeks;
    public bool Hold => _hold ?? Saved.AnniversaryHold;
    /// <summary>
    /// This compares against the seed defaults, not the saved value.
    /// </summary>
    public bool KeepBackOffSeed => KeepBack != RosterSettings.Defaults.AnnualLeaveKeepBackHalfWeeks;
    public bool HoldOffSeed => Hold != RosterSettings.Defaults.AnnualLeaveAnniversaryHold;

    int? _keepBack;
    bool? _hold;
    public void SetKeepBack(int halfWeeks) => _keepBack = halfWeeks == Saved.KeepBackHalfWeeks ? null : halfWeeks;
    public void SetHold(bool hold) => _hold = hold == Saved.AnniversaryHold ? null : hold;
    public bool KeepBackChanged => _keepBack is not null;
    public bool HoldChanged => _hold is not null;
    public int Changes => (KeepBackChanged ? 1 : 0) + (HoldChanged ? 1 : 0);
    public bool FromChosen => _from is not null;

    /// <summary>The earliest day a change can start from, as the server gives it.</summary>
    public DateTime Earliest => Saved.EarliestFrom.Date;
    /// <summary>
    /// With no day chosen, the change starts on the earliest day.
    /// </summary>
    public DateTime From => _from ?? Earliest;
    DateTime? _from;

    /// <summary>Null, or the earliest day, starts the change on the earliest day.</summary>
    public void SetFrom(DateTime? day) => _from = day is { } d && d.Date != Earliest ? d.Date : null;

    public string FromCaption => "Leave asked for and pay runs from this day on follow the change; a pay run already "
                                 + $"started keeps the setting it began under. The earliest is {Day(Earliest)}"
                                 + (Earliest > Saved.On.Date ? ", because payroll has closed the days before it." : " (today).");

    public void Discard()
    {
        _keepBack = null;
        _hold = null;
        _from = null;
    }

    /// <summary>
    /// A null keep-back or hold means unchanged. From is always sent, and it defaults to the
    /// earliest day.
    /// </summary>
    public ApptLeaveSettingsRequest Request() => new()
    {
        From = From, KeepBackHalfWeeks = _keepBack, AnniversaryHold = _hold,
    };

    // What was changed here goes to the server.
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        var result = await api.UpdateLeaveSettingsAsync(Request());
        // A problem throws before Discard, so the edits stay.
        if (result.Problem is { } problem) throw new InvalidOperationException(problem);

        // When the server's answer is not for the same day as the page, the settings are read again.
        Saved = result.Settings is { } returned && returned.On.Date == Saved.On.Date
            ? returned
            : await api.GetLeaveSettingsAsync();
        Discard();
    }
    public string KeepBackCaption => KeepBack == 0
        ? "Nothing is kept back: staff can use all of the leave still building up, as well as their entitled leave."
        : $"Staff can use their entitled leave, and the leave still building up down to {AnnualLeaveSettingRules.WeeksWords(KeepBack / 2.0)} left.";

    public string HoldCaption => Hold ? "Yes: in the pay period that holds a work anniversary, none of the leave still building up can be used, "
                                        + "as it moves to entitled leave then."
        : "No: the anniversary fortnight is like any other.";

    public string Example
    {
        get
        {
            // Half weeks become weeks, so a KeepBack of 3 gives 1.5 weeks held.
            var held = KeepBack / 2.0;
            // Fixed figures of 1.5 weeks entitled and 3.2 building up, so the example changes only
            // with the keep-back.
            var (usable, building, kept) = AnnualLeaveSettingRules.Example(1.5, 3.2, held);
            return $"Someone with {AnnualLeaveSettingRules.WeeksWords(1.5)} entitled and {AnnualLeaveSettingRules.WeeksWords(3.2)} building up "
                   + $"can use {AnnualLeaveSettingRules.WeeksWords(usable)}: all {AnnualLeaveSettingRules.WeeksWords(1.5)} entitled, "
                   + $"and {AnnualLeaveSettingRules.WeeksWords(building)} of what is building up, with {AnnualLeaveSettingRules.WeeksWords(kept)} kept back.";
        }
    }

    /// <summary>One line for a change already logged to start on a later day.</summary>
    public static string UpcomingLine(ApptSettingChangeDto c)
    {
        var words = c.Before is { } before ? $"{Words(c.Key, before)} to {Words(c.Key, c.Value)}" : Words(c.Key, c.Value);
        return $"From {Day(c.From)} · {AnnualLeaveSettingRules.Label(c.Key)}: {words}";
    }

    /// <summary>
    /// For the hold key, 0 reads "No" and any other value "Yes". Every other key is in half weeks,
    /// so 5 reads as 2.5 weeks.
    /// </summary>
    public static string Words(string key, int value) =>
        key == HoldKey ? value == 0 ? "No" : "Yes" : AnnualLeaveSettingRules.WeeksWords(value / 2.0);

    public const string Title = "Annual leave", Sub =
        "How much annual leave staff can use: all of the leave they are entitled to, and the leave still building up less what "
        + "is kept back. The leave form, its approval and the pay run all follow this. Each change starts on the date you choose.";

    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    // The invariant culture, so a host set to another calendar is unaffected.
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
