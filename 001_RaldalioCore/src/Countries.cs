/*
 * Resolves how a country is written to one entry of a fixed table of alpha-3 codes and short
 * names. Two case-insensitive dictionaries, one by code and one by name, are built from that table
 * when the type is first used, and a third maps other spellings to codes. Find tries the code,
 * then the name, then the alias, and returns the first hit. ByIsoCode looks only at codes. NameOf
 * turns a code back into its name and falls back to the code itself, or to an empty string for
 * null, so it always returns text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core;

/// <summary>
/// The countries of the world, with their ISO 3166-1 alpha-3 codes, and the lookup from what a
/// person writes to that code.
/// </summary>
/// <remarks>
/// Pure data and pure rules, no IO. Names are the ISO short names, and where a country is written
/// more than one way the alias table makes the others resolve, so a country recorded as
/// "Great Britain" matches one recorded as "United Kingdom".
/// </remarks>
public static class Countries
{
    /// <summary>The countries, sorted by name.</summary>
    public static readonly IReadOnlyList<Country> All = new[]
    {
        new Country("AFG", "Afghanistan"),
        new Country("ALA", "Åland Islands"),
        new Country("ALB", "Albania"),
        new Country("DZA", "Algeria"),
        new Country("ASM", "American Samoa"),
        new Country("AND", "Andorra"),
        new Country("AGO", "Angola"),
        new Country("AIA", "Anguilla"),
        new Country("ATA", "Antarctica"),
        new Country("ATG", "Antigua and Barbuda"),
        new Country("ARG", "Argentina"),
        new Country("ARM", "Armenia"),
        new Country("ABW", "Aruba"),
        new Country("AUS", "Australia"),
        new Country("AUT", "Austria"),
        new Country("AZE", "Azerbaijan"),
        new Country("BHS", "Bahamas"),
        new Country("BHR", "Bahrain"),
        new Country("BGD", "Bangladesh"),
        new Country("BRB", "Barbados"),
        new Country("BLR", "Belarus"),
        new Country("BEL", "Belgium"),
        new Country("BLZ", "Belize"),
        new Country("BEN", "Benin"),
        new Country("BMU", "Bermuda"),
        new Country("BTN", "Bhutan"),
        new Country("BOL", "Bolivia"),
        new Country("BES", "Bonaire, Sint Eustatius and Saba"),
        new Country("BIH", "Bosnia and Herzegovina"),
        new Country("BWA", "Botswana"),
        new Country("BVT", "Bouvet Island"),
        new Country("BRA", "Brazil"),
        new Country("IOT", "British Indian Ocean Territory"),
        new Country("BRN", "Brunei"),
        new Country("BGR", "Bulgaria"),
        new Country("BFA", "Burkina Faso"),
        new Country("BDI", "Burundi"),
        new Country("CPV", "Cabo Verde"),
        new Country("KHM", "Cambodia"),
        new Country("CMR", "Cameroon"),
        new Country("CAN", "Canada"),
        new Country("CYM", "Cayman Islands"),
        new Country("CAF", "Central African Republic"),
        new Country("TCD", "Chad"),
        new Country("CHL", "Chile"),
        new Country("CHN", "China"),
        new Country("CXR", "Christmas Island"),
        new Country("CCK", "Cocos (Keeling) Islands"),
        new Country("COL", "Colombia"),
        new Country("COM", "Comoros"),
        new Country("COG", "Congo"),
        new Country("COD", "Congo (Democratic Republic)"),
        new Country("COK", "Cook Islands"),
        new Country("CRI", "Costa Rica"),
        new Country("CIV", "Côte d'Ivoire"),
        new Country("HRV", "Croatia"),
        new Country("CUB", "Cuba"),
        new Country("CUW", "Curaçao"),
        new Country("CYP", "Cyprus"),
        new Country("CZE", "Czechia"),
        new Country("DNK", "Denmark"),
        new Country("DJI", "Djibouti"),
        new Country("DMA", "Dominica"),
        new Country("DOM", "Dominican Republic"),
        new Country("ECU", "Ecuador"),
        new Country("EGY", "Egypt"),
        new Country("SLV", "El Salvador"),
        new Country("GNQ", "Equatorial Guinea"),
        new Country("ERI", "Eritrea"),
        new Country("EST", "Estonia"),
        new Country("SWZ", "Eswatini"),
        new Country("ETH", "Ethiopia"),
        new Country("FLK", "Falkland Islands"),
        new Country("FRO", "Faroe Islands"),
        new Country("FJI", "Fiji"),
        new Country("FIN", "Finland"),
        new Country("FRA", "France"),
        new Country("GUF", "French Guiana"),
        new Country("PYF", "French Polynesia"),
        new Country("ATF", "French Southern Territories"),
        new Country("GAB", "Gabon"),
        new Country("GMB", "Gambia"),
        new Country("GEO", "Georgia"),
        new Country("DEU", "Germany"),
        new Country("GHA", "Ghana"),
        new Country("GIB", "Gibraltar"),
        new Country("GRC", "Greece"),
        new Country("GRL", "Greenland"),
        new Country("GRD", "Grenada"),
        new Country("GLP", "Guadeloupe"),
        new Country("GUM", "Guam"),
        new Country("GTM", "Guatemala"),
        new Country("GGY", "Guernsey"),
        new Country("GIN", "Guinea"),
        new Country("GNB", "Guinea-Bissau"),
        new Country("GUY", "Guyana"),
        new Country("HTI", "Haiti"),
        new Country("HMD", "Heard Island and McDonald Islands"),
        new Country("VAT", "Holy See"),
        new Country("HND", "Honduras"),
        new Country("HKG", "Hong Kong"),
        new Country("HUN", "Hungary"),
        new Country("ISL", "Iceland"),
        new Country("IND", "India"),
        new Country("IDN", "Indonesia"),
        new Country("IRN", "Iran"),
        new Country("IRQ", "Iraq"),
        new Country("IRL", "Ireland"),
        new Country("IMN", "Isle of Man"),
        new Country("ISR", "Israel"),
        new Country("ITA", "Italy"),
        new Country("JAM", "Jamaica"),
        new Country("JPN", "Japan"),
        new Country("JEY", "Jersey"),
        new Country("JOR", "Jordan"),
        new Country("KAZ", "Kazakhstan"),
        new Country("KEN", "Kenya"),
        new Country("KIR", "Kiribati"),
        new Country("PRK", "Korea (North)"),
        new Country("KOR", "Korea (South)"),
        new Country("RKS", "Kosovo"),
        new Country("KWT", "Kuwait"),
        new Country("KGZ", "Kyrgyzstan"),
        new Country("LAO", "Laos"),
        new Country("LVA", "Latvia"),
        new Country("LBN", "Lebanon"),
        new Country("LSO", "Lesotho"),
        new Country("LBR", "Liberia"),
        new Country("LBY", "Libya"),
        new Country("LIE", "Liechtenstein"),
        new Country("LTU", "Lithuania"),
        new Country("LUX", "Luxembourg"),
        new Country("MAC", "Macao"),
        new Country("MDG", "Madagascar"),
        new Country("MWI", "Malawi"),
        new Country("MYS", "Malaysia"),
        new Country("MDV", "Maldives"),
        new Country("MLI", "Mali"),
        new Country("MLT", "Malta"),
        new Country("MHL", "Marshall Islands"),
        new Country("MTQ", "Martinique"),
        new Country("MRT", "Mauritania"),
        new Country("MUS", "Mauritius"),
        new Country("MYT", "Mayotte"),
        new Country("MEX", "Mexico"),
        new Country("FSM", "Micronesia"),
        new Country("MDA", "Moldova"),
        new Country("MCO", "Monaco"),
        new Country("MNG", "Mongolia"),
        new Country("MNE", "Montenegro"),
        new Country("MSR", "Montserrat"),
        new Country("MAR", "Morocco"),
        new Country("MOZ", "Mozambique"),
        new Country("MMR", "Myanmar"),
        new Country("NAM", "Namibia"),
        new Country("NRU", "Nauru"),
        new Country("NPL", "Nepal"),
        new Country("NLD", "Netherlands"),
        new Country("NCL", "New Caledonia"),
        new Country("NZL", "New Zealand"),
        new Country("NIC", "Nicaragua"),
        new Country("NER", "Niger"),
        new Country("NGA", "Nigeria"),
        new Country("NIU", "Niue"),
        new Country("NFK", "Norfolk Island"),
        new Country("MKD", "North Macedonia"),
        new Country("MNP", "Northern Mariana Islands"),
        new Country("NOR", "Norway"),
        new Country("OMN", "Oman"),
        new Country("PAK", "Pakistan"),
        new Country("PLW", "Palau"),
        new Country("PSE", "Palestine"),
        new Country("PAN", "Panama"),
        new Country("PNG", "Papua New Guinea"),
        new Country("PRY", "Paraguay"),
        new Country("PER", "Peru"),
        new Country("PHL", "Philippines"),
        new Country("PCN", "Pitcairn"),
        new Country("POL", "Poland"),
        new Country("PRT", "Portugal"),
        new Country("PRI", "Puerto Rico"),
        new Country("QAT", "Qatar"),
        new Country("REU", "Réunion"),
        new Country("ROU", "Romania"),
        new Country("RUS", "Russia"),
        new Country("RWA", "Rwanda"),
        new Country("BLM", "Saint Barthélemy"),
        new Country("SHN", "Saint Helena"),
        new Country("KNA", "Saint Kitts and Nevis"),
        new Country("LCA", "Saint Lucia"),
        new Country("MAF", "Saint Martin"),
        new Country("SPM", "Saint Pierre and Miquelon"),
        new Country("VCT", "Saint Vincent and the Grenadines"),
        new Country("WSM", "Samoa"),
        new Country("SMR", "San Marino"),
        new Country("STP", "São Tomé and Príncipe"),
        new Country("SAU", "Saudi Arabia"),
        new Country("SEN", "Senegal"),
        new Country("SRB", "Serbia"),
        new Country("SYC", "Seychelles"),
        new Country("SLE", "Sierra Leone"),
        new Country("SGP", "Singapore"),
        new Country("SXM", "Sint Maarten"),
        new Country("SVK", "Slovakia"),
        new Country("SVN", "Slovenia"),
        new Country("SLB", "Solomon Islands"),
        new Country("SOM", "Somalia"),
        new Country("ZAF", "South Africa"),
        new Country("SGS", "South Georgia and the South Sandwich Islands"),
        new Country("SSD", "South Sudan"),
        new Country("ESP", "Spain"),
        new Country("LKA", "Sri Lanka"),
        new Country("SDN", "Sudan"),
        new Country("SUR", "Suriname"),
        new Country("SJM", "Svalbard and Jan Mayen"),
        new Country("SWE", "Sweden"),
        new Country("CHE", "Switzerland"),
        new Country("SYR", "Syria"),
        new Country("TWN", "Taiwan"),
        new Country("TJK", "Tajikistan"),
        new Country("TZA", "Tanzania"),
        new Country("THA", "Thailand"),
        new Country("TLS", "Timor-Leste"),
        new Country("TGO", "Togo"),
        new Country("TKL", "Tokelau"),
        new Country("TON", "Tonga"),
        new Country("TTO", "Trinidad and Tobago"),
        new Country("TUN", "Tunisia"),
        new Country("TUR", "Türkiye"),
        new Country("TKM", "Turkmenistan"),
        new Country("TCA", "Turks and Caicos Islands"),
        new Country("TUV", "Tuvalu"),
        new Country("UGA", "Uganda"),
        new Country("UKR", "Ukraine"),
        new Country("ARE", "United Arab Emirates"),
        new Country("GBR", "United Kingdom"),
        new Country("USA", "United States"),
        new Country("UMI", "United States Minor Outlying Islands"),
        new Country("URY", "Uruguay"),
        new Country("UZB", "Uzbekistan"),
        new Country("VUT", "Vanuatu"),
        new Country("VEN", "Venezuela"),
        new Country("VNM", "Viet Nam"),
        new Country("VGB", "Virgin Islands (British)"),
        new Country("VIR", "Virgin Islands (US)"),
        new Country("WLF", "Wallis and Futuna"),
        new Country("ESH", "Western Sahara"),
        new Country("YEM", "Yemen"),
        new Country("ZMB", "Zambia"),
        new Country("ZWE", "Zimbabwe"),
    };

    /// <summary>
    /// C# runs static initializers in textual order, so All must stay declared above this line or
    /// ToDictionary would read a null list. ToDictionary throws on a repeated key, so a code added
    /// twice, even in different case, fails the whole type's initialization. OrdinalIgnoreCase lets
    /// "gbr" find the same entry as "GBR".
    /// </summary>
    private static readonly Dictionary<string, Country> ByCode =
        All.ToDictionary(c => c.Code, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Names must be unique ignoring case, for the same reason as codes. Ordinal comparison folds
    /// case but keeps accents. "Aland Islands" therefore does not match "Åland Islands", and "Cote
    /// d'Ivoire" does not match "Côte d'Ivoire". An unaccented spelling only resolves if it is
    /// added to Aliases, as "Ivory Coast" is.
    /// </summary>
    private static readonly Dictionary<string, Country> ByName =
        All.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);

    /// <summary>Ways a country is written that are not its ISO short name, mapped to its code.</summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["D"] = "DEU",
        ["GBD"] = "GBR",
        ["GBN"] = "GBR",
        ["GBO"] = "GBR",
        ["GBP"] = "GBR",
        ["GBS"] = "GBR",
        ["UK"] = "GBR",
        ["Great Britain"] = "GBR",
        ["Britain"] = "GBR",
        ["US"] = "USA",
        ["United States of America"] = "USA",
        ["America"] = "USA",
        ["Vietnam"] = "VNM",
        ["Turkey"] = "TUR",
        ["Czech Republic"] = "CZE",
        ["Swaziland"] = "SWZ",
        ["South Korea"] = "KOR",
        ["Republic of Korea"] = "KOR",
        ["North Korea"] = "PRK",
        ["Burma"] = "MMR",
        ["Macedonia"] = "MKD",
        ["Ivory Coast"] = "CIV",
        ["Cape Verde"] = "CPV",
        ["Russian Federation"] = "RUS",
        ["People's Republic of China"] = "CHN",
        ["Philippine"] = "PHL",
        ["Aotearoa"] = "NZL",
    };

    /// <summary>The country with this ISO alpha-3 code, or null if there is no such code.</summary>
    public static Country? ByIsoCode(string code) =>
        code is { Length: > 0 } && ByCode.TryGetValue(code.Trim(), out var country) ? country : null;

    /// <summary>
    /// The country a person's free text names, by code, by name or by a known alias (a full stop or
    /// comma at the end is forgiven), or null.
    /// </summary>
    public static Country? Find(string? printed)
    {
        // Null and empty stop here. Whitespace-only text passes this check but trims to an empty
        // string, which no dictionary holds as a key, so it also ends in null.
        if (printed is not { Length: > 0 })
        {
            return null;
        }
        // Whitespace is trimmed before the trailing full stops and commas, and not after them. "
        // Germany., " becomes "Germany" and matches. "Germany ." becomes "Germany " with a space
        // left at the end, and matches nothing. Inner punctuation stays, so "U.S." becomes "U.S"
        // and not "US".
        var text = printed.Trim().TrimEnd('.', ',');
        // Codes are tried first. A text that is both a code and an alias or name therefore
        // resolves as the code. For example, "deu" returns the Germany entry without reaching the
        // later lookups.
        if (ByCode.TryGetValue(text, out var byCode))
        {
            return byCode;
        }
        // Only the whole short name matches, apart from case. "United Kingdom" hits here, while
        // "Great Britain" falls through to the alias lookup.
        if (ByName.TryGetValue(text, out var byName))
        {
            return byName;
        }
        // The indexer throws KeyNotFoundException when an alias names a code that All lacks. Each
        // alias target therefore has to be a code in the list, as every current one is. For
        // example, "Britain" maps to "GBR", which returns the United Kingdom entry. An alias that
        // equals a code or name is never reached, because those lookups run first.
        return Aliases.TryGetValue(text, out var code) ? ByCode[code] : null;
    }

    /// <summary>The ISO short name of this code for a person to read, or the code itself when it is not in the list.</summary>
    public static string NameOf(string? code) => ByIsoCode(code)?.Name ?? (code ?? string.Empty);
}
