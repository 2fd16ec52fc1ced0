/*
 * Immutable records describe a titled bar of action buttons and a separate status with a tone.
 */
using System.Collections.Generic;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Weight defaults to an empty string when omitted.
/// </summary>
public sealed record ThreadButton(ThreadAct Act, string Label,
    string Weight = "");

public sealed record ThreadBar(
    string Title, string Sub, IReadOnlyList<ThreadButton> Buttons);

public sealed record ThreadStatus(string Word, string Tone);
