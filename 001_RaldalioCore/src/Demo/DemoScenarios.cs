// The guided demo journeys, each with the records it links to.
using System.Collections.Generic;

namespace Raldalio.Core.Demo;

// A record a scenario links to: its kind, id and name.
public sealed record DemoRecord(string Kind, int Id, string Name);

// A guided journey: key, centre, name, summary line, route, linked records,
// whether it belongs to the sales material, and its stage.
public sealed record DemoScenario(string Key, string Centre, string Name, string Line, string Route,
  IReadOnlyList<DemoRecord> Records, bool Sells, int Stage = 1);
