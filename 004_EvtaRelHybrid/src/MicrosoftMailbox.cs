using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;

namespace EvtaRel.Hybrid;

/// <summary>The browser reaches Microsoft by JS module (<c>microsoftMailbox.ts</c>); the desktop reaches
///  it by MSAL (ADR 0052) – the same consent screen, the same tokens, no WebView2 sign-in state to share.
///  The token cache is its own DPAPI-protected file per account, not the session's (ADR 0151, 0166).
///  <para>Only the signed-in account's mailbox is here; the session is per user on the desktop, so
///  linking is about that once. Unlinking removes the accounts from the cache and deletes both the
///  link's file and the cache's (ADR 0168, 0181).</para></summary>
public sealed class MicrosoftMailbox(MicrosoftMailOptions options, ISessionStorage session, ILogger<MicrosoftMailbox> logger) : IMicrosoftMailbox
{
  /// <summary>
  /// Both the interactive sign-in and every silent renewal ask for this same list, so a scope added
  /// here is requested on the next link and on every token after it.
  /// </summary>
  public static readonly string[] Scopes =
  [
    "https://graph.microsoft.com/Mail.Send",
    // MSAL adds the offline_access, openid and profile it acquires by itself (ADR 0152, 0161).
    "https://graph.microsoft.com/User.Read",
  ];

  /// <summary>
  /// Bounds the whole interactive sign-in, including the time the user spends in the browser.
  /// </summary>
  private static readonly TimeSpan SignInWait = TimeSpan.FromMinutes(5);

  private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

  /// <summary>
  /// Guards the link file and the cache file together. MSAL's cache callbacks take it too, so a
  /// read never sees a half-written file from a write in this process.
  /// </summary>
  private readonly Lock _fileGate = new();

  /// <summary>
  /// Lets only one link or unlink run at a time; both of them touch the same MSAL instance and the
  /// same files.
  /// </summary>
  private readonly SemaphoreSlim _gate = new(1, 1);

  /// <summary>
  /// Holds one client, for the user in _appFor. A different user causes a rebuild, which binds the
  /// cache to that user's file.
  /// </summary>
  private IPublicClientApplication? _app;
  private Guid? _appFor;
  private Guid? _linkFor;
  private MailboxLink _link = MailboxLink.None;

  public bool Available => true;

  public event Action? Changed;

  /// <summary>Cached for the session: the UI reads it on every render, and rereading a file there is not
  ///  free (ADR 0181).</summary>
  public MailboxLink Link
  {
    get
    {
      // With nobody signed in, nothing is read and nothing is cached.
      if (session.UserAccountId is not { } user) return MailboxLink.None;
      if (_linkFor != user)
      {
        // The file is read only when the user changes or _linkFor was cleared. Every other call
        // returns the cached value.
        _link = Shape(Read(user));
        _linkFor = user;
      }
      return _link;
    }
  }

  public async Task RefreshAsync()
  {
    if (session.UserAccountId is not { } user) return;
    // Re-read the file: another process moves the link between two opens of the shell (ADR 0181).
    _linkFor = null;
    // With no link on disk there is nothing to renew, so Microsoft is not contacted.
    if (Link.State is MailboxState.None) return;
    // A lost token is already recorded as Expired inside SendTokenAsync. Only "could not reach
    // Microsoft" reaches this catch, and it leaves the state as it was.
    try { await SendTokenAsync(); }
    catch (InvalidOperationException ex) { logger.LogInformation(ex, "Could not reach Microsoft to check the linked mailbox for {User}", user); }
  }

  /// <returns>null on success, otherwise a message for the user.</returns>
  public async Task<string?> LinkAsync(CancellationToken cancellationToken = default)
  {
    if (session.UserAccountId is not { } user) return "Sign in to Raldalio first.";

    // One sign-in at a time: a second tab linking concurrently would open a second, competing
    // localhost listener.
    await _gate.WaitAsync(cancellationToken);
    try
    {
      IPublicClientApplication app = App(user);

      // The browser has five minutes and then it gives up; a sign-in nobody answers must not hold
      // the next one, or end the shell (ADR 0137, 0181).
      using CancellationTokenSource wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      // When this deadline passes, ExecuteAsync throws OperationCanceledException. A cancel from
      // the caller surfaces the same way and gets the same "took too long" message.
      wait.CancelAfter(SignInWait);

      const string SuccessBody = "You can close this tab and go back to Raldalio.";
      AuthenticationResult result = await app
        .AcquireTokenInteractive(Scopes)
        .WithPrompt(Prompt.SelectAccount)
        .WithUseEmbeddedWebView(false)
        .WithSystemWebViewOptions(new SystemWebViewOptions
        {
          HtmlMessageSuccess = Page("Outlook is linked to Raldalio", SuccessBody),
          HtmlMessageError = Page("Outlook was not linked", "Go back to Raldalio to see why, and try again."),
        })
        .ExecuteAsync(wait.Token);

      // One account is linked at a time: signing in again for another replaces it rather than
      // finding (and using) the first one (ADR 0181).
      foreach (IAccount other in await app.GetAccountsAsync())
        if (other.HomeAccountId.Identifier != result.Account.HomeAccountId.Identifier)
          await app.RemoveAsync(other);

      // The home account id is kept so that SendTokenAsync asks MSAL for this account and not the
      // first one in the cache. ExpiredAt starts as null, which means linked.
      Write(user, new StoredLink(result.Account.Username, result.Account.HomeAccountId.Identifier, NzClock.Now, null));
      Set(user, MailboxState.Linked);
      return null;
    }
    catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
    {
      return "Signing in was cancelled, so nothing was linked.";
    }
    catch (OperationCanceledException)
    {
      return "Signing in took too long, so nothing was linked. Try again.";
    }
    catch (MsalServiceException ex) when (ex.Message.Contains("AADSTS65001", StringComparison.Ordinal)
                                           || ex.Message.Contains("AADSTS90094", StringComparison.Ordinal)
                                           || ex.ErrorCode == "consent_required")
    {
      // This catch must stay before the general MsalException catch below, or the consent message
      // would never be shown.
      return "Your organisation's Microsoft 365 needs its administrator to allow Raldalio to send email for you. Ask your IT administrator to approve Raldalio, then link again.";
    }
    catch (MsalException ex)
    {
      logger.LogWarning(ex, "Linking a Microsoft mailbox failed for {User}", user);
      return "Microsoft did not link the account. Try again, and ask your IT administrator if it keeps happening.";
    }
    finally
    {
      _gate.Release();
    }
  }

  public async Task UnlinkAsync()
  {
    if (session.UserAccountId is not { } user) return;

    await _gate.WaitAsync();
    try
    {
      IPublicClientApplication app = App(user);
      // Removing every account empties the token cache; the link's file and the cache's file then
      // go as well (ADR 0166, 0168, 0181).
      foreach (IAccount account in await app.GetAccountsAsync())
        await app.RemoveAsync(account);
      lock (_fileGate)
      {
        // File.Delete does nothing for a file that is absent, so unlinking twice is harmless.
        File.Delete(LinkPath(user));
        File.Delete(CachePath(user));
      }
      // The cache is set directly to None for this user, so the next read of Link does not go back
      // to the deleted file.
      _link = MailboxLink.None;
      _linkFor = user;
      Changed?.Invoke();
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or MsalException)
    {
      logger.LogWarning(ex, "Unlinking the Microsoft mailbox failed for {User}", user);
    }
    finally
    {
      _gate.Release();
    }
  }

  /// <summary>Goes through MSAL so that an expiring token is renewed rather than handed over and then
  ///  refused by Mail.Send (ADR 0151).</summary>
  /// <exception cref="InvalidOperationException">Microsoft could not be reached, so the mail side of a
  ///  send goes without (ADR 0161).</exception>
  public async Task<string?> SendTokenAsync(CancellationToken cancellationToken = default)
  {
    if (session.UserAccountId is not { } user) return null;
    // With no link file there is no token to give, and MSAL is not touched.
    if (Read(user) is not { } stored) return null;

    IPublicClientApplication app = App(user);
    // The link is the account that was signed in through, not whichever MSAL would pick: with
    // more than one account in the cache a plain AcquireTokenSilent takes the first, which need
    // not be this one (ADR 0181).
    IAccount? account = await app.GetAccountAsync(stored.HomeAccountId)
                        // A cache written before the home account was kept: grant the first
                        // account silently, so that a link already made keeps working.
                        ?? (await app.GetAccountsAsync()).FirstOrDefault();
    // The link exists but the cache holds no account, for example because the cache could not be
    // read. Only signing in again can restore it.
    if (account is null)
    {
      MarkExpired(user, stored);
      return null;
    }
    try
    {
      AuthenticationResult result = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync(cancellationToken);
      // The file is written only when the link was marked expired, so a healthy send does not
      // rewrite it every time.
      if (stored.ExpiredAt is not null) Write(user, stored with { ExpiredAt = null });
      Set(user, MailboxState.Linked);
      return result.AccessToken;
    }
    catch (MsalUiRequiredException)
    {
      // The token cannot be renewed without a person (ADR 0151).
      MarkExpired(user, stored);
      return null;
    }
    // A service that is down is not a sign-out (ADR 0161).
    catch (MsalServiceException ex) when (ex.StatusCode is >= 500 or 0)
    {
      // A status of 0 means no HTTP response arrived; 5xx is Microsoft's own failure. Neither is
      // treated as a lost link.
      throw new InvalidOperationException("Microsoft could not be reached. Check the connection and try again.", ex);
    }
    catch (MsalClientException ex) when (ex.ErrorCode is "request_timeout" or "network_not_available")
    {
      throw new InvalidOperationException("Microsoft could not be reached. Check the connection and try again.", ex);
    }
    catch (HttpRequestException ex)
    {
      throw new InvalidOperationException("Microsoft could not be reached. Check the connection and try again.", ex);
    }
  }

  private string Folder => Path.Combine(LocalDataFolder.Root, "mail");

  private string CachePath(Guid user) => Path.Combine(Folder, $"{user:N}.msal");

  private string LinkPath(Guid user) => Path.Combine(Folder, $"{user:N}.json");

  /// <summary>Binds the token cache to the account as well as encrypting it for the Windows user: a cache
  ///  copied from another account's file in the same folder cannot be read here (ADR 0152, 0166).</summary>
  private static byte[] Entropy(Guid user) => Encoding.UTF8.GetBytes("raldalio-mailbox:" + user.ToString("N"));

  /// <summary>One instance per account: MSAL's disk cache is bound when the app is built and is not
  ///  switched over to another file (ADR 0051, 0166).</summary>
  private IPublicClientApplication App(Guid user)
  {
    // Reused for the same user, so the cache callbacks are registered only once per client.
    if (_app is not null && _appFor == user) return _app;

    IPublicClientApplication app = PublicClientApplicationBuilder
        .Create(options.ClientId)
        .WithAuthority(options.Authority, true)
        .WithRedirectUri("http://localhost")
        .WithClientName("Raldalio")
        .Build();

    string path = CachePath(user);

    // The file is read on every cache access, so a token written by another process is picked up.
    app.UserTokenCache.SetBeforeAccess(args =>
    {
      lock (_fileGate)
      {
        try
        {
          // A missing or unreadable file leaves the cache empty. The silent call then finds no
          // account, and the link is marked expired.
          if (File.Exists(path))
            args.TokenCache.DeserializeMsalV3(ProtectedData.Unprotect(
              File.ReadAllBytes(path), Entropy(user), DataProtectionScope.CurrentUser));
        }
        catch (Exception ex) when (ex is IOException or CryptographicException or MsalClientException)
        {
          logger.LogWarning(ex, "The Microsoft token cache for {User} could not be read", user);
        }
      }
    });

    app.UserTokenCache.SetAfterAccess(args =>
    {
      // If MSAL changed nothing, the file is not rewritten.
      if (!args.HasStateChanged) return;
      lock (_fileGate)
      {
        try
        {
          Directory.CreateDirectory(Folder);
          // Encrypted with the same per-user entropy that Unprotect above expects, for the current
          // Windows user.
          File.WriteAllBytes(path, ProtectedData.Protect(
            args.TokenCache.SerializeMsalV3(), Entropy(user), DataProtectionScope.CurrentUser));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
          logger.LogWarning(ex, "The Microsoft token cache for {User} could not be kept", user);
        }
      }
    });

    _app = app;
    _appFor = user;
    return app;
  }

  /// <summary>Raldalio's own record of the link, kept next to the cache rather than inside it (ADR 0181).
  ///  Unreadable reads as not linked.</summary>
  private StoredLink? Read(Guid user)
  {
    lock (_fileGate)
    {
      try
      {
        string path = LinkPath(user);
        // A file holding the JSON value null also yields null, which reads as not linked.
        return File.Exists(path) ? JsonSerializer.Deserialize<StoredLink>(File.ReadAllText(path), Json) : null;
      }
      catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
      {
        return null;
      }
    }
  }

  private void Write(Guid user, StoredLink link)
  {
    lock (_fileGate)
    {
      try
      {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(LinkPath(user), JsonSerializer.Serialize(link, Json));
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
      {
        logger.LogWarning(ex, "The linked mailbox for {User} could not be kept", user);
      }
    }
  }

  private void MarkExpired(Guid user, StoredLink stored)
  {
    // Only the first expiry time is kept; repeated failures do not move it.
    if (stored.ExpiredAt is null) Write(user, stored with { ExpiredAt = NzClock.Now });
    Set(user, MailboxState.Expired);
  }

  /// <summary>Raises Changed only for a link not already held, so that a poll repeating the answer it gave
  ///  last time changes nothing and tells nobody.</summary>
  private void Set(Guid user, MailboxState state)
  {
    // Address and dates come from the file. Only the state is taken from the caller.
    MailboxLink now = Shape(Read(user)) with { State = state };
    if (_linkFor == user && _link == now) return;
    _link = now;
    _linkFor = user;
    Changed?.Invoke();
  }

  private static MailboxLink Shape(StoredLink? stored) => stored is null
      ? MailboxLink.None
      : new MailboxLink(stored.ExpiredAt is null ? MailboxState.Linked : MailboxState.Expired,
          stored.Address, stored.LinkedAt, stored.ExpiredAt);

  private static string Page(string title, string line) =>
    "<!doctype html><html><head><meta charset=\"utf-8\"><title>Raldalio</title></head>" +
    "<body style=\"font-family:Segoe UI,sans-serif;margin:48px;color:#1b1b1f\">" +
    $"<h1 style=\"font-size:20px\">{title}</h1><p style=\"font-size:15px\">{line}</p></body></html>";

  private sealed record StoredLink(string Address, string HomeAccountId, DateTime LinkedAt, DateTime? ExpiredAt);
}
