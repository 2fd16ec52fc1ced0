namespace EvtaRel.UI.Components;

/// <summary>A failure said in line: <see cref="DsStateInlineError"/> under the name the journal queue calls it by.</summary>
public class LoadFailure : DsStateInlineError
{
}
