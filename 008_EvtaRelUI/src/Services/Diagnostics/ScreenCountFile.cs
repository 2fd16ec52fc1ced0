using System.Text.Json;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// What the store holds: the counts still open and the batches held for sending.
/// </summary>
public sealed record ScreenCountFile<TEntry, TBatch>(
    IReadOnlyList<OpenScreenCounts<TEntry>> Open,
    IReadOnlyList<HeldScreenCounts<TBatch>> Held);
