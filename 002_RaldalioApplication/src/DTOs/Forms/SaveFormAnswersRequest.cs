using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Gem en udfyldelses svar, evt. med en note. Når
/// <see cref="AndApprove"/> er true, godkendes udfyldelsen samtidig.
/// </summary>
public sealed record SaveFormAnswersRequest(
    Dictionary<string, FormValue> Answers,
    string? Note = null,
    bool AndApprove = false,
    Dictionary<string, FormValue>? Loaded = null);
