// Stand-in for System.Security.Cryptography.DataProtectionScope of the Windows-only DPAPI package
// System.Security.Cryptography.ProtectedData.

namespace System.Security.Cryptography
{
    /// <summary>
    /// Whose key protects the data: the current user's or the machine's.
    /// </summary>
    public enum DataProtectionScope
    {
        CurrentUser = 0,
        LocalMachine = 1
    }
}
