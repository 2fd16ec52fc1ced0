namespace Raldalio.Application.DTOs.InvitationCodes;

using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

/// <summary>
/// Request to complete a self-serve registration using an invitation code.
/// </summary>
/// <param name="Code">The invitation code.</param>
/// <param name="FirstName">Personal first name (Individual users).</param>
/// <param name="LastName">Personal last name (Individual users).</param>
/// <param name="PreferredName">Preferred name / nickname (Individual users).</param>
/// <param name="Phone">Contact phone number.</param>
/// <param name="DateOfBirth">Date of birth (Individual users).</param>
/// <param name="Gender">Gender identity (Individual users).</param>
/// <param name="PreferredCommunication">How the user prefers to be contacted.</param>
/// <param name="AddressStreetNumber">Street address number.</param>
/// <param name="AddressStreetName">Street name.</param>
/// <param name="AddressLine2">Address line 2 (e.g. Building, Door number).</param>
/// <param name="AddressSuburb">Suburb.</param>
/// <param name="AddressCity">City.</param>
/// <param name="AddressPostCode">Postal code.</param>
/// <param name="LanguageIds">List of language IDs.</param>
/// <param name="NhiNumber">NHI number (Individual users).</param>
/// <param name="BusinessName">Business/Company name (Business/Supplier users).</param>
/// <param name="IrdNumber">NZ IRD number (Supplier users).</param>
public record CompleteRegistrationRequest(
    string Code,
    string? FirstName = null,
    string? LastName = null,
    string? PreferredName = null,
    string? Phone = null,
    DateTime? DateOfBirth = null,
    Gender? Gender = null,
    PreferredCommunicationType? PreferredCommunication = null,
    string? AddressStreetNumber = null,
    string? AddressStreetName = null,
    string? AddressLine2 = null,
    string? AddressSuburb = null,
    string? AddressCity = null,
    string? AddressPostCode = null,
    List<int>? LanguageIds = null,
    string? NhiNumber = null,
    string? BusinessName = null,
    string? IrdNumber = null
);
