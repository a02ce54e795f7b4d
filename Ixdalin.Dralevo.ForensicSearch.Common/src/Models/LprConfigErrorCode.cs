namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The result of validating an LPR configuration. Each error has its LprConfigError_* text in Strings.
/// </summary>
public enum LprConfigErrorCode
{
    /// <summary>The configuration works.</summary>
    None,

    /// <summary>The token path is not HTTPS.</summary>
    NoHttps,

    /// <summary>The credentials were rejected.</summary>
    Unauthorized,

    /// <summary>The v1 address is not valid or does not answer.</summary>
    WrongEffectiveV1Address,

    /// <summary>The v2 address is not valid or does not answer.</summary>
    WrongEffectiveV2Address,

    /// <summary>The request was refused.</summary>
    BadRequest,

    /// <summary>Any other failure.</summary>
    Unknown,
}
