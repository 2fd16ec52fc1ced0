// The fictitious people and teams behind the demo. Fixed ids, so every demo
// built on this stays stable.
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Demo;
using Raldalio.Core.Enums;
namespace Raldalio.Core.Demo;

/// <summary>
/// Holds the demo's fixed people and team tables and the id lookups over them. Other demo data,
/// such as the person ids in DemoRoles, points at these ids, so changing or removing one can break
/// those links.
/// </summary>
public static class DemoPeople {
  // staff: id, first, last, gender, team, position.
  static DemoPerson S(int id, string first, string last, Gender gender, int team,
    DemoPosition position = DemoPosition.SupportWorker) =>
    new DemoPerson(id, first, last, gender, DemoPersonKind.Staff, team, position);
  /// <summary>
  /// Builds a client: kind is always Client and position is always DemoPosition.Client. Unlike S,
  /// it takes no position, so a client can never carry a staff position.
  /// </summary>
  static DemoPerson C(int id, string first, string last, Gender gender, int team) =>
    new DemoPerson(id, first, last, gender, DemoPersonKind.Client, team, DemoPosition.Client);

  /// <summary>
  /// Staff ids run from 1000 to 1055 and client ids from 1100 to 1137, each used once. Every team
  /// number here (201 to 205) has a row in Teams. Each team leader sits in the team whose ManagerId
  /// names them, for example 1010 in 202. A new person needs an unused id and an existing team
  /// number.
  /// </summary>
  public static readonly IReadOnlyList<DemoPerson> All = new[] {
    // -- Office --
    S(1000, "Demo", "Administrator", Gender.Unknown, 201, DemoPosition.Administrator),
    S(1001, "Sandra", "Pike", Gender.Female, 201, DemoPosition.GeneralManager),
    S(1002, "Tom", "Ashby", Gender.Male, 201, DemoPosition.ServiceManager),
    S(1003, "Grace", "Holloway", Gender.Female, 201, DemoPosition.ResidentialManager),
    S(1004, "Jo", "Grant", Gender.Female, 201, DemoPosition.PayrollOfficer),
    S(1005, "Helen", "Cole", Gender.Female, 201, DemoPosition.Reception),

    // -- Team leaders --
    S(1010, "Ruth", "Marsh", Gender.Female, 202, DemoPosition.TeamLeader),
    S(1011, "Daniel", "Brook", Gender.Male, 203, DemoPosition.TeamLeader),
    S(1012, "Priya", "Shah", Gender.Female, 204, DemoPosition.TeamLeader),
    S(1013, "Mark", "Ellis", Gender.Male, 205, DemoPosition.TeamLeader),

    // -- Birchwood House --
    S(1020, "Kieran", "Lusk", Gender.Male, 202),
    S(1021, "Ella", "Wexford", Gender.Female, 202),
    S(1022, "Joel", "Fenwick", Gender.Male, 202, DemoPosition.SeniorSupportWorker),
    S(1023, "Tessa", "Yardley", Gender.Female, 202),
    S(1024, "Owen", "Radley", Gender.Male, 202),
    S(1025, "Clara", "Denton", Gender.Female, 202),
    S(1026, "Felix", "Ogden", Gender.Male, 202),

    // -- Harbour Street --
    S(1030, "Nora", "Bramley", Gender.Female, 203),
    S(1031, "Victor", "Hadley", Gender.Male, 203),
    S(1032, "Isla", "Pryor", Gender.Female, 203, DemoPosition.SeniorSupportWorker),
    S(1033, "Hugo", "Langley", Gender.Male, 203),
    S(1034, "Stella", "Quill", Gender.Female, 203),
    S(1035, "Colin", "Fairley", Gender.Male, 203),

    // -- Elm Court --
    S(1040, "Phoebe", "Vance", Gender.Female, 204),
    S(1041, "Arthur", "Kemp", Gender.Male, 204),
    S(1042, "Daisy", "Thorne", Gender.Female, 204, DemoPosition.SeniorSupportWorker),
    S(1043, "Wade", "Easton", Gender.Male, 204),
    S(1044, "Gemma", "Upton", Gender.Female, 204),

    // -- Community team --
    S(1050, "Simon", "Garner", Gender.Male, 205),
    S(1051, "Edith", "Mercer", Gender.Female, 205),
    S(1052, "Leo", "Whitlock", Gender.Male, 205, DemoPosition.SeniorSupportWorker),
    S(1053, "Iris", "Carver", Gender.Female, 205),
    S(1054, "Martin", "Sutton", Gender.Male, 205),
    S(1055, "Una", "Norris", Gender.Female, 205),

    // -- Clients --
    C(1100, "Liam", "Coutts", Gender.Male, 202),
    C(1101, "Rose", "Abbott", Gender.Female, 202),
    C(1102, "Theo", "Barker", Gender.Male, 202),
    C(1103, "Mia", "Dalton", Gender.Female, 202),
    C(1104, "Frank", "Ingram", Gender.Male, 202),
    C(1110, "Georgia", "Jarvis", Gender.Female, 203),
    C(1111, "Henry", "Oakes", Gender.Male, 203),
    C(1112, "Lily", "Sinclair", Gender.Female, 203),
    C(1113, "Walter", "Tate", Gender.Male, 203),
    C(1120, "Beatrice", "Usher", Gender.Female, 204),
    C(1121, "Oscar", "Vale", Gender.Male, 204),
    C(1122, "Yvonne", "Ainsley", Gender.Female, 204),
    C(1123, "Ruby", "Sloane", Gender.Female, 204),
    C(1130, "Adrian", "Bray", Gender.Male, 205),
    C(1131, "Poppy", "Crane", Gender.Female, 205),
    C(1132, "Jack", "Doyle", Gender.Male, 205),
    C(1133, "Kate", "Frost", Gender.Female, 205),
    C(1134, "Sidney", "Glover", Gender.Male, 205),
    C(1135, "Vera", "Hale", Gender.Female, 205),
    C(1136, "Noel", "Keane", Gender.Male, 205),
    C(1137, "Zoe", "Lyle", Gender.Female, 205),
  };

  /// <summary>
  /// ManagerId is a person id from All: 1001 for the Office and the team leaders 1010 to 1013 for
  /// the others. Visit is true only for teams 202, 203 and 204 and false for 201 and 205.
  /// </summary>
  public static readonly IReadOnlyList<(int Id, string Name, int ManagerId, bool Visit)> Teams =
    new[] {
      (201, "Office", 1001, false),
      (202, "Birchwood House", 1010, true),
      (203, "Harbour Street", 1011, true),
      (204, "Elm Court", 1012, true),
      (205, "Community team", 1013, false)
    };

  /// <summary>
  /// Scans All in order and returns the first person with that id. An unknown id throws
  /// InvalidOperationException from First rather than returning null, so callers must pass an id
  /// that exists, unlike DemoRoles.Of.
  /// </summary>
  public static DemoPerson Get(int id) => All.First(p => p.Id == id);
  /// <summary>
  /// Goes through Get, so an unknown id throws in the same way. Name(1001) returns the Name of
  /// Sandra Pike's record.
  /// </summary>
  public static string Name(int id) => Get(id).Name;
}
