using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;

namespace EvtaRel.UI.Forms.Surveys;

/// <summary>
/// What is waiting to be filled in, and the one of those that is showing.
/// </summary>
public sealed class SurveyInvites
{
    private DateTime _readAt = DateTime.MinValue;
    private int? _asked;
    private readonly HashSet<int> _shown = new();

    public IReadOnlyList<SurveyInviteDto> Items { get; private set; } = Array.Empty<SurveyInviteDto>();

    /// <summary>The one on screen, or null.</summary>
    public SurveyInviteDto? Showing { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Resets everything, including the freshness time, so the next LoadAsync always reads from the
    /// server.
    /// </summary>
    public void Clear()
    {
        Items = Array.Empty<SurveyInviteDto>();
        Showing = null;
        _asked = null;
        _shown.Clear();
        _readAt = DateTime.MinValue;
        Changed?.Invoke();
    }

    /// <summary>
    /// The ones that still want filling in. Cheap to call, because it is
    /// on every route change.
    /// </summary>
    public async Task LoadAsync(IRaldalioApiClient api, bool force = false)
    {
        // Within five minutes of the last successful read, an unforced call does nothing; a failed
        // read leaves _readAt alone, so the next call tries again.
        if (!force && DateTime.UtcNow - _readAt < Fresh) return;
        try
        {
            Items = await api.GetMySurveysAsync();
            _readAt = DateTime.UtcNow;
        }
        catch (Exception)
        {
            // A failure here opens nothing, which is exactly right: a
            // reading that did not arrive is not one that wants answering.
            Items = Array.Empty<SurveyInviteDto>();
        }
        Pick();
        Changed?.Invoke();
    }

    /// <summary>Opens a named one, because the list page asked.</summary>
    public async Task OpenAsync(IRaldalioApiClient api, int sendId)
    {
        _asked = sendId;
        // Forces a reload only when the asked-for send is not in the current list, for example one
        // that arrived after the last read.
        if (Items.All(i => i.SendId != sendId)) await LoadAsync(api, force: true);
        Pick();
        Changed?.Invoke();
    }

    /// <summary>
    /// It has been left. Held back for the rest of this session either
    /// way, so that walking away is heard and not nagged; if it was
    /// answered it goes from the list.
    /// </summary>
    public void Close(int sendId, bool answered)
    {
        // Remembered even when not answered, so Pick never pops it again on its own; asking for it
        // by id still shows it.
        _shown.Add(sendId);
        if (_asked == sendId) _asked = null;
        if (answered) Items = Items.Where(i => i.SendId != sendId).ToList();
        Pick();
        Changed?.Invoke();
    }

    private void Pick()
    {
        // An explicitly asked send wins; otherwise the first one marked Pops that has not been
        // closed this session.
        Showing = Items.FirstOrDefault(i => i.SendId == _asked)
            ?? Items.FirstOrDefault(i => i.Pops && !_shown.Contains(i.SendId));
    }

    private static readonly TimeSpan Fresh = TimeSpan.FromMinutes(5);
}
