using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Comms;

/// <summary>
/// A communication as it goes out: letterhead, merged body, signature block and letter footer.
/// The channel decides the furniture: SMS drops the letterhead, subject and attachments.
/// </summary>
public partial class CommsLetterPaper : ComponentBase
{
    [Parameter] public string Subject { get; set; }
    [Parameter] public CommsChannel Channel { get; set; } = CommsChannel.Email;
    [Parameter] public string Body { get; set; } = "";
    [Parameter] public bool Letterhead { get; set; }
    [Parameter] public bool Signature { get; set; }
    [Parameter] public string Sender { get; set; } = "";
    [Parameter] public IReadOnlyList<CommsFileDto>? Attachments { get; set; }
    /// <summary>"No replies" notice under the signature (email).</summary>
    [Parameter] public bool NoReplies { get; set; }

    /// <summary>
    /// Null Person and Sig still render: merge fills with no recipient, and the signature falls
    /// back to Sender's name.
    /// </summary>
    [Parameter] public MergePerson? Person { get; set; }
    [Parameter] public CommsLetterheadDto? Head { get; set; }
    [Parameter] public CommsSignatureDto? Sig { get; set; }
    /// <summary>Letterhead image files for the preview: logo and signature by file id.</summary>
    [Parameter] public IReadOnlyDictionary<int, string>? Images { get; set; }
    /// <summary>Recipient line as sent; blank omits.</summary>
    [Parameter] public string? ToLine { get; set; }

    /// <summary>
    /// Letterhead and footer appear only when requested and the channel is not SMS; the markup also
    /// needs a non-null Head, otherwise a plain gap stands in.
    /// </summary>
    private bool UseHead => Letterhead && Channel != CommsChannel.Sms;
    /// <summary>
    /// The no-replies notice always gets an organisation name, so an empty or missing one reads
    /// "Your organisation".
    /// </summary>
    private string OrgName => string.IsNullOrEmpty(Head?.OrganisationName) ? "Your organisation" : Head!.OrganisationName!;

    // One hex accent drives every band tone via CSS color-mix, so an invalid one falls back to the default.
    private string AccentStyle =>
        "--lh-accent:" + (CommsRules.IsHexColour(Head?.Accent) ? Head!.Accent : "#0f5c63");
    /// <summary>
    /// Yields null when there is no logo id, no image map or no entry for that id, so the
    /// letterhead renders without a logo.
    /// </summary>
    private string? LogoSrc => Head?.LogoFileId is { } l && Images is not null && Images.TryGetValue(l, out var s) ? s : null;
    private string? SigSrc(CommsSignatureDto sig) =>
        sig.ImageFileId is { } i && Images is not null && Images.TryGetValue(i, out var s) ? s : null;
}
