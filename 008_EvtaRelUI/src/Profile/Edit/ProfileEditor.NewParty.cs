using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Cryptography;
using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Documents;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Help;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>One row of the editable contacts grid.</summary>
    private sealed record ContactEntry(int? Id, TextField Value, SelectField Type, SelectField Primary, TextField Label);

    /// <summary>The fields for a new payee, by route: an independent contractor, a company or a payroll bureau.</summary>
    private sealed class NewParty
    {
        public required TextField FirstName { get; init; }
        public required TextField LastName { get; init; }
        public required TextField Mobile { get; init; }
        public required TextField Email { get; init; }
        public required DateField DateOfBirth { get; init; }
        public required SelectField Police { get; init; }
        public required TextField PoliceReference { get; init; }
        public required SelectField Permitted { get; init; }
        public required TextField CompanyName { get; init; }
        public required TextField TradingName { get; init; }
        public required TextField ContactPerson { get; init; }
        public required TextField ContactPhone { get; init; }
        public required TextField ContactEmail { get; init; }
        public required AddressField Address { get; init; }
        public required TextField BureauName { get; init; }
        public required DateField FirstEmployeeStart { get; init; }
        public required TextField BureauContact { get; init; }
        public required TextField BureauPhone { get; init; }
        public required TextField BureauEmail { get; init; }
        public required AddressField BureauAddress { get; init; }

        /// <summary>The client's own names, and whether a payee is being created; set by the payment form.</summary>
        public (TextField First, TextField Last, Func<bool> Creating)? Own { get; set; }

        /// <summary>The first name of whom the account is for: the one typed while a payee is created, else the client's.</summary>
        public TextField First => Own is { } own && !own.Creating() ? own.First : FirstName;

        /// <summary>The last name of whom the account is for: the one typed while a payee is created, else the client's.</summary>
        public TextField Last => Own is { } own && !own.Creating() ? own.Last : LastName;

        /// <summary>How the payee signs: as the company once a company name is given, else in their own name.</summary>
        public LockedField SignAs => new("Signs as", CompanyName.Blank is null ? "In their own name" : PayeeRouteRules.SignAsCompany);

        /// <summary>
        /// Any route other than bureau or contractor falls through to the company name.
        /// </summary>
        public string Name(PayeeRoute route) => route switch
        {
            PayeeRoute.PayrollBureau => BureauName.Value.Trim(),
            PayeeRoute.Contractor => (FirstName.Value + " " + LastName.Value).Trim(),
            _ => CompanyName.Value.Trim(),
        };

        /// <summary>Says what has been left out or is wrong for the route, or null when the payee can be created.</summary>
        public string? Refusal(PayeeRoute route, Func<string, string?> holderOf, string ird)
        {
            switch (route)
            {
                case PayeeRoute.Contractor:
                    if (FirstName.Blank is null) return "Give the contractor's first name.";
                    if (LastName.Blank is null) return "Give the contractor's last name.";
                    // Both are required together; the single message covers either one being
                    // blank.
                    if (Mobile.Blank is null || Email.Blank is null) return "An independent contractor needs a mobile and an email — a remittance goes to one and a query to the other.";
                    if (!DateOfBirth.TryParse(out _)) return "A date of birth reads like 12 March 1984.";
                    // PrimaryNo stands as the "no" answer here; any other selection, including
                    // nothing picked, is refused, so the contractor must answer one way or the
                    // other.
                    if (Permitted.Selected != "Yes" && Permitted.Selected != PrimaryNo) return @"Say whether they are permitted to work in NZ as a contractor.";
                    break;
                case PayeeRoute.Company:
                    if (CompanyName.Blank is null) return "Give the company's legal name.";
                    if (ContactPerson.Blank is null) return "Name the company's contact person.";
                    if (ContactPhone.Blank is null) return "Give the contact's phone number.";
                    if (ContactEmail.Blank is null) return "Give the contact's email address.";
                    break;
                case PayeeRoute.PayrollBureau:
                    if (BureauName.Blank is null) return "Give the payroll bureau's name.";
                    // A date that parses can still be empty, so a null start date is refused as
                    // well as an unreadable one.
                    if (!FirstEmployeeStart.TryParse(out var started) || started is null) return "Give the first support worker's start date.";
                    // Unlike the contractor, a bureau passes with either a phone or an email; only
                    // both blank is refused.
                    if (BureauPhone.Blank is null && BureauEmail.Blank is null) return "A payroll bureau needs a phone number or an email address — one is enough.";
                    break;
            }

            // The holder check runs before the check-digit check, so a number already on the
            // register is reported as a duplicate even before its digits are validated.
            if (PayeeRouteRules.CarriesIrd(route))
            {
                // holderOf gets the IRD number as typed; a non-null result names the existing
                // record that holds it.
                var holder = holderOf(ird);
                if (holder != null) return $"IRD {IrdNumberRules.AsIrdPrints(ird)} belongs to {holder}, already on this provider's register. Change the payee and use their record — a second record for the same contractor splits their claims across two payees.";
                if (!IrdNumberRules.IsValid(ird)) return $"IRD {ird} is not a valid IRD number — the check digit does not match. Read it back from their invoice or their IRD letter.";
            }

            // The address has to be one picked from the list so it can be mapped.
            // A bureau gets one only if they gave one.
            var addressField = AddressFor(route);
            // For a bureau an empty address is allowed and skips the confirmation check; any other
            // route must confirm its address even when it is blank.
            if (route != PayeeRoute.PayrollBureau || addressField.Value.Trim().Length > 0)
            {
                if (!addressField.IsConfirmed)
                {
                    // Touch runs before the refusal is returned, so the address field is marked as
                    // visited when the form is refused.
                    addressField.Touch();
                    return "Pick the address from the list so it can be mapped.";
                }
            }

            // Null means every check for the route passed and Request can be built.
            return null;
        }

        private AddressField AddressFor(PayeeRoute route) =>
            route == PayeeRoute.PayrollBureau ? BureauAddress : Address;

        public NewPayeeRequest Request(PayeeRoute route, string ird)
        {
            var isContractor = route == PayeeRoute.Contractor;
            var isBureau = route == PayeeRoute.PayrollBureau;

            // Only the company and bureau routes use this split; a contractor's first and last
            // names come from their own fields.
            var (first, last) = PayeePrefillRules.SplitPersonName(isBureau ? BureauContact.Value : ContactPerson.Value);

            // The parse results are not checked; whatever TryParse leaves in born or began is
            // sent, so Refusal is expected to have passed first.
            DateOfBirth.TryParse(out var born);
            FirstEmployeeStart.TryParse(out var began);

            var addressField = AddressFor(route);

            // Each field is filled only for the routes that use it and left null for the rest, so
            // values typed under another route are not sent.
            return new NewPayeeRequest
            {
                IsCompany = !isContractor,
                Kind = PayeeRouteRules.KindOf(route).GetValueOrDefault(),
                CompanyName = isContractor ? null : isBureau ? BureauName.Blank : CompanyName.Blank,
                TradingName = route == PayeeRoute.Company ? TradingName.Blank : null,
                PayrollBureauName = isBureau ? BureauName.Blank : null,
                FirstEmployeeStartDate = isBureau ? began : null,
                AuthorisedAsContractor = isContractor ? Permitted.Selected == "Yes" : null,
                FirstName = isContractor ? FirstName.Blank : Trimmed(first),
                LastName = isContractor ? LastName.Blank : Trimmed(last),
                IRDNumber = PayeeRouteRules.CarriesIrd(route) ? ird.Trim() : null,
                Mobile = isContractor ? Mobile.Blank : isBureau ? BureauPhone.Blank : ContactPhone.Blank,
                Email = isContractor ? Email.Blank : isBureau ? BureauEmail.Blank : ContactEmail.Blank,
                Address = !addressField.IsConfirmed ? null : new MeetingPlaceRequest
                {
                    Name = isContractor ? "Home" : "Business address",
                    AddressLine1 = addressField.Line1,
                    Suburb = addressField.Suburb,
                    City = addressField.City,
                    PostCode = addressField.PostCode,
                    Latitude = addressField.Latitude,
                    Longitude = addressField.Longitude,
                    IsDefault = true,
                },
                DateOfBirth = isContractor ? born : null,
                PoliceCheckStatus = isContractor ? PoliceCheckValue(Police.Selected) : null,
                PoliceCheckReference = isContractor && Police.Selected != "Not recorded" ? PoliceReference.Blank : null,
            };
        }

        /// <summary>
        /// Whitespace-only text becomes null rather than an empty string.
        /// </summary>
        private static string? Trimmed(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
    }

    /// <summary>One row of the codes grid.</summary>
    private sealed record CodeEntry(int? Id, SelectField Kind, SecretField Code, TextField Where);

    /// <summary>A select field over a list of ids: the selected id is the one at the picked index, or null when nothing is picked.</summary>
    private sealed record ReturningTeam(SelectField Field, IReadOnlyList<int> Ids)
    {
        /// <summary>
        /// SelectedIndex indexes Ids directly, so Ids must hold one id per option in the same order
        /// as the field's options.
        /// </summary>
        public int? SelectedId => Field.SelectedIndex < 0 ? null : Ids[Field.SelectedIndex];
    }

    /// <summary>A disability type select together with the values behind its options.</summary>
    private sealed class DisabilityTypeField
    {
        /// <summary>
        /// Holds one value per option of the field, in the same order; a null entry makes Picked
        /// null even when an option is picked.
        /// </summary>
        private readonly ResidentialDisabilityType?[] values;

        public DisabilityTypeField(SelectField field, ResidentialDisabilityType?[] values)
        {
            this.values = values;
            Field = field;
        }

        public SelectField Field { get; }

        /// <summary>What is picked, or null while nothing is picked.</summary>
        public ResidentialDisabilityType? Picked => Field.SelectedIndex < 0 ? null : values[Field.SelectedIndex];

        /// <summary>Whether the value has been seeded.</summary>
        public bool Seeded { get; set; }
    }

    /// <summary>A taxi place tick, with the place it matched and the place it added.</summary>
    private sealed class TaxiPlaceKeep
    {
        public TaxiPlaceKeep(ToggleField toggle) => Toggle = toggle;

        public ToggleField Toggle { get; }

        public string? Matched { get; set; }
        public string? Added { get; set; }
    }
}
