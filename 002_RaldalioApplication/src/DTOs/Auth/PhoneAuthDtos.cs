using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Phone biometric sign-in request: the biometric signature released by the device and,
/// optionally, the app version.
/// </summary>
public sealed record PhoneBiometricSignInRequest(string BiometricSignature, string? AppVersion = null);

/// <summary>
/// Returned on phone sign-in: session, user and tenant details, the enabled module keys and,
/// when present, the offline grant.
///
/// The trailing four fields (SimplePin, Tenants, RealOrganisation, WorkPhone) all default to
/// null, so an absent value stays distinct from false or an empty list.
/// </summary>
public sealed record PhoneSignInResponse(
    bool Kept,
    Guid SessionId,
    Guid UserAccountId,
    string SignInName,
    string FirstName,
    Guid TenantId,
    string TenantName,
    TenantTypeId? TenantType = null,
    string[]? EnabledModules = null,
    bool IsDemo = false,
    PhoneOfflineGrant? Offline = null,
    bool? SimplePin = null,
    IReadOnlyList<TenantDto>? Tenants = null,
    bool? RealOrganisation = null,
    bool? WorkPhone = null);

/// <summary>
/// The phone's offline grant: whether offline use is allowed and armed, the server clock,
/// the lease end and its length in hours, the thumbprint of the PIN key and the id of the
/// naming key (both null when absent). Barred defaults to false, so a grant that does not
/// carry it reads as not barred.
/// </summary>
public sealed record PhoneOfflineGrant(
    bool Allowed,
    bool Armed,
    DateTime ServerUtc,
    DateTime? LeaseUntilUtc,
    int LeaseHours,
    string? PinKeyThumbprint = null,
    string? NamingKeyId = null,
    bool Barred = false);

/// <summary>
/// A phone arms (or refreshes) its own offline grant: PinKeyPublic is the public half of the
/// PIN key and KeyStorage states where the phone stored it. StorageEncrypted and NamingKey are
/// optional and stay null when the phone does not send them.
/// </summary>
public sealed record PhoneArmOfflineRequest(
    string PinKeyPublic,
    string KeyStorage,
    bool? StorageEncrypted = null,
    string? NamingKey = null);
