namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>
/// Represents the result of a storage operation, indicating whether it was successful and returning associated content
/// if available.
/// </summary>
/// <typeparam name="T">The type of the content returned by the storage operation. This can be any type, such as a string, object, or collection,
/// depending on the nature of the storage operation.</typeparam>
/// <param name="Success">A boolean value indicating whether the storage operation was successful. <see langword="true"/> if the operation
/// succeeded; otherwise, <see langword="false"/>.</param>
/// <param name="Content">The content returned from the storage operation, if any.</param>
public record StorageResult<T>(bool Success, T Content);
