using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Employee form answers a worker has typed but has not sent yet, kept until a signal is back.
///
/// A held set is every answer as the worker left it, what each question held when the form was
/// opened, and when it was typed. Resending it is the Save request again, made once the network
/// returned.
/// </summary>
public sealed record HeldFormDraft(
    Dictionary<string, FormValue> Answers,
    Dictionary<string, FormValue> Loaded,
    DateTime TypedAtUtc);

/// <summary>
/// Holds what a worker typed into employee form answers while the connection is down, and sends
/// it when the connection comes back.
/// </summary>
/// <remarks>
/// <para>
/// The answers are handed in with what each question held when the worker opened the form, so
/// what is sent is the request the screen itself builds. Secret answers are never held.
/// </para>
/// <para>
/// Held sets are sent when the connection turns online again after being broken or offline,
/// one sweep at a time, and only those of the signed in tenant.
/// </para>
/// </remarks>
public sealed class HeldFormAnswers : IDisposable
{
    private readonly IDraftStore _drafts;
    private readonly IRaldalioApiClient _api;
    private readonly ISessionStorage _session;
    private readonly IConnectionState? _connection;
    private readonly ILogger<HeldFormAnswers>? _logger;
    private readonly Func<bool>? _paused;

    // one send sweep at a time: a second signal coming back must not read the same held set and
    // send it a second time behind the first
    private readonly SemaphoreSlim _one = new(1, 1);
    private ConnectionStatus? _last;

    public HeldFormAnswers(
        IDraftStore drafts, IRaldalioApiClient api, ISessionStorage session,
        IConnectionState? connection = null, ILogger<HeldFormAnswers>? logger = null,
        Func<bool>? paused = null)
    {
        _drafts = drafts;
        _api = api;
        _session = session;
        _connection = connection;
        _logger = logger;
        // what stops everything while it is up, a send of a held set included
        _paused = paused;
        // Without a connection state there is no signal to react to, so held sets are only sent
        // when SendAllAsync is called directly.
        if (_connection is null) return;
        // The status at start is the baseline, so the first change can tell whether it came back
        // from Broken or Offline.
        _last = _connection.Status;
        _connection.Changed += OnConnectionChanged;
    }

    // What stops holding, reading, letting go and sending while it is up. A check that throws
    // counts as paused, so a check that cannot be read stops the work at once.
    private bool Paused
    {
        get { try { return _paused?.Invoke() ?? false; } catch (Exception) { return true; } }
    }

    public DraftScope ScopeOf(int formId) =>
        DraftScope.ForFormAnswers(_session.TenantId, formId);

    /// <summary>
    /// Holds what has been typed into a form since it was opened. Holds nothing, and lets go of
    /// any hold, when the answers are all they were loaded as.
    /// </summary>
    public void Hold(int formId, FormDefinitionBody body,
        IReadOnlyDictionary<string, FormValue> answers, IReadOnlyDictionary<string, FormValue> loaded,
        string? summary)
    {
        if (Paused) return;
        try
        {
            // A secret is never held. What is named a secret is the same set the server
            // withholds from SaveFormAnswers, so what is held is what is sent.
            var a = WithoutSecrets(body, answers);
            var l = WithoutSecrets(body, loaded);
            // Typing back to what was loaded clears an older hold too, so a stale set is not sent
            // later.
            if (!Differs(a, l)) { Release(formId); return; }
            // Both sides are stored without secrets, so the Loaded sent later matches the Answers
            // it is compared against.
            _drafts.Save(ScopeOf(formId), new HeldFormDraft(a, l, DateTime.UtcNow), summary);
        }
        catch (Exception ex) { _logger?.LogWarning(ex, "Could not hold the answers of form {Form}", formId); }
    }

    /// <summary>Lets go of a form's hold.</summary>
    public void Release(int formId)
    {
        if (Paused) return;
        try { _drafts.Clear(ScopeOf(formId)); }
        catch (Exception ex) { _logger?.LogWarning(ex, "Could not let go of the held answers of form {Form}", formId); }
    }

    /// <summary>Whether there is a set of employee answers held for a form.</summary>
    /// <remarks>
    /// While paused, or when the hold cannot be read, it is read as no hold at all.
    /// </remarks>
    public HeldFormDraft? Held(int formId)
    {
        if (Paused) return null;
        try { return _drafts.Load<HeldFormDraft>(ScopeOf(formId)); }
        catch (Exception) { return null; }
    }

    /// <summary>Lets go of a hold only if nothing has been typed since it was sent.</summary>
    public void ReleaseIfSame(int formId, HeldFormDraft sent)
    {
        // Reading again after the send catches a hold written while the request was in flight; its
        // later TypedAtUtc keeps it held.
        var now = Held(formId);
        if (now is not null && now.TypedAtUtc == sent.TypedAtUtc) Release(formId);
    }

    /// <summary>
    /// Sends the held answers, and lets go of the hold when the server saves them.
    /// </summary>
    /// <remarks>
    /// A failure to reach the server is what this exists for, so it says Not Reached and
    /// lets go of nothing. A refusal, or a client error other than 401, 408 and 429, says
    /// Refused and lets go of nothing either. The hold then stays until the worker sends it
    /// again or lets go of it.
    /// </remarks>
    public async Task<(HeldSend Result, string? Message)> SendAsync(int formId)
    {
        var held = Held(formId);
        if (held is null) return (HeldSend.None, null);
        try
        {
            // Copies are passed so the request never shares a dictionary with the held record.
            var result = await _api.SaveFormAnswersAsync(formId, new SaveFormAnswersRequest(
                new Dictionary<string, FormValue>(held.Answers),
                null,
                false,
                Loaded: new Dictionary<string, FormValue>(held.Loaded)));
            if (!result.Ok) return (HeldSend.Refused, result.Message);
            // Only a set unchanged since it was read is let go, so answers typed during the send
            // stay held for the next sweep.
            ReleaseIfSame(formId, held);
            _logger?.LogInformation("Saved the held answers of form {Form}", formId);
            return (HeldSend.Saved, result.Message);
        }
        catch (ApiException ex) when ((int)ex.StatusCode is >= 400 and < 500
            and not 401
            and not 408
            and not 429)
        {
            // 401, 408 and 429 drop to the next catch and count as Not Reached, so a later sweep
            // tries again instead of treating them as a refusal.
            return (HeldSend.Refused, ex.Message);
        }
        catch (Exception) { return (HeldSend.NotReached, null); }
    }

    /// <summary>Sends every hold of employee answers for the signed in tenant.</summary>
    /// <remarks>
    /// Stops at once when a send is not reached, since the server is still away and every
    /// send after it would fail the same way. A refused hold is kept and the sweep goes on.
    /// Returns the number the server said was saved.
    /// </remarks>
    public async Task<int> SendAllAsync()
    {
        // Without a signed in user and tenant there is no prefix to pick holds by, so nothing is
        // sent.
        if (Paused || _session.UserAccountId is null || _session.TenantId is null) return 0;
        // A zero wait returns at once when a sweep is already running; the caller gets 0 rather
        // than queuing a second sweep.
        if (!await _one.WaitAsync(0)) return 0;
        var saved = 0;
        try
        {
            // Only holds of the signed in tenant.
            var prefix = $"{_session.TenantId:N}:";
            foreach (var scope in _drafts.ScopesOf("FormAnswers"))
            {
                if (!scope.ScopeKey.StartsWith(prefix, StringComparison.Ordinal)) continue;
                if (scope.FormId is not { } formId) continue;
                var (result, _) = await SendAsync(formId);
                if (result == HeldSend.Saved) saved++;
                // Refused holds do not stop the sweep; only an unreachable server ends it, and the
                // holds after it wait for the next return.
                if (result == HeldSend.NotReached) break;
            }
        }
        catch (Exception ex) { _logger?.LogWarning(ex, "Sending held form answers stopped"); }
        finally { _one.Release(); }
        return saved;
    }

    private void OnConnectionChanged()
    {
        var now = _connection!.Status;
        var before = _last;
        // The status is recorded before any send, so a later change compares against this one even
        // while a sweep runs.
        _last = now;
        // Only a move into Online from NotConnected starts a sweep; any other move to Online,
        // or a repeated Online, sends nothing.
        if (now == ConnectionStatus.Online
            && before is ConnectionStatus.NotConnected)
            _ = SendAllAsync();
    }

    /// <summary>
    /// Whether two sets of answers are not the same for every question either holds. A
    /// question one side leaves empty is the same as a question the other side does not
    /// hold at all.
    /// </summary>
    public static bool Differs(IReadOnlyDictionary<string, FormValue> a, IReadOnlyDictionary<string, FormValue> b) =>
        a.Keys.Union(b.Keys).Any(k =>
        {
            // An empty value counts as absent, so a key holding an empty value on one side and
            // missing on the other is not a difference.
            var x = a.GetValueOrDefault(k) is { IsEmpty: false } v ? v : null;
            var y = b.GetValueOrDefault(k) is { IsEmpty: false } w ? w : null;
            return !FormAnswerChanges.Same(x, y);
        });

    /// <summary>
    /// The answers without those of fields marked as a secret, or holding a sub field marked as one.
    /// </summary>
    /// <remarks>
    /// The same set the server withholds from SaveFormAnswersRequest.
    /// </remarks>
    public static Dictionary<string, FormValue> WithoutSecrets(
        FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        // A group holding any secret sub field is withheld whole, not just the secret part.
        var secret = body.AllFields()
            .Where(f => FormRules.IsSecret(f) || f.Sub.Any(FormRules.IsSecret))
            .Select(f => f.Key).ToHashSet();
        // A key with no matching field in the body is kept.
        return answers.Where(a => !secret.Contains(a.Key))
            .ToDictionary(a => a.Key, a => a.Value);
    }

    public void Dispose()
    {
        if (_connection is not null) _connection.Changed -= OnConnectionChanged;
    }
}
