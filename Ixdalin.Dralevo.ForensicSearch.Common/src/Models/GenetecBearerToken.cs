using System;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Represents a bearer token for authenticating with the Genetec API.
/// </summary>
/// <param name="DeviceCookie">The device cookie associated with the session.</param>
/// <param name="Token">The bearer token used for authentication.</param>
/// <param name="ValidMilliseconds">The number of milliseconds the token is valid for.</param>
/// <param name="ValidUntil">The expiration time of the token in UTC.</param>
public record GenetecBearerToken(string DeviceCookie, string Token, int ValidMilliseconds, DateTime ValidUntil);
