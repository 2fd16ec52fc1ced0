using System.Security.Claims;
using Raldalio.Application;
using Raldalio.Core;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One snooze choice: a label, a "when" text, and the date and time it stands for.
/// </summary>
public sealed record SnoozeChoice(string Label, string When, DateTime Date, TimeSpan Time);
