using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Ixdalin.Dralevo.Common.Exceptions;

/// <summary>
/// Guard for arguments that must not be null.
/// </summary>
public static class ArgumentNullHelper
{
    /// <summary>
    /// Throws an <see cref="ArgumentNullException"/> if <paramref name="value"/> is null.
    /// </summary>
    /// <param name="value">The argument to check.</param>
    /// <param name="paramName">The name of the argument; when left out, the expression passed as
    /// <paramref name="value"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
    public static void ThrowIfNull(
        [NotNull] object? value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(paramName);
        }
    }
}
