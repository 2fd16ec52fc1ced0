namespace EvtaRel.UI.Profile.Agreements;

/// <summary>How hazard-assessment work is opened for a person: the mode to open it in, and what to run once it is done.</summary>
public sealed record HazardOpen(int ClientId, HazardMode Mode, Func<Task> OnDone);
