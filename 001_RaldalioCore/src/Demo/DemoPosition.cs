/*
 * Names the positions a demo person can hold, with the staff roles first and Client last.
 */
namespace Raldalio.Core.Demo;

/// <summary>The position a demo person holds.</summary>
public enum DemoPosition
{
    /// <summary>
    /// No values are set, so SupportWorker is 0 and Client is 11.
    /// </summary>
    SupportWorker,
    SeniorSupportWorker,
    TeamLeader,
    Supervisor,
    Driver,
    ServiceManager,
    ResidentialManager,
    GeneralManager,
    PayrollOfficer,
    Reception,
    Administrator,
    Client,
}
