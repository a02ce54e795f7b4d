namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;

/// <summary>
/// The forensic search server could not be reached.
/// </summary>
public class ConnectionException(string message, Exception innerException) : Exception(message, innerException);
