using System.Security.Claims;
using EvtaRel.UI.Keys;
using Raldalio.Application;
using Raldalio.Core;
using Raldalio.Client;
using EvtaRel.UI.i18n;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One snooze choice: a label, a "when" text, and the date and time it stands for.
/// </summary>
public sealed record SnoozeChoice(string Label, string When, DateTime Date, TimeSpan Time);
