/*
 * Stores and reads generic Windows credentials through the native credential manager in advapi32.
 * StoreCredentials copies the password into unmanaged memory, passes a CREDENTIAL struct to
 * CredWrite, then frees that copy. GetCredentials and CredentialsExist call CredRead and must
 * release the buffer it returns with CredFree. Every call uses the generic credential type, so an
 * entry written here is found again by the same target string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

public class WindowsCredentialHelper : ICredentialHelper
{
    /// <summary>
    /// Win32 generic credential type, used by every read and write here.
    /// </summary>
    private const int CredTypeGeneric = 1;
    /// <summary>
    /// Keeps the stored entry across logon sessions on this computer.
    /// </summary>
    private const int CredPersistLocalMachine = 2;

    /// <summary>
    /// Field order and Unicode strings must match the native CREDENTIAL layout, because CredWrite
    /// and PtrToStructure read it by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct CREDENTIAL
    {
        public int Flags;
        public int Type;
        public string TargetName;
        public string Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        /// <summary>
        /// Measured in bytes, not characters.
        /// </summary>
        public int CredentialBlobSize;
        public IntPtr CredentialBlob;
        public int Persist;
        public int AttributeCount;
        public IntPtr Attributes;
        public string TargetAlias;
        public string UserName;
    }

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error report the native failure code after a false
    /// return.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool CredRead(string target, int type, int reservedFlag, out IntPtr credentialPtr);

    [DllImport("advapi32.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern void CredFree([In] IntPtr cred);

    public bool StoreCredentials(string target, string username, string password)
    {
        if (string.IsNullOrWhiteSpace(target))
            throw new ArgumentException("Target cannot be null or whitespace.", nameof(target));
        if (string.IsNullOrWhiteSpace(username))
            throw new ArgumentException("Username cannot be null or whitespace.", nameof(username));
        if (password == null)
            throw new ArgumentNullException(nameof(password));

        // The UTF-16 byte count sets the blob size. For example, "abc" gives 6 bytes, and the
        // terminator that StringToCoTaskMemUni writes is not counted.
        var passwordBytes = Encoding.Unicode.GetBytes(password);
        var cred = new CREDENTIAL
        {
            TargetName = target,
            UserName = username,
            CredentialBlob = Marshal.StringToCoTaskMemUni(password),
            CredentialBlobSize = passwordBytes.Length,
            Type = CredTypeGeneric,
            Persist = CredPersistLocalMachine,
            AttributeCount = 0,
            Attributes = IntPtr.Zero,
            Comment = string.Empty,
            TargetAlias = string.Empty
        };

        var result = CredWrite(ref cred, 0);
        // The copy is freed before the result is checked, so the unmanaged password copy is
        // released on both success and failure.
        Marshal.FreeCoTaskMem(cred.CredentialBlob);

        if (!result)
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "CredWrite failed.");

        return true;
    }

    public (string Username, string Password) GetCredentials(string target)
    {
        if (string.IsNullOrWhiteSpace(target))
            throw new ArgumentException("Target cannot be null or whitespace.", nameof(target));

        // Any false return, whatever the native reason, is reported as missing credentials.
        if (!CredRead(target, CredTypeGeneric, 0, out var credPtr))
        {
            throw new InvalidOperationException($"No credentials found for target '{target}'.");
        }

        try
        {
            var cred = (CREDENTIAL)Marshal.PtrToStructure(credPtr, typeof(CREDENTIAL))!;
            var username = cred.UserName;
            // Halving the byte size gives UTF-16 characters, so a 6-byte blob reads back as 3
            // characters. An empty blob yields an empty string.
            var password = cred.CredentialBlobSize > 0
                ? Marshal.PtrToStringUni(cred.CredentialBlob, cred.CredentialBlobSize / 2)
                : string.Empty;
            return (username, password);
        }
        finally
        {
            // The buffer is released after its strings have been read into managed values, even if
            // reading throws.
            CredFree(credPtr);
        }
    }

    public static bool CredentialsExist(string target)
    {
        if (string.IsNullOrWhiteSpace(target))
            throw new ArgumentException("Target cannot be null or whitespace.", nameof(target));

        // Try to read the credentials; if found, return true
        if (CredRead(target, CredTypeGeneric, 0, out var credPtr) && credPtr != IntPtr.Zero)
        {
            // Only presence matters here, so the buffer is freed at once.
            CredFree(credPtr);
            return true;
        }
        return false;
    }
}
