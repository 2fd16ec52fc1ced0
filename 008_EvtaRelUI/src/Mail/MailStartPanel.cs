using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.DTOs.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The start of a thread, opened where you are: whether the drawer is open, the records on the
/// page when it opened (what the new thread may be about), and who hears of a thread started
/// from it. One per circuit.
/// </summary>
public sealed class MailStartPanel(OpenRecords? records)
{
    private readonly List<Func<MailSentDto, Task>> _hearers = [];

    public bool IsOpen { get; private set; }

    /// <summary>Goes up with every open, so the drawer starts over on each one.</summary>
    public int Opening { get; private set; }

    /// <summary>The records open when the drawer was opened.</summary>
    public IReadOnlyList<OpenRecord> OnPage { get; private set; } = [];

    public event Action? Changed;

    /// <summary>Takes the handlers off the session's events; the scope owner calls it.</summary>
    public Action? Unhook { get; set; }

    public void Open()
    {
        OnPage = records?.Now() ?? [];
        Opening++;
        IsOpen = true;
        Changed?.Invoke();
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        Changed?.Invoke();
    }

    /// <summary>Sign-out: closed, and nothing of the page kept.</summary>
    public void Clear()
    {
        OnPage = [];
        Close();
    }

    /// <summary>A page that shows threads (the mail centre) hears of a thread started here, while
    /// the returned handle is held.</summary>
    public IDisposable Hear(Func<MailSentDto, Task> hearer)
    {
        _hearers.Add(hearer);
        return new Hearing(() => _hearers.Remove(hearer));
    }

    /// <summary>A thread went out: handed to whoever hears, and the drawer closes. False when
    /// nobody hears, so the drawer keeps it.</summary>
    public async Task<bool> StartedAsync(MailSentDto sent)
    {
        if (_hearers.Count == 0) return false;
        foreach (var hearer in _hearers.ToList()) await hearer(sent);
        Close();
        return true;
    }

    private sealed class Hearing(Action stop) : IDisposable
    {
        public void Dispose() => stop();
    }
}
