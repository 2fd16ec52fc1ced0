namespace Raldalio.Core;

/// <summary>The personal dashboard a manager is given, by what they administer or hold.</summary>
public enum PersonalDashboard
{
    Administrator,
    GeneralManager,
    ServiceManager,
    AdminAssistant,
    Admin = Administrator,
    GM = GeneralManager,
    Assistant = AdminAssistant,
    SupplyMaster = 4
}
