namespace Raldalio.Client.Residential;

public static partial class ResidentialCentreRules
{
    /// <summary>
    /// Minute is nullable, so an event may lack a time of day. A round (Fixed) goes ahead of
    /// anything else due the same minute.
    /// </summary>
    public sealed partial record Event
    {
        public int Order => Fixed ? 0 : 1;
    }
}
