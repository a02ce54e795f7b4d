/*
 * An immutable pairing of a string key with a string value.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;
public record AttributeValue(string Key, string Value);
