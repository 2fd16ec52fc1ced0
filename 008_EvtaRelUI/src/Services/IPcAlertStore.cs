/*
 * Loads, saves and clears one stored PC alert, with a Changed event and an IsAvailable flag.
 */
using System;

namespace EvtaRel.UI.Services;

public interface IPcAlertStore
{
    bool IsAvailable { get; }
    StoredPcAlert Load();
    void Save(StoredPcAlert kept);
    void Clear();
    event Action Changed;
}
