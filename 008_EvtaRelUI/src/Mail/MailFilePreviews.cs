using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The pictures of the loaded conversation, read once each and kept.
/// </summary>
public sealed class MailFilePreviews
{
    private readonly Func<int, Task<MailFileContentDto>> _read;
    /// <summary>
    /// Most pictures read at the same time; Read stops starting new ones while this many are in
    /// flight.
    /// </summary>
    public const int AtOnce = 4;
    /// <summary>
    /// Most pictures a conversation keeps, counted from its newest.
    /// </summary>
    public const int MostKept = 20;
    private readonly Lock _gate = new();
    private readonly Dictionary<int, string> _kept = [];
    private readonly HashSet<int> _reading = [];
    private readonly HashSet<int> _none = [];
    private List<int> _wanted = [];
    /// <summary>
    /// Bumped by Clear, so a reading started before it can tell its result no longer belongs to
    /// what is shown.
    /// </summary>
    private int _shown;

    public MailFilePreviews(Func<int, Task<MailFileContentDto>> read)
    {
        _read = read;
    }

    public event Action? Changed;

    /// <summary>
    /// A picture's src — a data: URI once its bytes are kept, null until then.
    /// </summary>
    public string? Of(int fileId)
    {
        using (_gate.EnterScope()) return _kept.GetValueOrDefault(fileId);
    }

    /// <summary>
    /// Every new picture in the conversation being shown now, so the previews can start
    /// at once — not each picture when its row renders, which is when the network wait shows.
    /// A reading that finishes after a switch has come and gone is dropped.
    /// </summary>
    public void Show(IEnumerable<int> pictureIds)
    {
        // The newest first: a conversation can hold far more pictures than are kept.
        using (_gate.EnterScope())
        {
            // Distinct keeps each id's first place, and Reverse then puts the last ids first, so
            // with ids given oldest first the newest are kept.
            _wanted = pictureIds.Distinct().Reverse().Take(MostKept).ToList();
            // Pictures no longer wanted are let go, which keeps the store at no more than
            // MostKept.
            foreach (var id in _kept.Keys.Where(id => !_wanted.Contains(id)).ToList()) _kept.Remove(id);
            // Failed ids stay remembered only while still wanted, so a failed picture is not
            // retried.
            _none.IntersectWith(_wanted);
        }
        Read();
    }

    public void Clear()
    {
        using (_gate.EnterScope())
        {
            // Readings still in flight carry the old number and drop their result when they
            // finish.
            _shown++;
            _kept.Clear();
            _reading.Clear();
            _none.Clear();
            _wanted = [];
        }
    }

    private void Read()
    {
        while (true)
        {
            int fileId;
            int shown;
            using (_gate.EnterScope())
            {
                // Nothing starts while AtOnce readings run; each finishing reading calls Read
                // again to fill its slot.
                if (_reading.Count >= AtOnce) return;
                fileId = _wanted.FirstOrDefault(
                    id => !_kept.ContainsKey(id) && !_reading.Contains(id) && !_none.Contains(id),
                    -1);
                // -1 means every wanted picture is kept, being read or known to fail.
                if (fileId < 0) return;
                _reading.Add(fileId);
                shown = _shown;
            }
            // Not awaited: ReadAsync catches its own failures, and the loop goes on to start the
            // next one.
            _ = ReadAsync(fileId, shown);
        }
    }

    private async Task ReadAsync(int fileId, int shown)
    {
        string? address = null;
        try
        {
            // The kind comes from the API, not this machine's list of suffixes: it is
            // here that a data: URI is built, and only a picture may become one.
            var file = await _read(fileId);
            if (file is { Bytes.Length: > 0, ContentType: "image/jpeg" or "image/png" })
            {
                address = $"data:{file.ContentType};base64,{Convert.ToBase64String(file.Bytes)}";
            }
        }
        // A picture that cannot be read is shown without a preview.
        catch (Exception) { }

        using (_gate.EnterScope())
        {
            // Stale result after Clear; Clear already emptied _reading.
            if (shown != _shown) return;
            _reading.Remove(fileId);
            // Empty, non-picture and failed reads all land here and are never asked for again.
            if (address == null) _none.Add(fileId);
            else if (_wanted.Contains(fileId)) _kept[fileId] = address;
        }
        // Raised outside the lock so a handler may call Of without waiting on it.
        Changed?.Invoke();
        // The slot this reading held is free now.
        Read();
    }
}
