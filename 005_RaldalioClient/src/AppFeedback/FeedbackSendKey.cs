using Raldalio.Core.Enums;

namespace Raldalio.Client.AppFeedback;

// One key per WHAT WAS SAID, so a second press of Send for the same words gets the same key
// and is not saved twice.
public sealed class FeedbackSendKey
{
    public const string MayHaveLanded = "Raldalio did not answer in time, so it may already have been sent. Press Send again: it will not be saved twice.";

    private string? _for; private Guid _key;
    public Guid For(FeedbackKind kind, string? heading, string words)
    {
        // Kind, heading and words are joined with newlines, so the same words under another kind
        // or heading get a new key; trimming makes spaces alone no change.
        var sentence = $"{(int)kind}\n{heading?.Trim()}\n{words.Trim()}";
        // A retry after a timeout gives the same key, so the server can keep the report from being
        // saved twice.
        if (sentence != _for) { _key = Guid.NewGuid(); _for = sentence; }
        return _key;
    }
    /// <summary>Sent: a later report of the same words is a NEW thing and gets a new key.</summary>
    public void Sent() => _for = null;
}
