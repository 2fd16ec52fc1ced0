namespace Raldalio.Core.Entities.Tenant.Demo;

/// <summary>
/// The demonstration-only mailbox: every email, code and text a demo tenant's software would
/// otherwise have handed to its live mail or text service, captured here instead, so someone
/// demonstrating it sees the message that would really have gone out, with nothing ever
/// actually leaving.
///
/// <para>
/// <see cref="Channel"/> and the <see cref="Code"/>/<see cref="Link"/> pair alongside
/// <see cref="Body"/>/<see cref="Source"/> are what let the front end decide what each message
/// row shows - a code as a big highlighted number, a link as a working button - rather than
/// guessing it back out of the message text.
/// </para>
/// </summary>
public class DemoOutboxMessage
{
    public long Id { get; set; }

    /// <summary>
    /// When the message was captured instead of being handed to the live mail or text service;
    /// nothing here records a real send.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Decides whether ToAddress holds an email address or a number, and whether Html can ever be
    /// set; the front end chooses how to show each row from this.
    /// </summary>
    public DemoOutboxChannel Channel { get; set; }

    /// <summary>The email address, or (for a text) the number, the message was for.</summary>
    public string ToAddress { get; set; } = string.Empty;

    /// <summary>Who the mail is for by name; null when there is no recipient to name.</summary>
    public string? ToName { get; set; }

    /// <summary>
    /// Mail's subject line, or (for a text) a stand-in shown where a subject would normally sit; null when there genuinely is none.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// What the message actually says, as plain text. For a text it is the same words the
    /// service recorded for it.
    /// </summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// The mail's real HTML, wherever one was supplied, so the front end can show the message
    /// itself instead of the plain <see cref="Body"/> text. Null for a plain-text mail and
    /// always for a text.
    /// </summary>
    public string? Html { get; set; }

    /// <summary>
    /// A short label saying where this message came from within the demo; empty when there is none.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// The one-time code in the message, exactly as it would be typed back in, so the front end
    /// can show it prominently. Null for everything else.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// The single link in the message, pulled out on its own for the front end to turn into a
    /// working button; null when there was not one.
    /// </summary>
    public string? Link { get; set; }
}
