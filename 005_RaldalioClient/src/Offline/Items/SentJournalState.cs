namespace Raldalio.Client.Offline.Items;

/// <summary>The sent journal state values its users name.</summary>
public enum SentJournalState
{
    Sent,
    NeedsYou,
}
