namespace Raldalio.Application.DTOs.Auth;

/// <summary>One phone's push endpoint, sent in the body so it needs no escaping.</summary>
public sealed record WebPushEndpointRequest(string Endpoint);
