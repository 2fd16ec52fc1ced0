using System.Security.Claims;
using Raldalio.Application;
using Raldalio.Core;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One "when" option in the reminder picker: its display text and the tone it uses.
/// </summary>
public sealed record ReminderWhen(string Text, string Tone);
