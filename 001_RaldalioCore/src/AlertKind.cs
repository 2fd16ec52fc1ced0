namespace Raldalio.Core;

/// <summary>
/// One reminder or notice Raldalio can raise: the list it belongs to, what it says,
/// who it reaches, and the keys and kinds of rows it covers.
/// </summary>
public sealed record AlertKind(AlertList List, string Key, string Group, string Label, string What, string Who, string Needs, AlertReach Reach, string[] Keys, string[] RowKinds, bool Locked = false, bool Team = false, AlertTodayExcept TodayExcept = AlertTodayExcept.None, AlertRoute Route = AlertRoute.Fixed);
