using EvtaRel.UI.Manager;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The threads slideout the shell's threads button toggles, where a thread is read and answered
/// without leaving the page. It stands alone: opening it closes the start drawer, the bell and
/// the reminders.
/// </summary>
public sealed class MailReplyPanel(MailStartPanel start, NotificationFeed? feed = null, ReminderList? reminders = null)
{
    public bool IsOpen { get; private set; }

    /// <summary>The thread open in the slideout; null shows the list.</summary>
    public int? ThreadId { get; private set; }

    public event Action? Changed;

    /// <summary>Takes the handlers off the session's events; the scope owner calls it.</summary>
    public Action? Unhook { get; set; }

    public void Toggle()
    {
        if (IsOpen) Close();
        else Open(null);
    }

    public void Open(int? threadId)
    {
        start.Close();
        feed?.SetPanel(false);
        reminders?.SetPanel(false);
        IsOpen = true;
        ThreadId = threadId;
        Changed?.Invoke();
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        ThreadId = null;
        Changed?.Invoke();
    }

    public void Clear() => Close();

    /// <summary>A thread's route, while the slideout is open, opens there instead of on the mail
    /// page. False for anything else, which goes by the ordinary route.</summary>
    public bool TryOpenInPlace(string route)
    {
        if (!IsOpen) return false;
        var path = route.Split('?', '#')[0].Trim('/');
        if (!path.StartsWith("mail/", StringComparison.OrdinalIgnoreCase)
            || !int.TryParse(path["mail/".Length..], out var id)) return false;
        Open(id);
        return true;
    }
}
