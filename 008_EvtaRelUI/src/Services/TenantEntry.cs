/*
 * Picks the address to open once someone is signed in. ValraNix goes straight to the organisations
 * list. Others first run viewAs.RevertOnLaunchAsync and prefs.LoadAsync in that order, then land
 * by priority. A shift start that applies wins, leading to /one-client while choosing or else to
 * oneClient.RecordAddress(null). Next comes the demo's who page, and otherwise /people.
 */
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Services.ViewAs;

namespace EvtaRel.UI.Services
{
    /// <summary>Reads who is looking and from which client: ValraNix parks itself at the organisations list.</summary>
    public static class TenantEntry
    {
        public const string DemoWhoAddress = "/demo-who";

        public static Task<string> FinishAsync(AuthFlow auth, ViewAsState viewAs,
            PersonalPreferences prefs, OneClientShiftStart shiftStart,
            OneClientState oneClient)
            => auth.IsValraNix
                ? Task.FromResult("/organisations")
                : FinishAsync(viewAs, prefs, shiftStart, oneClient);

        public static async Task<string> FinishAsync(ViewAsState viewAs,
            PersonalPreferences prefs, OneClientShiftStart shiftStart,
            OneClientState oneClient)
        {
            await viewAs.RevertOnLaunchAsync();
            await prefs.LoadAsync();
            if (await shiftStart.TryAsync()) return oneClient.Choosing ? "/one-client" : oneClient.RecordAddress(null);
            if (await viewAs.DemoAsksWhoAsync()) return DemoWhoAddress;
            return "/people";
        }
    }
}
