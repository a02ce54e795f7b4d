using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure;

/// <summary>
/// The check of the signature of the maker's files. The role only gives it its logger; no code
/// here calls a check.
/// </summary>
public static class IxdalinFileSignatureCheck
{
    /// <summary>Gets or sets the logger; it discards everything until set.</summary>
    public static ILogger Logger { get; set; } = NullLogger.Instance;
}
