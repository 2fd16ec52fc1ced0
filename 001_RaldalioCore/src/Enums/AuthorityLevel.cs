namespace Raldalio.Core.Enums;

/// <summary>
/// The band a position sits in, lowest first; range tests depend on this order. Names that share a
/// value are the other names the same band is read under.
/// </summary>
public enum AuthorityLevel
{
    Client = 0,
    Contractor = 1,
    Staff = 2,
    Assigned = Staff,
    Supervisor = 3,
    Finance = 4,
    HrAdmin = 5,
    Management = 6,
    Managerial = Management,
    SeniorManagement = 7,
    Autonomous = SeniorManagement,
    GeneralManager = SeniorManagement,
    SystemAdmin = 8,
    SuperAdmin = SystemAdmin,
    Support = Staff,
    L4_SupportWorker = Staff,
    Member = Staff,
    Regular = Staff,
    Leader = Supervisor,
    TeamLead = Supervisor,
    Manager = Management,
    Administration = HrAdmin,
    Administrator = SystemAdmin,
    Executive = SeniorManagement,
    Strategic = SeniorManagement,
    Unspecified = -1,
    Broker = 9,
    /// <summary>A position that reaches across organisations.</summary>
    CrossTenant = 10,
    CEO = 11,
    Everything = SystemAdmin,
}
