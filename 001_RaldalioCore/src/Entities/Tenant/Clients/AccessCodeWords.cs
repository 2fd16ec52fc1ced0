using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Clients;

/// <summary>
/// How an access code's kind reads in the app. Core owns this because the
/// kind list is Core's (AccessCodeKind), and the labels are shown by both
/// the wasm editor and the API's CSV export — one source, neither drifting.
/// </summary>
public static class AccessCodeWords
{
    /// <summary>The label a kind shows as. Adding a kind? Add the words here too.</summary>
    public static string KindLabel(AccessCodeKind kind) => kind switch
    {
        AccessCodeKind.KeySafe => "Key safe",
        AccessCodeKind.Door => "Door",
        AccessCodeKind.Gate => "Gate",
        AccessCodeKind.Alarm => "Alarm",
        _ => "Other"
    };

    /// <summary>The kinds, in the order the editor offers them.</summary>
    public static readonly IReadOnlyList<AccessCodeKind> Order = new[]
    {
        AccessCodeKind.KeySafe, AccessCodeKind.Door,
        AccessCodeKind.Gate, AccessCodeKind.Alarm, AccessCodeKind.Other
    };
}
