namespace Raldalio.Client.Offline.Items;

/// <summary>A read-only list made from the items given, in their order.</summary>
public sealed class ApiList<T>(IEnumerable<T> items) : System.Collections.ObjectModel.ReadOnlyCollection<T>(items.ToList());
