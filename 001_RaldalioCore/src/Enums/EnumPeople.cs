/*
 * Declares the enums for people, roles, sessions, teams, reviews and user audits. Many members are
 * aliases that take another member's number, for example UserStatus.Left = Terminated = 100. A
 * value read back compares equal under every one of its names, and ToString may give any of those
 * names. Adding an alias stores nothing new, but renumbering a member changes every alias that
 * points at it. Several enums have no zero member, so an unset field of that type names none of
 * its members.
 */
using System;

namespace Raldalio.Core.Enums
{
    /// <summary>How a contact is related to the person.</summary>
    public enum RelationshipType
    {
        /// <summary>
        /// Family relations run 0 to 11, professionals 20 to 25, and the two "other" answers 90 and
        /// 91, so the gaps leave room for new members inside each group without renumbering.
        /// </summary>
        Unspecified = 0,
        Mother = 1,
        Father = 2,
        SpousePartner = 3,
        Sibling = 4,
        Child = 5,
        Grandparent = 6,
        AuntUncle = 7,
        Cousin = 8,
        Guardian = 9,
        Friend = 10,
        OtherFamily = 11,
        GPDoctor = 20,
        SocialWorker = 21,
        SupportWorker = 22,
        CaseManager = 23,
        Advocate = 24,
        OtherProfessional = 25,
        Other = 90,
        PreferNotToSay = 91,
    }

    /// <summary>
    /// Mr is 0, so an unset Title reads as Mr.
    /// </summary>
    public enum Title
    {
        Mr = 0,
        Ms = 1,
        Mrs = 2,
        Miss = 3,
        Mx = 4,
        Dr = 5
    }

    public enum RoleSource
    {
        Seeded = 0,
        TenantAdded = 1
    }

    /// <summary>
    /// Each member after None is a distinct power of two starting at 2, with 1 unused, so roles
    /// combine with bitwise OR: Staff | Managers is 2 + 4 = 6, and (roles &amp; Managers) != 0
    /// tests for one role. None (0) means no role is set.
    /// </summary>
    [Flags]
    public enum RoleType
    {
        None = 0,
        Staff = 2,
        Managers = 4,
        Coordinators = 8,
        LeadSupportWorker = 16,
        Client = 32,
        SLF = 64,
        IgnorePayroll = 128,
        Contractor = 256,
        Stakeholder = 512,
        Admin = 1024,
        FundingClient = 2048,
        ResourcePlanningCoordinator = 4096,
        OutcomesCoordinator = 8192,
        ClientContractor = 16384,
        Assistant = 32768,
        Residential = 65536,
        SIL = 131072,
        QUAVAVAN = 262144,
        VHN = 524288,
        ServiceNavigator = 1048576,
        Pharmacies = 2097152
    }

    public enum SessionType
    {
        Normal = 1,
        Impersonation = 2,
        API = 3,
        /// <summary>Signed in from the web.</summary>
        Web = 4,
        /// <summary>
        /// 5-9 are unused between the open kinds and the ended kinds.
        /// </summary>
        TimedOut = 10,
        Forced = 11
    }

    /// <summary>
    /// None is 0, so an unset team role reads as None.
    /// </summary>
    public enum SystemTeamRole
    {
        None = 0,
        Root = 1,
        TerminatedUsers = 2,
        Payroll = 3
    }

    /// <summary>
    /// Created is 0, so an unset audit type reads as Created.
    /// </summary>
    public enum TeamAuditType
    {
        Created = 0,
        Renamed = 1,
        DescriptionChanged = 2,
        ParentChanged = 3,
        LeaderChanged = 4,
        Archived = 5,
        Unarchived = 6,
        TypeChanged = 7,
        AppearanceChanged = 8,
        MemberAdded = 9,
        MemberRemoved = 10
    }

    /// <summary>
    /// TeamType has no zero member. Client equals Coordination (2), so both compare equal, and a
    /// switch cannot list both as case labels.
    /// </summary>
    public enum TeamType
    {
        Reporting = 1,
        Coordination = 2,
        /// <summary>The team list's name for a coordination team (the clients' team).</summary>
        Client = Coordination
    }

    public enum TerminationWithdrawalReason
    {
        ResignationWithdrawn = 1,
        RequestedInError = 2,
        WrongPerson = 3,
        DecisionReversed = 4,
        Other = 5
    }

    public enum StaffExpenseCategory
    {
        Travel = 1,
        Meals = 2,
        Accommodation = 3,
        Supplies = 4,
        Equipment = 5,
        Training = 6,
        Other = 7
    }

    public enum StaffReviewType
    {
        ThirtyDay = 1,
        SixtyDay = 2,
        NinetyDay = 3,
        Annual = 4,
        MidYear = 5,
        Promotional = 6,
        Developmental = 7,
        Disciplinary = 8
    }

    /// <summary>
    /// The last four members are aliases for 30, 15, 16 and 2, so a stored 30 equals both
    /// DataExported and AdminExport. Members with their own numbers run 0 to 35.
    /// </summary>
    public enum UserAuditType
    {
        Created = 0,
        ProfileUpdated = 1,
        RoleChanged = 2,
        PrimaryTeamChanged = 3,
        Hired = 4,
        Terminated = 5,
        Rehired = 6,
        JoinedTeam = 7,
        LeftTeam = 8,
        BecameTeamLeader = 9,
        RemovedAsTeamLeader = 10,
        AvailabilityChanged = 11,
        TerminationRequested = 12,
        TerminationCancelled = 13,
        AlertsChanged = 14,
        Deactivated = 15,
        Reactivated = 16,
        AccessEnded = 17,
        ReturnedOnReferral = 18,
        ServiceEnded = 19,
        AccessCodeShown = 20,
        AccessCodesChanged = 21,
        NoteAdded = 22,
        NoteChanged = 23,
        NoteDeleted = 24,
        ServiceOverlapResolved = 25,
        HazardAssessmentDone = 26,
        HazardAssessmentConfirmed = 27,
        AgreementChanged = 28,
        TrainingChanged = 29,
        DataExported = 30,
        StaffReviewRemoved = 31,
        NotToBeSentChanged = 32,
        OffboardingChanged = 33,
        StaffReviewRecordedOnPaper = 34,
        SignInContactChanged = 35,
        AdminExport = DataExported,
        Suspended = Deactivated,
        Reinstated = Reactivated,
        PositionChanged = RoleChanged,
    }

    /// <summary>
    /// Terminated (100) is shared by NotActive, Discharged, Left and Ended, and also by
    /// ServiceEnded and SeparatedAdmin through their chained aliases. A check against any of these
    /// seven names matches the same value. ReservedName is a separate value, 103.
    /// </summary>
    public enum UserStatus
    {
        Active = 1,
        OnLeave = 2,
        OnHold = 3,
        Suspended = 4,
        Training = 5,
        Terminated = 100,
        NotActive = Terminated,
        Discharged = Terminated,
        Left = Terminated,
        Ended = Terminated,
        ServiceEnded = Discharged,
        SeparatedAdmin = NotActive,
        ReservedName = 103,
    }

    /// <summary>
    /// UserType has no zero member. Aliases resolve through chains: Standard, RaldalioStaff and
    /// Parent all equal Staff (1), ClientData equals Client (5), Contact equals ContactPerson (3),
    /// and ServiceUser equals ServiceClient (2). StatsOnly (9) and Volunteer (10) have their own
    /// numbers.
    /// </summary>
    public enum UserType
    {
        Staff = 1,
        ServiceClient = 2,
        ContactPerson = 3,
        Contractor = 4,
        Client = 5,
        Pharmacy = 6,
        Business = 7,
        /// <summary>A client's guardian, linked as a client.</summary>
        ClientGuardian = 8,
        ClientData = Client,
        Contact = ContactPerson,
        // The names the teams and meetings pickers go by.
        Standard = Staff,
        RaldalioStaff = Staff,
        Parent = Staff,
        /// <summary>Counted in the figures, never rostered.</summary>
        StatsOnly = 9,
        Volunteer = 10,
        ServiceUser = ServiceClient,
    }
}
