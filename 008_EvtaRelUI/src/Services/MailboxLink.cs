// A linked Microsoft account, and the words it is shown in. The Settings box
// that links it and the Email page read the same answer, so the two cannot
// disagree.

using Raldalio.Core;

namespace EvtaRel.UI.Services;

/// <summary>The state the Microsoft mailbox is in.</summary>
public enum MailboxState
{
    None,
    Linked,
    Expired,
}

/// <summary>
/// What the mailbox is: its state, address, and when it was linked or expired.
/// </summary>
public sealed record MailboxLink(
    MailboxState State,
    string? Address,
    DateTime? LinkedAt,
    DateTime? ExpiredAt)
{
    /// <summary>
    /// One shared instance stands for "nothing linked"; every member past the state is null, so
    /// readers must handle null address and dates.
    /// </summary>
    public static readonly MailboxLink None = new(MailboxState.None, null, null, null);
}

/// <summary>The stand-in for a host with no Microsoft account to link:
/// nothing is ever linked, and linking says why.</summary>
public sealed class NoMicrosoftMailbox : IMicrosoftMailbox
{
    public bool Available => false;

    public MailboxLink Link => MailboxLink.None;

    /// <summary>
    /// Subscribing and unsubscribing do nothing, because the link never changes here and no handler
    /// is kept.
    /// </summary>
    public event Action? Changed
    {
        add { }
        remove { }
    }

    public Task RefreshAsync() => Task.CompletedTask;

    /// <summary>
    /// A non-null string is the reason linking failed; callers show it in place of starting a
    /// sign-in.
    /// </summary>
    public Task<string?> LinkAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<string?>("Linking a Microsoft account needs the Raldalio desktop app.");

    public Task UnlinkAsync() => Task.CompletedTask;

    /// <summary>
    /// Null means there is no token to send with, and the link stays None.
    /// </summary>
    public Task<string?> SendTokenAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<string?>(null);
}

/// <summary>
/// The words the Settings box and the Email page say, pinned.
/// </summary>
public static class MailboxWords
{
    public const string Title = "Microsoft Outlook";
    public const string NotLinked = "Not linked";
    public const string YourAccount = "Your work Microsoft 365 account";
    public const string LinkButton = "Link Outlook";
    public const string SignInAgain = "Sign in again";
    public const string Unlink = "Unlink";
    public const string Linking = "Waiting for Microsoft…";
    public const string NoneNote = "You sign in on Microsoft's own page. Raldalio never sees your password.";
    public const string LinkedNote = "Unlinking stops anything going from your mailbox. Emails already sent stay in your Sent Items.";
    public const string ExpiredNote = "Until you sign in again, your emails go from your organisation's address.";
    public const string Email = "Email";
    public const string EmailWhat = "Send mail merges from your own mailbox. Copies land in your Sent Items and replies come back to you.";
    public const string NotLinkedProblem = "Link your Microsoft account first, in Settings › Linked accounts.";
    public const string Throttled = "Microsoft is holding back how fast this mailbox sends. Wait a minute, then send the rest.";
    public const string TooLarge = "Microsoft refused this email as too large to send from your mailbox. Take a file off the letter, or send it from your organisation.";

    public static string Now(MailboxState state)
    {
        // Any state other than Linked or Expired, None included, reads as not linked.
        return state switch
        {
            MailboxState.Linked => "Linked",
            MailboxState.Expired => SignInAgain,
            _ => NotLinked,
        };
    }

    public static string LinkedOn(DateTime? at)
    {
        // Dates use the NZ culture's month names, so 3 March 2025 prints "Linked 3 Mar 2025".
        // Without a date the word stands alone.
        return at is { } moment
            ? "Linked " + moment.ToString("d MMM yyyy", NzCulture.Nz)
            : "Linked";
    }

    public static string SignedOut(DateTime? at)
    {
        return at is { } moment
            ? "Microsoft signed Raldalio out on " + moment.ToString("d MMM yyyy", NzCulture.Nz)
            : "Microsoft signed Raldalio out";
    }

    /// <summary>The word for whether this account may send mail merges at
    /// all, and whether Outlook is linked for it.</summary>
    public static string EmailWord(bool mayMerge, MailboxState state)
    {
        // The position check comes before the link check, so an account that may not merge never
        // hears about Outlook.
        if (!mayMerge)
        {
            return "Not for your position";
        }

        // Expired counts as not ready, just like None.
        return state is MailboxState.Linked ? "Ready" : "Needs Outlook linked";
    }

    /// <summary>The note on how mail merges are sent, or that this
    /// position sends none.</summary>
    public static string UseNote(bool mayMerge)
    {
        return mayMerge
            ? "You choose My Outlook or your organisation's address each time you send a mail merge."
            : "Your position does not send mail merges, so nothing goes from your mailbox.";
    }

    /// <summary>Why a send from a signed-out mailbox cannot go, and what to do.</summary>
    public static string ExpiredProblem(DateTime? at)
    {
        // This leans on SignedOut carrying no full stop of its own, giving "... out on 3 Mar 2025.
        // Sign in again ...".
        return SignedOut(at) + ". Sign in again in Settings › Linked accounts, or choose Your organisation.";
    }
}
