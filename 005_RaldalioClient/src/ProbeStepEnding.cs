namespace Raldalio.Client;

/// <summary>The probe step ending values its users name.</summary>
public enum ProbeStepEnding
{
    Answered,
    TimedOut,
    NeverSent,
    NotAnswered,
    TransportFailed,
    AnsweredResult = Answered,
    NotAnsweredInTime = TimedOut,
}
