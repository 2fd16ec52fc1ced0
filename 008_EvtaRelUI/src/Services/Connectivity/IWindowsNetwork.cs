/*
 * Exposes network availability as a nullable bool, alongside a Changed event.
 */
using System;

namespace EvtaRel.UI.Services.Connectivity;

public interface IWindowsNetwork
{
    bool? IsAvailable { get; }
    event Action Changed;
}
