using System;
using Microsoft.Win32;
using RecallState = EvtaRel.UI.Services.OfflineSignIn.RecallState;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Whether the device's Recall is off, read from the WindowsAI policies:
/// <c>AllowRecallEnablement</c> and <c>DisableAIDataAnalysis</c> under
/// <c>SOFTWARE\Policies\Microsoft\Windows\WindowsAI</c> in HKLM, and
/// <c>DisableAIDataAnalysis</c> at the same path in HKCU. Builds before
/// 26100 have no Recall.
/// </summary>
internal static class RecallReader
{
    public const int FirstBuildWithRecall = 26100;
    private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsAI";

    public static RecallState Map(int windowsBuild, int? allowRecallEnablement, int? machineDisableAiDataAnalysis, int? userDisableAiDataAnalysis)
    {
        // The build check comes first, so policies on older builds never report Off.
        if (windowsBuild < FirstBuildWithRecall)
        {
            return RecallState.NotPresent;
        }

        // Only an explicit 0 disables; a missing value (null) or any other number does not.
        if (allowRecallEnablement == 0)
        {
            return RecallState.Off;
        }

        // Either hive set to 1 is enough; HKCU alone can turn Recall off for the user.
        if (machineDisableAiDataAnalysis == 1 || userDisableAiDataAnalysis == 1)
        {
            return RecallState.Off;
        }

        return RecallState.On;
    }

    /// <summary>
    /// Reads the policies straight from the registry, on every call.
    /// Any failure reports Recall as On.
    /// </summary>
    public static RecallState Read()
    {
        try
        {
            var allow = DwordAt(Registry.LocalMachine, "AllowRecallEnablement");
            var machine = DwordAt(Registry.LocalMachine, "DisableAIDataAnalysis");
            var user = DwordAt(Registry.CurrentUser, "DisableAIDataAnalysis");
            return Map(Environment.OSVersion.Version.Build, allow, machine, user);
        }
        catch
        {
            // Failing to read, for example from missing registry access, errs toward On, never
            // Off.
            return RecallState.On;
        }
    }

    private static int? DwordAt(RegistryKey hive, string name)
    {
        using var key = hive.OpenSubKey(PolicyKey);
        // Only REG_DWORD values arrive as int; strings or QWORDs count as not set.
        return key?.GetValue(name) is int value ? value : null;
    }
}
