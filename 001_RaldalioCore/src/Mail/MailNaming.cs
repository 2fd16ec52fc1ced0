namespace Raldalio.Core.Mail;

/// <summary>
/// The wording mail screens and their help speak with. Pure — no
/// platform calls — so a test reads the screens' actual text rather than a
/// copy.
/// </summary>
public static class MailNaming
{
    /// <summary>
    /// These are const strings, so their values are copied into every assembly that reads them.
    /// Changing them needs those assemblies rebuilt.
    /// </summary>
    public const string Lead = "Sky";
    public const string Centre = "Skywire";
}
