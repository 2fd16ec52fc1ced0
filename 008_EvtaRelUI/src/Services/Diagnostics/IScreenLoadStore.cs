using System;
using System.Collections.Generic;

using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Keeps, across a restart, the day's screen loads tenant by tenant, in two forms:
/// <b>open</b> (today's loads, still filling) and <b>held</b> (closed into a batch, not yet
/// taken by the server).
/// </summary>
public interface IScreenLoadStore
{
    /// <summary>The file, or <c>null</c> when there's nothing readable.</summary>
    ScreenLoadFile? Read();

    /// <summary>
    /// Receives the whole file, both the open and the held forms.
    /// </summary>
    void Write(ScreenLoadFile file);

    /// <summary>
    /// Fire-and-forget write of the file as the app closes.
    /// </summary>
    void KeepAlive(ScreenLoadFile file);
}

/// <summary>The stored open and held forms.</summary>
public sealed record ScreenLoadFile(
    IReadOnlyList<OpenScreenLoads> Open,
    IReadOnlyList<HeldScreenLoads> Held);

/// <summary>A tenant's <b>open</b> form — the loads they're producing today, from the first
/// at <paramref name="FromUtc"/> to the latest at <paramref name="ToUtc"/>.</summary>
public sealed record OpenScreenLoads(
    Guid TenantId,
    DateTime FromUtc,
    DateTime ToUtc,
    IReadOnlyList<ScreenLoadEntry> Screens);

/// <summary>A tenant's <b>held</b> form — the batch carried intact until a send takes it.</summary>
public sealed record HeldScreenLoads(Guid TenantId, ScreenLoadBatch Batch);
