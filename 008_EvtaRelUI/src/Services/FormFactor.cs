/*
 * Desktop and Phone are the only instances, because the constructor is private.
 */
namespace EvtaRel.UI.Services;

public sealed class FormFactor
{
    public static FormFactor Desktop { get; } = new(isPhone: false);
    public static FormFactor Phone { get; } = new(isPhone: true);

    private FormFactor(bool isPhone) => IsPhone = isPhone;

    public bool IsPhone { get; }
}
