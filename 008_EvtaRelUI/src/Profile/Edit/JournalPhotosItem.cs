using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>The photos the carer has picked for a journal entry.</summary>
public sealed class JournalPhotosItem(Action edited) : EditItem
{
    private readonly Action edited = edited;

    /// <summary>Whether the photos are still owed - a save stopped short of sending them.</summary>
    public bool Owed { get; private set; }

    /// <summary>The request as it was sent, while the photos are owed - offered again so the carer need not type
    /// the entry once more.</summary>
    public CreateJournalRequest? Again => Owed ? sent : null;

    // The request as it was last sent.
    private CreateJournalRequest? sent;

    /// <summary>What is set to be attached.</summary>
    public IReadOnlyList<JournalPhotoSend.Picked> Picked { get; private set; } = [];

    /// <summary>Remembers what was sent, in case it has to be sent again.</summary>
    public void Sending(CreateJournalRequest request) => sent = request;

    /// <summary>Says the photos are still owed.</summary>
    public void Owe() => Owed = true;

    /// <summary>Says nothing is owed.</summary>
    public void Landed() => Owed = false;

    /// <summary>Sets what is to be attached and tells the form it was edited.</summary>
    public Task SetAsync(IReadOnlyList<JournalPhotoSend.Picked> picked)
    {
        // The form is told of the edit on every set, including setting the same list again.
        Picked = picked;
        edited();
        return Task.CompletedTask;
    }
}
