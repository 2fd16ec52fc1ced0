/*
 * Backs the profile editor's side drawers. Each drawer holds its field objects and a reference
 * back to the editor, checks its input, returns a message string to refuse a save or null when it
 * succeeds, and then calls the editor's API client. The meeting-place form checks the address and
 * any new access codes, creates or updates the place, and then sends its access codes as one list.
 * Saving or deleting a contact rebuilds the user's whole contact list from copies and sends it in
 * one call. The service-line and service-period drawers read picker selections, apply the editor's
 * rules, and derive the period drawer's visible fields, notes and tone from whichever line is
 * current.
 */
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Clients;
using Raldalio.Core.People;
using Raldalio.Core.Time;
using System.Text.Json;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
  {
  // ───────── Address drawer ─────────

  private sealed partial class MeetingPlaceForm
    {
    internal MeetingPlaceRequest Request()
      {
      // Region and district are matched to the editor's lists by display name. If the region has
      // no match but the district does, the region is taken from the district's RegionId, so a
      // form naming only a district whose RegionId is 4 still sends RegionId 4.
      RegionDto? pickedRegion = editor._regions.FirstOrDefault(r => r.Name == region.Value);
      DistrictDto? pickedDistrict = editor._districts.FirstOrDefault(d => d.Name == district.Value);
      pickedRegion ??= pickedDistrict is null ? null : editor._regions.FirstOrDefault(r => r.Id == pickedDistrict.RegionId);

      return new MeetingPlaceRequest
        {
        AddressType = type.SelectedIndex >= 0 ? typeValues![type.SelectedIndex] ?? MeetingPlaceAddressType.Resident : MeetingPlaceAddressType.Resident,
        Name = name.Value.Trim(),
        AddressLine1 = address.Line1,
        AddressLine2 = line2.Blank,
        Suburb = address.Suburb,
        City = address.City,
        PostCode = address.PostCode,
        Notes = notes.Blank,
        RegionId = pickedRegion?.Id,
        DistrictId = pickedDistrict?.Id,
        IsDefault = isDefault.Selected == "Yes",
        Latitude = address.Latitude,
        Longitude = address.Longitude,
        };
      }

    /// <summary>
    /// The refusal checks run before any API call, so a refused save changes nothing on the server.
    /// The address is then written before the codes because a new place needs the id the create
    /// call returns.
    /// </summary>
    internal async Task<string?> SaveAsync()
      {
      if (!address.IsConfirmed)
        {
        address.Touch();
        return "Pick the address from the list so it can be mapped.";
        }

      // Every new access code needs its code text before anything is saved.
      CodeEntry? blank = changesCodes ? codes.FirstOrDefault(c => c.Id is null && c.Code.Blank is null) : null;
      if (blank is not null)
        {
        blank.Code.Touch();
        return "Type the code for each new access code, or remove it.";
        }

      // The request is built once and used both for the create call and for the unchanged-form
      // comparison below.
      MeetingPlaceRequest request = Request();

      // Save the address first, and for a new place take the id it comes back with.
      int placeId = isNew
        ? await editor._apiClient.CreateMeetingPlaceAsync(user!.Id, request)
        : place!.Id;

      // An existing place is updated only when the serialized request differs from the text held
      // in opened, so reopening and saving an unchanged form sends no update.
      if (!isNew && JsonSerializer.Serialize(request) != opened)
        await editor._apiClient.UpdateMeetingPlaceAsync(placeId, request);

      // Codes are sent when the form has any or the place had some before, so removing every code
      // from a place that had codes still sends an empty list. For a new place, place is null, the
      // right-hand test is false, and an empty form sends nothing.
      if (changesCodes && (codes.Count > 0 || place?.AccessCodes.Count > 0))
        {
        // The complete set, in order.
        await editor._apiClient.SaveAccessCodesAsync(placeId, new SaveAccessCodesRequest
          {
          Codes = codes.Select(c => new AccessCodeInput
            {
            Id = c.Id,
            Kind = AccessCodeWords.Order[Math.Max(0, c.Kind.SelectedIndex)],
            Code = c.Code.Blank!,
            WhereItIs = c.Where.Blank,
            }).ToList(),
          });
        }

      return null;
      }
    }

  /// <summary>
  /// Ties one access-code entry to the form it sits in. Remove takes the entry out of the form's
  /// list, lays the form out again and marks the editor as edited.
  /// </summary>
  private sealed class CodeRemoval
    {
    public CodeEntry entry = null!;
    public MeetingPlaceForm drawer = null!;

    internal void Remove()
      {
      drawer.codes.Remove(entry);
      drawer.Layout();
      drawer.editor.Edited();
      }
    }

  // ───────── Contact drawer ─────────

  private sealed class ContactDrawer
    {
    public string key = null!;
    public SelectField relationship = null!;
    public TextField relationshipOther = null!;
    public SelectField emergency = null!;
    public TextField mobile = null!;
    public TextField work = null!;
    public TextField home = null!;
    public TextField email = null!;
    public UserDetailDto user = null!;
    public TextField name = null!;
    public ContactDto? contact;
    public SelectField primaryContact = null!;
    public ProfileEditor editor = null!;
    public bool isClient;
    public bool isNew;
    public AreaField notes = null!;
    public SelectField epa = null!;
    public SelectField? mailMerges;

    /// <summary>
    /// Contacts are matched by the string form of their Id, so key must hold that same text.
    /// </summary>
    internal bool IsKey(ContactDto c) => c.Id.ToString() == key;

    /// <summary>
    /// With no selection the relationship is Other; otherwise the index is read from
    /// RelationshipOptions, whose order must match the select's options.
    /// </summary>
    internal RelationshipType GetRelationship() => relationship.SelectedIndex < 0 ? RelationshipType.Other : RelationshipOptions[relationship.SelectedIndex];

    /// <summary>
    /// Returns the first rule that fails, checked in this order, or null when the contact can be
    /// saved. SaveAsync and AskBeforeSave both call it.
    /// </summary>
    internal string? Why()
      {
      RelationshipType picked = GetRelationship();

      if (picked.RequiresFreeText() && relationshipOther.Blank is null)
        return "That relationship needs to be spelled out in words.";

      if (emergency.Selected == "Yes" && !picked.IsFamily())
        return "Only a family relationship can be the emergency contact.";

      if (mobile.Blank is null && work.Blank is null && home.Blank is null && email.Blank is null)
        return "A contact needs at least one way to reach them.";

      return null;
      }

    /// <summary>
    /// Returns null when the form is invalid, leaving the refusal to SaveAsync, or when
    /// ClientOwnContact.Asks decides no question is needed. Otherwise it sets the editor's question
    /// title and button labels and returns the question body as newline-joined lines.
    /// </summary>
    internal string? AskBeforeSave()
      {
      if (Why() is not null)
        return null;

      ClientOwnContact.Names own = new(user.FirstName, user.LastName, user.FullName, user.AlsoKnownAs);
      var ownNumbers = user.PhoneNumbers.Select(p => p.Number).ToList();
      // The client's main email is appended to their listed emails, so a contact that reuses
      // either one counts as a match.
      var ownEmails = user.Emails.Select(e => e.Email).Append(user.Email).ToList();

      ClientOwnContact.Match match = ClientOwnContact.Compare(
          name.Value,
          [mobile.Blank, work.Blank, home.Blank],
          email.Blank,
          own, ownNumbers, ownEmails);

      // The stored contact is compared as well, so Asks can weigh what the contact already matched
      // before this edit.
      ClientOwnContact.Match asReturned = contact is null
        ? ClientOwnContact.Match.None
        : ClientOwnContact.Compare(
            contact.Name,
            [contact.MobilePhone, contact.WorkPhone, contact.HomePhone], contact.Email,
            own, ownNumbers, ownEmails);

      if (!ClientOwnContact.Asks(match, primaryContact.Selected == "Yes", contact?.IsPrimaryContact ?? false, asReturned))
        return null;

      // The preferred name is used when it is non-empty; otherwise the first name is used.
      string asking = user.PreferredName is { Length: > 0 } p ? p : user.FirstName;
      (string title, IReadOnlyList<string> body) = ClientOwnContact.Question(match, asking, name.Value);

      editor._saveQuestionTitle = title;
      editor._saveQuestionBack = "Go back";
      editor._saveQuestionConfirm = "Save anyway";

      return string.Join('\n', body);
      }

    internal async Task<string?> SaveAsync()
      {
      RelationshipType picked = GetRelationship();
      bool isEmergency = emergency.Selected == "Yes";
      // Only a client's contact can be primary; for anyone else the choice is ignored and false is
      // sent.
      bool isPrimary = isClient && primaryContact.Selected == "Yes";

      if (Why() is { } refuse)
        return refuse;

      // A whole-list save: every contact's fields are sent back.
      List<ContactDto> all = user.Contacts.Select(c => new ContactDto
        {
        Id = c.Id, Name = c.Name, Relationship = c.Relationship, RelationshipOther = c.RelationshipOther,
        Email = c.Email, MobilePhone = c.MobilePhone, WorkPhone = c.WorkPhone, HomePhone = c.HomePhone,
        HasDecisionMakingAuthority = c.HasDecisionMakingAuthority,
        IsEmergencyContact = c.IsEmergencyContact, IsPrimaryContact = c.IsPrimaryContact, Notes = c.Notes,
        }).ToList();

      // An existing contact is found in the copies by Id, so its edits land inside the list that
      // is sent. A new contact is appended to the end.
      ContactDto target = !isNew
        ? all.First(c => c.Id == contact!.Id)
        : new ContactDto();

      if (isNew)
        all.Add(target);

      target.Name = name.Value.Trim();
      target.Relationship = picked;
      // The free-text relationship is kept only for relationships that require it; choosing any
      // other relationship clears it.
      target.RelationshipOther = picked.RequiresFreeText() ? relationshipOther.Blank : null;
      target.MobilePhone = mobile.Blank;
      target.WorkPhone = work.Blank;
      target.HomePhone = home.Blank;
      target.Email = email.Blank;
      target.Notes = notes.Blank;
      target.IsEmergencyContact = isEmergency;
      target.IsPrimaryContact = isPrimary;
      target.HasDecisionMakingAuthority = isClient && epa.Selected == "Yes";

      // MailMerges is set only when the drawer has that field; otherwise the target keeps whatever
      // value it already holds.
      if (mailMerges is not null)
        target.MailMerges = mailMerges.Selected;

      // One emergency contact, one primary contact.
      foreach (ContactDto other in all.Where(c => c != target))
        {
        if (isEmergency)
          other.IsEmergencyContact = false;
        if (isPrimary)
          other.IsPrimaryContact = false;
        }

      await editor._apiClient.SaveContactsAsync(user.Id, all);
      return null;
      }
    }

  private sealed class ContactDeletion
    {
    public string key = null!;
    public ContactDto contact = null!;
    public UserDetailDto user = null!;
    public ProfileEditor editor = null!;

    internal bool IsKey(ContactDto c) => c.Id.ToString() == key;

    /// <summary>
    /// True for a different contact that holds the primary role; the contact being deleted never
    /// counts.
    /// </summary>
    internal bool OtherIsPrimary(ContactDto c) => c.Id != contact.Id && c.IsPrimaryContact;

    internal bool OtherIsEmergency(ContactDto c) => c.Id != contact.Id && c.IsEmergencyContact;

    /// <summary>
    /// Sends every contact except this one, copied, so the deletion happens by saving the shorter
    /// list. It always returns null.
    /// </summary>
    internal async Task<string?> DeleteAsync()
      {
      var remaining = user.Contacts.Where(c => c.Id != contact.Id)
        .Select(c => new ContactDto
        {
        Id = c.Id, Name = c.Name, Relationship = c.Relationship, RelationshipOther = c.RelationshipOther,
        Email = c.Email, MobilePhone = c.MobilePhone, WorkPhone = c.WorkPhone, HomePhone = c.HomePhone,
        HasDecisionMakingAuthority = c.HasDecisionMakingAuthority,
        IsEmergencyContact = c.IsEmergencyContact, IsPrimaryContact = c.IsPrimaryContact, Notes = c.Notes,
        }).ToList();

      await editor._apiClient.SaveContactsAsync(user.Id, remaining);
      return null;
      }
    }

  // ───────── Service line drawer ─────────

  private sealed class ServiceLineDrawer
    {
    public ProfileEditor editor = null!;
    public HashSet<int> held = null!;
    public ServiceLineListDto? from;
    public SelectField type = null!;
    public SelectField nasc = null!;
    public DateField referral = null!;
    public ReturningTeam? team;
    public List<ServiceTypeDto> offered = null!;
    public int clientId;
    public List<NascOptionDto> nascs = null!;
    public TextField coordinator = null!;
    public TextField email = null!;

    /// <summary>
    /// A switched-off type is never offered. Administrators see types in held, and other users see
    /// only types not in held.
    /// </summary>
    internal bool IsOffered(ServiceTypeDto t) => !t.SwitchedOff && (editor.IsAdministrator || !held.Contains(t.Id));

    /// <summary>
    /// These three predicates dereference from, so they are used only when an existing line is
    /// being edited.
    /// </summary>
    internal bool IsNotCurrentType(ServiceTypeDto t) => t.Id != from!.ServiceTypeId;

    internal bool IsCurrentType(ServiceTypeDto t) => t.Id == from!.ServiceTypeId;

    internal bool IsCurrentNasc(NascOptionDto n) => n.Id == from!.NascId;

    /// <summary>
    /// The checks run in this order: required picks, the date, the returning team, then the
    /// editor's line-count rule, same-type rule and override hold. The first message found is
    /// returned and stops the save.
    /// </summary>
    internal async Task<string?> SaveAsync()
      {
      if (type.SelectedIndex < 0)
        return "Pick the service this referral is for.";

      if (nasc.SelectedIndex < 0)
        return "Pick the NASC that funds this line.";

      // A failed TryParse means text that is not a date. A successful parse to null means the
      // field is empty, which the next check refuses.
      if (!referral.TryParse(out DateTime? dated))
        return "The referral date does not read as a date.";

      if (dated is null)
        return "Give the date this referral arrived.";

      if (team is not null && team.Field.SelectedIndex < 0)
        return "Pick the team this client returns to.";

      // The selected index is read directly from offered and, below, from nascs, so each list must
      // be in the same order as its select's options.
      ServiceTypeDto picked = offered[type.SelectedIndex];

      if (editor.Rule(editor.MaxLinesRule()) is { } maxLines)
        return maxLines;

      if (editor.Rule(editor.SameTypeRule(picked)) is { } blocked)
        return blocked;

      if (editor.HoldForOverride() is { } hold)
        return hold;

      try
        {
        await editor._apiClient.CreateServiceLineAsync(new CreateServiceLineRequest
        {
        ServiceClientId = clientId,
        ServiceTypeId = picked.Id,
        NascId = nascs[nasc.SelectedIndex].Id,
        NascCoordinator = coordinator.Blank,
        NascEmail = email.Blank,
        ReferralDate = dated,
        ReturningPrimaryTeamId = team?.SelectedId,
        OverrideRules = editor.Overriding,
        });
        }
      catch (Exception ex)
        {
        // Any exception from the create call is turned into a message by the editor and returned
        // instead of thrown.
        return editor.Refused(ex);
        }

      return null;
      }
    }

  // ───────── Service period drawer ─────────

  private sealed partial class ServicePeriodDrawer
    {
    public ServiceLineListDto? fixedLine;
    public SelectField? picker;
    public Dictionary<string, ServiceLineListDto> pickerLines = null!;
    public Dictionary<string, ServiceTypeDto> pickerTypes = null!;
    public SelectField band = null!;
    public ResidentialBand?[] bandValues = null!;
    public TextField units = null!;
    public DateField from = null!;
    public DateField to = null!;
    public ProfileEditor editor = null!;
    public TextField hours = null!;
    public TextField allocation = null!;
    public TextField purchaseOrder = null!;
    public SelectField nasc = null!;
    public DateField referral = null!;
    public ReturningTeam? returningTeam;
    public DateField received = null!;
    public DateField effective = null!;
    public TextField coordination = null!;
    public DisabilityTypeField disability = null!;
    public ExceptionRateFields exception = null!;
    public FilesField authorisationFiles = null!;
    public AreaField notes = null!;
    public int clientId;
    public List<NascOptionDto> nascs = null!;
    public TextField coordinator = null!;

    /// <summary>
    /// Resolves the current line in this order: the fixed line; otherwise the picker key as an
    /// existing line; otherwise the key as an offered type turned into a line by LineFor. With no
    /// picker or no selection it returns null.
    /// </summary>
    internal ServiceLineListDto? CurrentLine()
      {
      if (fixedLine is not null)
        return fixedLine;

      string? key = picker?.Selected;
      if (key is null)
        return null;

      if (pickerLines.TryGetValue(key, out ServiceLineListDto? line))
        return line;

      return pickerTypes.TryGetValue(key, out ServiceTypeDto? offeredType) ? LineFor(offeredType) : null;
      }

    /// <summary>
    /// True only when there is no fixed line and the picker key names an offered type rather than
    /// an existing line.
    /// </summary>
    internal bool AddsLine() => fixedLine is null && picker?.Selected is { } key && pickerTypes.ContainsKey(key);

    internal AuthorisationShape Shape() => CurrentLine() is { } line ? ClientServicesRules.Shape(line) : DefaultShape;

    /// <summary>
    /// Gives an id only when the shape has a band and the current line has a positive Id; any other
    /// case gives null.
    /// </summary>
    internal int? AuthorisationLineId() => Shape().Band && CurrentLine() is { Id: > 0 } line ? line.Id : null;

    internal ResidentialBand? PickedBand() => band.SelectedIndex < 0 ? null : bandValues[band.SelectedIndex];

    internal string UnitsText() => AllocationText(units);

    internal SupersedePlan Plan()
      {
      ServiceLineListDto? line = CurrentLine();
      // No plan applies to a line without a positive Id or when no measure can be read from the
      // form.
      if (line is null || line.Id <= 0 || Measure() is not { } measure)
        return SupersedePlan.NotApplicable;

      DateTime start = Parsed(from);
      DateTime end = Parsed(to);
      // Parsed returns DateTime.MinValue for a date it cannot read, and a period that ends before
      // it starts also has no plan.
      if (start == DateTime.MinValue || end == DateTime.MinValue || end < start)
        return SupersedePlan.NotApplicable;

      return ReissueSupersede.Decide(line.SupersedeOnReissue, start, end, measure.Measure, measure.Amount, editor.DocumentsOn(line.Id), NzClock.Today);
      }

    /// <summary>
    /// Hours take priority: with an hours shape and "12.5" entered, the result is (Hours, 12.5).
    /// Otherwise the allocation is read from the amount field or the units field, whichever the
    /// shape uses.
    /// </summary>
    internal (SupersedeMeasure Measure, decimal Amount)? Measure()
      {
      AuthorisationShape shape = Shape();

      if (shape.Hours && hours.Blank is not null && TryDecimal(hours.Value, out decimal weekly) && weekly > 0)
        return (SupersedeMeasure.Hours, weekly);

      TextField? inAmount = shape.Allocation && !shape.AllocationInUnits ? allocation : null;
      TextField? inUnits = shape.AllocationInUnits ? units : null;

      // This is null when neither field applies to the shape or when the field that applies is
      // empty.
      if ((inAmount?.Blank ?? inUnits?.Blank) is null)
        return null;

      if (!TryAllocation(inAmount, inUnits, out decimal total, out _) || total <= 0)
        return null;

      return (SupersedeMeasure.Allocation, total);
      }

    /// <summary>
    /// Precedence: a week refusal first, then the period refusal when there is no supersede plan or
    /// its kind is None, and otherwise the plan's message followed by the note for any admin rule.
    /// </summary>
    internal string? PeriodNote()
      {
      ServiceLineListDto? line = CurrentLine();
      if (line is null)
        return null;

      if (WeekRefusalFor(line, from, to) is { } week)
        return editor.RuleNote(week);

      SupersedePlan? plan = Plan();
      if (plan is null || plan.Kind == SupersedeKind.None)
        return editor.RuleNote(editor.PeriodRefusalFor(line, from, to));

      return plan.AdminRule is null ? plan.Message : $"{plan.Message} {editor.RuleNote(plan.AdminRule)}";
      }

    /// <summary>
    /// Follows the same precedence as PeriodNote. A plan that does not block and has no admin rule
    /// is "warn"; a blocking plan, or one with an admin rule, is "bad".
    /// </summary>
    internal string? PeriodTone()
      {
      ServiceLineListDto? line = CurrentLine();
      if (line is null)
        return null;

      if (WeekRefusalFor(line, from, to) is { } week)
        return AuthorisationWeek.Tone(week);

      SupersedePlan? plan = Plan();
      if (plan is null || plan.Kind == SupersedeKind.None)
        return AuthorisationContinuity.Tone(editor.Continuity(line.Id, from, to, null));

      return plan.Kind != SupersedeKind.Block && plan.AdminRule is null ? "warn" : "bad";
      }

    internal bool ShowsBand() => Shape().Band;

    internal bool ShowsBandUnits() => Shape().Band;

    internal bool ShowsBandFrom() => Shape().Band;

    internal bool ShowsBandTo() => Shape().Band;

    internal bool ShowsHours() => Shape().Hours;

    internal bool ShowsHoursNote() => Shape().Hours;

    internal bool ShowsAllocation()
      {
      AuthorisationShape shape = Shape();
      return shape.Allocation && !shape.AllocationInUnits;
      }

    internal bool ShowsAllocationUnits() => Shape().AllocationInUnits;

    internal string? AddsLineNote()
      {
      if (!AddsLine())
        return null;

      // The count includes the line being added. With 2 live lines it is 3, so the note reads "3
      // live lines" and adds the remark about primary and secondary lines; with 0 live lines it
      // reads "1 live line".
      int count = editor.LiveLines().Count + 1;
      return $"Adds the line and this service authorisation — the record goes to {count} live {(count == 1 ? "line" : "lines")}{(count > 2 ? ", more than the primary and secondary a client usually carries" : string.Empty)}";
      }

    /// <summary>
    /// Asks only for Warn plans, and a plan carrying an admin rule is asked about only for
    /// administrators, because &amp;&amp; binds tighter than ||. When it asks, it sets the editor's
    /// question title and labels and returns the lines to show.
    /// </summary>
    internal string? SupersedeQuestion()
      {
      SupersedePlan? plan = Plan();
      if (plan is null || plan.Kind != SupersedeKind.Warn || plan.AdminRule is not null && !editor.IsAdministrator)
        return null;

      editor._saveQuestionTitle = "Supersede the service authorisation in force?";
      editor._saveQuestionBack = "Go back";
      editor._saveQuestionConfirm = plan.CreatesNew ? "Supersede and add" : "Supersede";

      return string.Join('\n', ReissueSupersede.QuestionLines(
        plan, Parsed(from), Parsed(to), Measure()?.Amount ?? 0, purchaseOrder.Blank ?? editor._pageQueue?.Preview.Source.PurchaseOrderNumber));
      }
    }
  }
