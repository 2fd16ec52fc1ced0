using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.Offline.Copy;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.Enums;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.People;
using UserType = Raldalio.Core.Enums.UserType;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// The copy's own gate decides what crosses into a page's shape: a filled section is the DTO the
/// page reads from the live endpoint, a withheld one is absent. The people list's row is
/// the list entity itself — staff, client and business in one row set.
/// </summary>
public static class CopyTranslators
{
    /// <summary>The most an offline sitting may wait before it locks.</summary>
    public const int SittingLockCapMinutes = 30;

    /// <summary>
    /// The person the copy shows, in the record-detail shape. A section the operator cannot read is
    /// absent, not blank.
    /// </summary>
    public static UserDetailDto Person(CopyBundleView view, IReadOnlySet<string>? drawnByThePage = null)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!view.IsReadableKind) { throw CopyReadFailures.NotInCopy(); }
        // Any stamped section the page draws that the copy withheld refuses the whole person, so a
        // page never renders with a section silently missing.
        if (WithheldFromThePage(view, drawnByThePage).Count > 0) { throw CopyReadFailures.NotInCopy(); }
        var person = view.Person;
        var sections = SectionsOf(view);

        // Each mirrored field is filled only when its rule names no section or a section the copy
        // serves; a field whose section is withheld stays at its default.
        var detail = (UserDetailDto)CopyMirror.Build(typeof(UserDetailDto), sections, rule => Holds(view, rule));
        detail.Id = person.PersonId;
        // Any kind other than "business" is shown as a client here, including staff rows, since
        // only client and business records have detail pages.
        detail.UserType = person.Kind == "business" ? UserType.Business : UserType.Client;
        // A copy is read-only, so the record is never editable and always shown as active,
        // whatever the live record says.
        detail.CanEdit = false;
        detail.IsActive = true;
        detail.Status = UserStatus.Active;

        if (person.Kind == "client")
        {
            var client = (ServiceClientDetailsDto)CopyMirror.Build(
                typeof(ServiceClientDetailsDto), sections, rule => ForKind(rule, "client") && Holds(view, rule));
            // The mental section stays visible as a flag even when withheld, so the page can say
            // it is hidden; its entries are then an empty list rather than null.
            var mental = view.Readable("mental");
            client.MentalHealthVisible = mental;
            if (!mental) { client.MentalHealthEntries = new List<HealthEntryDto>(); }
            // Counts come from the information section only when it is readable, so a withheld
            // section shows zero contacts and zero places, not its real counts.
            var information = view.Readable("information") ? person.Information : null;
            client.ContactCount = information?.Contacts.Count ?? 0;
            client.MeetingPlaceCount = information?.MeetingPlaces.Count ?? 0;
            detail.ServiceClientDetails = client;
        }
        else
        {
            detail.ClientDetails = (ClientDetailsDto)CopyMirror.Build(
                typeof(ClientDetailsDto), sections, rule => ForKind(rule, "business") && Holds(view, rule));
        }
        return detail;
    }

    /// <summary>
    /// The stamped sections the page needs but the copy does not serve: all of them when the copy
    /// has no holder, otherwise those the holder may read but the copy withheld.
    /// </summary>
    public static IReadOnlyList<string> WithheldFromThePage(
        CopyBundleView view, IReadOnlySet<string>? drawnByThePage = null)
    {
        ArgumentNullException.ThrowIfNull(view);
        IReadOnlyList<string> candidates = view.Person.Kind == "client"
            ? new[] { "information", "health" }
            : new[] { "information" };
        // A section the page already draws from elsewhere is never reported as withheld.
        return candidates.Where(section =>
                drawnByThePage is null || !drawnByThePage.Contains(section))
            .Where(section => view.Holder is null
                || (view.HolderHolds(CopySections.Gate(section))
                    && !view.Readable(section)))
            .ToList();
    }

    /// <summary>The what-you-can-see strip, from the sections the host stamped.</summary>
    public static ProfileRecordAccessDto RecordAccess(CopyBundleView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!view.IsReadableKind) { throw CopyReadFailures.NotInCopy(); }
        return new ProfileRecordAccessDto
        {
            Sections = RecordSections.Gateable.Select(section => new ProfileSectionAccessDto
            {
                Key = section.Key,
                Label = section.Label,
                Centre = section.Centre,
                State = StateOf(section, view),
            }).ToList(),
        };
    }

    /// <summary>
    /// The client's notes page: the categories and the writable tiers belong to the reference
    /// bundle; the notes themselves are the filter twins.
    /// </summary>
    public static PersonNotesDto Notes(CopyBundleView view, CopyReference? reference)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!view.IsReadableKind || !view.Readable("notes")) { throw CopyReadFailures.NotInCopy(); }
        var data = view.Person.Notes;
        return new PersonNotesDto
        {
            Notes = data.Notes.Select(note => CopyMirror.FromTwin<PersonNoteDto>(note)).ToList(),
            // No reference bundle: an empty drop-down.
            Categories = reference?.NoteCategories
                .Select(c => new NoteCategoryOptionDto { Id = c.Id, Name = c.Name })
                .ToList() ?? new List<NoteCategoryOptionDto>(),
            // The tiers the operator may write at.
            WritableTiers = reference is null || view.Holder is null ? new List<NoteTierOptionDto>()
                : reference.NoteTiers
                    .Where(t => NoteTierRules.CanWriteAt(t.Rank, view.Holder.NoteTierReach))
                    .Select(t => new NoteTierOptionDto { Id = t.Id, Name = t.Name, Rank = t.Rank })
                    .ToList(),
            CanAdd = false,
        };
    }

    /// <summary>The client's meeting places, in the page's own shape — the twin's own fields carry the place.</summary>
    public static List<MeetingPlaceDto> MeetingPlaces(CopyBundleView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!view.IsReadableKind || !view.Readable("information"))
        {
            // The meeting places live inside the information section, so they are refused whenever
            // that section is withheld.
            throw CopyReadFailures.NotInCopy();
        }
        return view.Person.Information.MeetingPlaces
            .Select(place =>
            {
                var dto = CopyMirror.FromTwin<MeetingPlaceDto>(place);
                // The twin carries the place only, so the owner id is set from the copy's person.
                dto.UserId = view.Person.PersonId;
                return dto;
            })
            .ToList();
    }

    /// <summary>The client's plan in the editor's intake shape.</summary>
    public static ClientPlanReadDto Plan(CopyBundleView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        if (!view.IsReadableKind || !view.Readable("plans")) { throw CopyReadFailures.NotInCopy(); }
        // A plan that belongs to another person's record is not in the copy.
        if (view.Person.Plan.ClientId != view.Person.PersonId) { throw CopyReadFailures.NotInCopy(); }
        return CopyMirror.FromTwin<ClientPlanReadDto>(view.Person.Plan);
    }

    /// <summary>
    /// One row of the people list — the list entity itself, in the same cell shape the endpoint
    /// serves, so the page's cells read it as they read a live row.
    /// </summary>
    public static UserListDto PeopleRow(CopyDirectoryRow row, CopyReference? reference)
    {
        ArgumentNullException.ThrowIfNull(row);
        var staff = row.Kind == "staff";
        var userType = row.Kind switch
        {
            "staff" => UserType.Staff,
            "business" => UserType.Business,
            _ => UserType.Client,
        };
        // A staff roster cell's authority is the band the catalogue knows for its position; a
        // position the catalogue does not carry is the bottom band.
        var authority = staff ? BandOf(row.PositionName, reference) : AuthorityLevel.Client;

        // Arguments are positional and must follow the record's parameter order; a shift in one
        // position silently lands a value in the wrong cell.
        return new UserListDto(
            row.PersonId,
            null,
            row.FullName,
            null,
            string.Empty,
            staff ? row.WorkPhone : null,
            null,
            userType,
            0,
            row.PositionName ?? string.Empty,
            authority,
            row.Kind == "client" ? row.NHINumber : null,
            null,
            true,
            UserStatus.Active,
            null,
            null,
            null,
            null,
            null,
            [],
            [],
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            [],
            row.TeamIds.ToList(),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            false,
            false,
            false,
            false,
            false,
            row.HasBundle,
            staff ? row.PositionName : null,
            null,
            null,
            null);
    }

    /// <summary>
    /// The screen's permission-shape answer: its capability keys and the operator's record
    /// flags, all switched off in a copy.
    /// </summary>
    public static UserPermissionsDto Permissions(CopyHolder holder)
    {
        ArgumentNullException.ThrowIfNull(holder);
        var dto = UserPermissionsDto.FromPermissions(
            holder.HolderUserId,
            holder.RoleName,
            holder.RoleRank,
            holder.Keys.ToList(),
            isSuperAdmin: false,
            administers: null);
        // Every action flag is off because nothing done in a copy can be sent back.
        dto.DecidesAccessRequests = false;
        dto.ReachesHouse = false;
        dto.MedicationsOn = false;
        dto.RosteredPosition = false;
        // The sitting's own modules, without the two medication gates.
        dto.Modules = SittingModules(holder.Modules);
        // The stamp goes with the modules it describes.
        dto.ModulesStamp = dto.Modules is null ? null : holder.ModulesStamp;
        return dto;
    }

    /// <summary>
    /// The sitting's own module keys minus the two medication gates. Each key resolves through
    /// the one catalogue.
    /// </summary>
    private static string[]? SittingModules(IReadOnlyList<string>? modules)
    {
        // Null means no module list at all and is kept as null; an empty list stays empty.
        if (modules is null) { return null; }
        return modules
            .Where(key => ModuleCatalog.ByKeyOrAlias(key?.Trim())?.Key
                is not ("APPOINTMENTS" or "MEDICATIONS"))
            .ToArray();
    }

    /// <summary>The workstation's own display settings, from the store.</summary>
    public static UserPreferencesDto Look(CopyHolder holder)
    {
        ArgumentNullException.ThrowIfNull(holder);
        return new UserPreferencesDto
        {
            Theme = holder.Look.Theme,
            AccentName = holder.Look.Accent,
            FontScale = holder.Look.Scale,
            FontFamily = holder.Look.Typeface,
        };
    }

    /// <summary>
    /// The tenant's name and the most a sitting may wait before it locks, from the copy's holder.
    /// </summary>
    public static TenantSettingsDto LockMinutes(CopyHolder holder)
    {
        ArgumentNullException.ThrowIfNull(holder);
        return new TenantSettingsDto
        {
            OrganizationName = holder.TenantName,
            ScreenLockMinutes = SittingLockMinutes(holder.IdleLockMinutes),
        };
    }

    /// <summary>
    /// The organisation's own setting, capped at what an offline sitting allows — "never" is not
    /// an answer to a session the user cannot reinstate.
    /// </summary>
    public static int SittingLockMinutes(int organisationMinutes)
    {
        // Zero from the rules means never lock, which a sitting cannot allow. For example, 0
        // becomes 30, 45 becomes 30, and 10 stays 10.
        var minutes = ScreenLockRules.Minutes(organisationMinutes);
        return minutes == 0 || minutes > SittingLockCapMinutes
            ? SittingLockCapMinutes
            : minutes;
    }

    /// <summary>The preference pick-lists, from the bundle.</summary>
    public static List<RegionDto> Regions(CopyReference reference)
        => reference.Regions.Select(r => new RegionDto(r.Id, r.Name, r.Code, r.DisplayOrder)).ToList();

    /// <summary>The languages pick-list, from the bundle.</summary>
    public static List<LanguageDto> Languages(CopyReference reference)
        => reference.Languages.Select(l => new LanguageDto(l.Id, l.Name, l.ISO639Code, l.DisplayOrder, l.IsActive)).ToList();

    /// <summary>The ethnicities pick-list, from the bundle.</summary>
    public static List<EthnicityDto> Ethnicities(CopyReference reference)
        => reference.Ethnicities.Select(e => new EthnicityDto(e.Id, e.Name, e.Type)).ToList();

    /// <summary>The positions pick-list, from the bundle.</summary>
    public static List<RoleNameDto> Positions(CopyReference reference)
        => reference.Positions.Select(p => new RoleNameDto(p.Id, p.RoleName, p.AuthorityLevel)).ToList();

    /// <summary>The disabilities pick-list, from the bundle.</summary>
    public static List<DisabilityDto> Disabilities(CopyReference reference)
        => reference.Disabilities
            .Select(d => new DisabilityDto(d.Id, d.Name, d.Type, d.Description, d.DisplayOrder, d.IsActive, d.TypeName))
            .ToList();

    // --- the filled sections ---------------------------------------------------------

    private static System.Func<System.Type, object?> SectionsOf(CopyBundleView view) => type =>
    {
        if (type == typeof(CopyIdentity)) { return view.Person.Identity; }
        // Returning null for a withheld section leaves every field mirrored from it unfilled, on
        // top of the per-rule check.
        if (type == typeof(CopyInformation)) { return view.Readable("information") ? view.Person.Information : null; }
        if (type == typeof(CopyHealth)) { return view.Readable("health") ? view.Person.Health : null; }
        if (type == typeof(CopyMental)) { return view.Readable("mental") ? view.Person.Mental : null; }
        // Any other section type is never filled.
        return null;
    };

    private static bool Holds(CopyBundleView view, CopyFieldRule rule)
        => rule.Section is null || view.Readable(rule.Section);

    private static bool ForKind(CopyFieldRule rule, string kind)
        => rule.ForKind is null || rule.ForKind == kind;

    // --- the record-access strip -------------------------------------------------------

    private static string StateOf(RecordSection section, CopyBundleView view)
    {
        // A section is readable only when the copy both serves that kind of section and actually
        // holds it for this person.
        if (CopySections.IsServed(section.Key) && view.Readable(section.Key))
        {
            return Lower(SectionAccess.Readable);
        }
        // Without a holder the operator's own access is unknown, so nothing is marked hidden; such
        // sections fall through to "notincopy".
        if (view.Holder is not null && !view.HolderHolds(section))
        {
            // The operator does not hold this section.
            return Lower(SectionAccess.Hidden);
        }
        // Held, but withheld at the host or not a servable section at all.
        return "notincopy";
    }

    /// <summary>
    /// The strip's state strings are the enum names in lower case, for example "readable" and
    /// "hidden".
    /// </summary>
    private static string Lower(SectionAccess access) => access.ToString().ToLowerInvariant();

    private static AuthorityLevel BandOf(string? positionName, CopyReference? reference)
        => positionName is null
            ? AuthorityLevel.Regular
            : reference?.Positions.FirstOrDefault(p =>
                  string.Equals(p.RoleName, positionName, System.StringComparison.Ordinal))
                  ?.AuthorityLevel
              ?? AuthorityLevel.Regular;
}
