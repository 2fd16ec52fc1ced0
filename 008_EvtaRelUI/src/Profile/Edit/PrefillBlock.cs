using Raldalio.Client;
using Raldalio.Client.Import;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>Fills a form from a dropped file: the funder's service authorisation is read, and what it carries is
/// offered to the form, with the file's name, the outcome and any refusal or question shown back to the carer.</summary>
public sealed class PrefillBlock : EditItem
{
    /// <summary>Opens the block; the texts left out take the authorisation's wording.</summary>
    public PrefillBlock(bool canRead, string? dropPrompt = null, string? confirmLabel = null, string? heading = null)
    {
        CanRead = canRead;
        Heading = heading ?? "Fill this from the file";
        DropPrompt = dropPrompt ?? "Drop the funder's service authorisation — the NASC's PDF — and the period and the figures it carries fill in below. Check them against the file before you add.";
        ConfirmLabel = confirmLabel ?? "Yes, same person — fill the form";
        Outcome = AuthorisationPrefillRules.None();
    }

    /// <summary>Whether a file can be read here at all.</summary>
    public bool CanRead { get; }
    /// <summary>The heading printed over the block.</summary>
    public string Heading { get; }
    /// <summary>When the block is shown; <c>null</c> shows it always.</summary>
    public Func<bool>? When { get; init; }
    /// <summary>The line inviting the carer to drop a file.</summary>
    public string DropPrompt { get; }
    /// <summary>The caption on the button confirming the question.</summary>
    public string ConfirmLabel { get; }
    /// <summary>Whether a file is being read.</summary>
    public bool IsBusy { get; private set; }

    /// <summary>The file last read - shown back to the carer.</summary>
    public string? FileName { get; private set; }

    /// <summary>What the reading found.</summary>
    public PrefillOutcome Outcome { get; private set; }
    /// <summary>Why the file was refused - <c>null</c> when it was not.</summary>
    public string? Refusal { get; private set; }

    /// <summary>Whether the refusal suggests a photo of the page instead.</summary>
    public bool SuggestsImage { get; private set; }

    /// <summary>Whether the refused reading may be tried again.</summary>
    public bool Retryable { get; private set; }
    /// <summary>A line about the defaults filled in.</summary>
    public string? DefaultsLine { get; set; }
    /// <summary>A line about the page the figures were read from.</summary>
    public string? PageLine { get; set; }
    /// <summary>The question put to the carer before the form is filled - <c>null</c> when there is none.</summary>
    public string? Question { get; private set; }

    /// <summary>Whether a question awaits the carer's answer.</summary>
    public bool AwaitingAnswer => Question is not null;
    /// <summary>Whether a file has been read.</summary>
    public bool HasFile => FileName is not null;

    /// <summary>Opens a file picker, answering the chosen file's name.</summary>
    public Func<Task<string>>? OpenFile { get; init; }
    /// <summary>The file whose reading waits on the carer's answer - <c>null</c> when none waits.</summary>
    public string? PendingFile => AwaitingAnswer ? FileName : null;
    /// <summary>Opens the file the block holds, from what its form keeps of it.</summary>
    public Func<Task<string?>>? Opener { get; init; }
    /// <summary>Opens the file the block holds, answering why it could not, or <c>null</c>.</summary>
    public Task<string?> OpenAsync() => Opener?.Invoke() ?? Task.FromResult<string?>(null);

    /// <summary>The tone the summary is shown in - "bad", "warn" or <c>null</c> for none.</summary>
    public string? Tone
    {
        // A refusal outranks a pending question, which outranks the outcome's state, matching the
        // order Summary uses.
        get
        {
            if (Refusal is not null) { return "bad"; }
            if (Question is not null) { return "warn"; }
            return Outcome.State switch
            {
                PrefillState.Partial => "warn",
                PrefillState.Unreadable => "bad",
                _ => null,
            };
        }
    }

    /// <summary>
    /// Why the file could not be read, as a refusal that keeps the file with the booking; null while
    /// there is none.
    /// </summary>
    public string? Notice
    {
        get => Refusal;
        set { if (value is not null) Refuse(FileName ?? string.Empty, value, keepFile: true); }
    }

    /// <summary>The line shown for the block: the refusal, else the question, else the outcome's headline.</summary>
    public string? Summary => Refusal ?? Question ?? Outcome.Headline;

    /// <summary>Starts reading <paramref name="fileName"/>.</summary>
    public void Begin(string fileName)
    {
        // Outcome is left as it was while reading, so the last result stays shown until Complete,
        // Refuse or Ask replaces it.
        FileName = fileName;
        Refusal = null;
        Question = null;
        DefaultsLine = null;
        PageLine = null;
        IsBusy = true;
    }

    /// <summary>Ends reading with what was found.</summary>
    public void Complete(string fileName, PrefillOutcome outcome)
    {
        FileName = fileName;
        // DefaultsLine and PageLine are not cleared here; Begin already did, and the caller may
        // set them after the outcome.
        Outcome = outcome;
        Refusal = null;
        Question = null;
        IsBusy = false;
    }

    /// <summary>Ends reading with a refusal; <paramref name="keepFile"/> keeps the file shown as unread.</summary>
    public void Refuse(string fileName, string reason, bool keepFile = false, bool suggestImage = false, bool retryable = false)
    {
        SuggestsImage = suggestImage;
        Retryable = retryable;
        // Without keepFile the block forgets the file entirely and shows no outcome; with it, the
        // outcome is the reading of no line marked as read, so the file shows as unread.
        FileName = keepFile ? fileName : null;
        Outcome = keepFile ? AuthorisationPrefillRules.Read((ServiceAuthorisationLine?)null, true, null) : AuthorisationPrefillRules.None();
        Refusal = reason;
        Question = null;
        DefaultsLine = null;
        PageLine = null;
        IsBusy = false;
    }

    /// <summary>Ends reading with a question for the carer.</summary>
    public void Ask(string fileName, string question)
    {
        FileName = fileName;
        // Any earlier outcome is dropped so the form is not filled until the question is answered.
        Outcome = AuthorisationPrefillRules.None();
        Refusal = null;
        Question = question;
        DefaultsLine = null;
        PageLine = null;
        IsBusy = false;
    }

    /// <summary>Clears the file and everything read from it.</summary>
    public void Clear()
    {
        FileName = null;
        Outcome = AuthorisationPrefillRules.None();
        Refusal = null;
        Question = null;
        DefaultsLine = null;
        PageLine = null;
        IsBusy = false;
    }
}
