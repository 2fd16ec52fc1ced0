namespace Raldalio.Core.Switches;

/// <summary>
/// The simultaneous-save changes.
/// </summary>
public static class NumberingSwitches
{
    /// <summary>The server numbers a form when it is created.</summary>
    public static readonly SwitchKey FormReferences = new(
        "numbering.form-references",
        "A form's reference number is taken in one step when it is sent in Raldalio, " +
        "so two forms sent at the same moment never get the same number.");

    /// <summary>
    /// A board decision, action and resolution numbers are given one save at a time.
    /// </summary>
    public static readonly SwitchKey BoardNumbers = new(
        "numbering.board-numbers",
        "Board decision, action and resolution numbers are given one save at a time, so " +
        "two saves at the same moment never give out the same number.");

    /// <summary>
    /// The hazard assessment's version numbers are given one save at a time, so two saves
    /// made in Raldalio never give the same version.
    /// </summary>
    public static readonly SwitchKey HazardVersions = new(
        "numbering.hazard-versions",
        "Raldalio gives a client's hazard assessment versions one save at a time, so two " +
        "saves made in Raldalio at the same moment never give the same version.");

    /// <summary>An invoice run's reference number is given one save at a time, so two runs
    /// saved at the same moment never get the same reference.</summary>
    public static readonly SwitchKey InvoiceReferences = new(
        "numbering.invoice-references",
        "An invoice run's reference number is given one save at a time, so two runs saved " +
        "at the same moment never get the same reference.");
}
