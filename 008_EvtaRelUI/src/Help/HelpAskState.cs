using Raldalio.Application.Help;

namespace EvtaRel.UI.Help;

/// <summary>
/// What the help form shows as the person talks with the helper: the person it is
/// given to, the talk being had, what the helper has given back for each thing the
/// person said, and the saved talks the person has had.
///
/// The person's thing to say is kept here with it, because it is shown together
/// with the helper's giving-back; nothing here is ever put to the helper.
///
/// It stays with the person across the form being shut and opened again, and is
/// cleared when <see cref="For"/> is handed a different person.
/// </summary>
public sealed class HelpAskState
{
    private string? _person;

    /// <summary>The talk being had, if one has been had.</summary>
    public int? ConversationId { get; private set; }

    /// <summary>The person's saved talks, if the form has been asked for them.</summary>
    public List<HelpConversationDto>? Earlier { get; set; }

    /// <summary>Whether the list of the person's talks is what is being shown.</summary>
    public bool ShowingEarlier { get; set; }

    /// <summary>
    /// The person's talk being shown as it is read back, with nothing being said just now.
    /// </summary>
    public HelpConversationDto? Reading { get; set; }

    /// <summary>
    /// Whether the helper will take the person's question, once that is known.
    /// </summary>
    public bool? Available { get; set; } = null;

    /// <summary>Hands the form to a given person, clearing it when the person is not the one it had.</summary>
    public void For(string person)
    {
        // Handing the form to the same person again keeps the talk, the draft and the saved talks
        // as they were.
        if (_person == person)
        {
            return;
        }
        _person = person;
        Clear();
    }

    /// <summary>Nothing is left of what there was on display.</summary>
    public void Forget() => Clear();

    /// <summary>Counts each clearing of the form, so work begun before one can tell it is stale.</summary>
    public int Sitting { get; private set; }

    /// <summary>Whether the form is still as it was when <paramref name="sitting"/> was taken.</summary>
    public bool IsStill(int sitting) => sitting == Sitting;

    private void Clear()
    {
        // Raised before anything is cleared, so work begun earlier finds its sitting stale through
        // IsStill and leaves the cleared form alone.
        Sitting += 1;
        NewConversation();
        Earlier = null;
        ShowingEarlier = false;
        Reading = null;
        Draft = string.Empty;
    }

    /// <summary>
    /// Nothing is being talked about, nothing is waiting for the helper and no
    /// error is shown, ready for another talk.
    ///
    /// What the person meant to say next stays put, because the person is what a talk
    /// is about and not the state of one.
    /// </summary>
    public void NewConversation()
    {
        // Draft is left untouched here but emptied by Clear, so a new talk keeps the unsent
        // question and a change of person does not.
        ConversationId = null;
        Turns.Clear();
        Ended = false;
        Waiting = null;
        Error = null;
    }

    /// <summary>
    /// Put what has just been said next to what there was already.
    ///
    /// A talk the helper has begun over, or one that is not the talk being shown,
    /// replaces what is being shown rather than being added to it.
    /// </summary>
    public void Answered(AskHelpAnswer answer)
    {
        // An answer for another talk, or one begun over, would otherwise mix its turn into the
        // turns of the talk shown.
        if (answer.StartedAgain || answer.ConversationId != ConversationId)
        {
            Turns.Clear();
        }
        ConversationId = answer.ConversationId;
        Turns.Add(answer.Turn);
        // Ended follows each answer, so a talk that was full becomes open again if a later answer
        // is not full.
        Ended = answer.Full;
        // Waiting and Error are both dropped on an answer, so neither outlasts the reply that
        // settled it.
        Waiting = null;
        Error = null;
        // What could be shown of the person's saved talks has gone stale: the next
        // opening of them reads them again.
        Earlier = null;
    }

    /// <summary>
    /// Whether the talk has gone idle for at least the helper's idle timeout,
    /// counted from when the person last said something in it.
    ///
    /// <paramref name="now"/> is passed in rather than read inside, so the check
    /// can be made against a set time.
    /// </summary>
    public bool TimedOut(DateTime now) =>
        Turns.Count > 0 && now - Turns[^1].AskedAt >= HelpAskLimits.IdleTimeout;

    /// <summary>The talk the person is having with the helper, in the order they were taken.</summary>
    public List<HelpTurnDto> Turns { get; } = [];

    /// <summary>Whether the helper has finished with the talk, so that there is nothing more to say.</summary>
    public bool Ended { get; private set; }

    /// <summary>What is still to come from the helper, if something is.</summary>
    public string? Waiting { get; set; }

    /// <summary>What speaking to the helper did not come off with.</summary>
    public string? Error { get; set; }

    /// <summary>The thing the person has asked, still to be sent, as it stays while it is being shown.</summary>
    public string Draft { get; set; } = string.Empty;
}
