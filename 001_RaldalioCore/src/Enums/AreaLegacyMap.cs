namespace Raldalio.Core.Enums;

/// <summary>
/// Where a client's legacy region and district strings land in the area model.
/// </summary>
public static class AreaLegacyMap
{
    /// <summary>
    /// Province from a legacy region name: Waikato is Waikato, anything else
    /// reads Auckland.
    /// </summary>
    public static Province ToProvince(string regionName) => regionName switch
    {
        "Waikato" => Province.Waikato,
        _ => Province.Auckland,
    };

    /// <summary>
    /// Zone from a legacy district name: the five Auckland districts and the
    /// Waikato districts by name; anything else reads North.
    /// </summary>
    public static Zone ToZone(string districtName) => districtName switch
    {
        "Auckland North" => Zone.North,
        "Auckland South" => Zone.South,
        "Auckland East" => Zone.East,
        "Auckland West" => Zone.West,
        "Auckland Central" => Zone.Central,
        "Hamilton City" => Zone.Hamilton,
        "Hauraki District" => Zone.Hauraki,
        "Matamata-Piako District" => Zone.MatamataPiako,
        "Otorohanga District" => Zone.Otorohanga,
        "Rotorua District" => Zone.Rotorua,
        "South Waikato District" => Zone.SouthWaikato,
        "Taupo District" => Zone.Taupo,
        "Thames-Coromandel District" => Zone.ThamesCoromandel,
        "Waikato District" => Zone.Waikato,
        "Waipa District" => Zone.Waipa,
        "Waitomo District" => Zone.Waitomo,
        _ => Zone.North,
    };
}
