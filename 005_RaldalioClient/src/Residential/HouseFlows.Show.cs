using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>
    /// While a fire safety record is added, each kind's fields show only when that kind is picked
    /// in the "kind" field; editing shows the record's own kind, always.
    /// </summary>
    private static (string, string)? Show(FireLogKind kind, bool adding) => adding ? ("kind", kind.ToString()) : null;
}
