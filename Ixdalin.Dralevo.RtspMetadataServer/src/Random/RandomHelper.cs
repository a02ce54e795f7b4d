using System.Security.Cryptography;

namespace Ixdalin.Dralevo.RtspMetadataServer.Random
{
    /// <summary>
    /// Random strings from a cryptographic generator, for session ids, passwords and digest
    /// nonces.
    /// </summary>
    public static class RandomHelper
    {
        private const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Letters and digits only, so the value can stand in a session header or a URL's user
        /// info without escaping.
        /// </summary>
        public static string GetString(int length) => RandomNumberGenerator.GetString(Alphanumeric, length);

        /// <summary>
        /// Lower-case hexadecimal digits.
        /// </summary>
        public static string GetHexString(int length) => RandomNumberGenerator.GetHexString(length, lowercase: true);
    }
}
