namespace Raldalio.Client.Comms;

/// <summary>The mail merge's three steps, numbered 1 to 3 in the order Letter, People, Check (<see cref="CommsComposeRules.Steps"/>).</summary>
public enum CommsComposeStep
{
    Letter = 1,
    Who = 2,
    Check = 3,
    // The names the pane's other pieces give the first two steps.
    Pick = Letter,
    Compose = Letter,
    Letters = Letter,
    People = Who,
}
