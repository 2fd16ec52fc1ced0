/*
 * Mailbox link state: none, linked or expired.
 */
namespace EvtaRel.UI.Services;

public enum MailboxState
{
    None,
    Linked,
    Expired,
}
