using System.Security.Claims;
using Raldalio.Application;
using Raldalio.Core;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>A link shown on a reminder: a label, its kind and the route it goes to.</summary>
public sealed record ReminderLink(string Label, string Kind, string Route);
