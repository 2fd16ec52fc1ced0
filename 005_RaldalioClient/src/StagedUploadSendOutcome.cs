namespace Raldalio.Client;

/// <summary>How sending one staged upload came out (<see cref="StagedUploadSend"/>).</summary>
public enum StagedUploadSendOutcome
{
    /// <summary>The server took it and returned the upload.</summary>
    Sent,

    /// <summary>The server refused it, with a code and status.</summary>
    Refused,

    /// <summary>The server asked to try again later, after the wait it gave.</summary>
    TryLater,

    /// <summary>No answer came back.</summary>
    NoAnswer,
}
