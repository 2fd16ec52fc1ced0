/*
 * Holds one street address, optionally linked to a region and district with nullable coordinates,
 * and builds text views of it from whichever parts are filled in. StreetAddress joins number and
 * name, and DisplayAddress and MultiLineAddress both build on it, adding the second line, suburb
 * and a city line that carries the postcode. Only MultiLineAddress adds the country. HasAddress
 * tests street, suburb and city. Every view treats null, empty and whitespace-only parts alike, as
 * missing.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>Street address. Lat/lon nullable for POBox / rural address types.</summary>
public class Address
{
    public int Id { get; set; }
    public string? StreetNumber { get; set; }
    public string? StreetName { get; set; }
    public string? AddressLine2 { get; set; }
    /// <summary>
    /// MultiLineAddress leaves this default value out of its output, so only a different country is
    /// ever printed.
    /// </summary>
    public string Country { get; set; } = "New Zealand";
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public int? RegionId { get; set; }
    public virtual Region? Region { get; set; }
    public int? DistrictId { get; set; }
    public virtual District? District { get; set; }
    public string? PostCode { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }

    /// <summary>
    /// Returns "number name" when both are set, either part alone when only one is, and an empty
    /// string when neither is; e.g. "12" and "Main Rd" give "12 Main Rd", and a blank number with
    /// "Main Rd" gives "Main Rd".
    /// </summary>
    public string StreetAddress
    {
        get
        {
            if (string.IsNullOrWhiteSpace(StreetNumber) && string.IsNullOrWhiteSpace(StreetName))
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(StreetNumber))
            {
                return StreetName ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(StreetName))
            {
                return StreetNumber;
            }

            return $"{StreetNumber} {StreetName}";
        }
    }

    /// <summary>
    /// One comma-joined line that never includes the country. The postcode joins the city after a
    /// space, or stands alone when the city is blank; e.g. street "12 Main Rd", suburb "Central",
    /// city "Townsville", postcode "1010" give "12 Main Rd, Central, Townsville 1010".
    /// </summary>
    public string DisplayAddress
    {
        get
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(StreetAddress))
            {
                parts.Add(StreetAddress);
            }

            if (!string.IsNullOrWhiteSpace(AddressLine2))
            {
                parts.Add(AddressLine2);
            }

            if (!string.IsNullOrWhiteSpace(Suburb))
            {
                parts.Add(Suburb);
            }

            if (!string.IsNullOrWhiteSpace(City))
            {
                var cityPart = City;

                if (!string.IsNullOrWhiteSpace(PostCode))
                {
                    cityPart += $" {PostCode}";
                }

                parts.Add(cityPart);
            }
            else if (!string.IsNullOrWhiteSpace(PostCode))
            {
                parts.Add(PostCode);
            }

            return string.Join(", ", parts);
        }
    }

    /// <summary>
    /// Holds the same parts as DisplayAddress, but one per line, with the country as a last line
    /// when it is set and not the default; an address with nothing set yields an empty string.
    /// </summary>
    public string MultiLineAddress
    {
        get
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(StreetAddress))
            {
                parts.Add(StreetAddress);
            }

            if (!string.IsNullOrWhiteSpace(AddressLine2))
            {
                parts.Add(AddressLine2);
            }

            if (!string.IsNullOrWhiteSpace(Suburb))
            {
                parts.Add(Suburb);
            }

            var cityLine = string.Empty;

            if (!string.IsNullOrWhiteSpace(City))
            {
                cityLine = City;
            }

            if (!string.IsNullOrWhiteSpace(PostCode))
            {
                // Adds the separating space only after a city, so a postcode with no city becomes
                // the whole line rather than one with a leading space.
                cityLine += string.IsNullOrWhiteSpace(cityLine) ? PostCode : $" {PostCode}";
            }

            if (!string.IsNullOrWhiteSpace(cityLine))
            {
                parts.Add(cityLine);
            }

            if (!string.IsNullOrWhiteSpace(Country) && Country != "New Zealand")
            {
                parts.Add(Country);
            }

            return string.Join(Environment.NewLine, parts);
        }
    }

    /// <summary>
    /// True only if street, suburb or city has text; a record holding just AddressLine2, a postcode
    /// or coordinates reads as having no address.
    /// </summary>
    public bool HasAddress
    {
        get
        {
            return !string.IsNullOrWhiteSpace(StreetAddress) ||
                   !string.IsNullOrWhiteSpace(Suburb) ||
                   !string.IsNullOrWhiteSpace(City);
        }
    }
}
