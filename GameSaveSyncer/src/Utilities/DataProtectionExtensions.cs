/*
 * Encrypts a string with Windows DPAPI through ProtectedData and returns Base64 text, and
 * Unprotect reverses that. Both methods use UTF-8 bytes, and a null or empty entropy string means
 * no extra entropy. Unprotect only recovers the text with the same entropy and scope that Protect
 * used. Under CurrentUser, that also means the same Windows user.
 */
using System.Security.Cryptography;
using System.Text;

namespace Game_Save_Syncer.Utilities;

public static class DataProtectionExtensions
{
    public static string Protect(this string clearText, string? optionalEntropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
    {
        if (clearText == null)
        {
            throw new ArgumentNullException(nameof(clearText));
        }

        byte[] clearBytes = Encoding.UTF8.GetBytes(clearText);
        byte[]? entropyBytes = string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy);

        byte[] encryptedBytes = ProtectedData.Protect(clearBytes, entropyBytes, scope);

        return Convert.ToBase64String(encryptedBytes);
    }

    public static string Unprotect(this string encryptedText, string? optionalEntropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
    {
        if (encryptedText == null)
        {
            throw new ArgumentNullException(nameof(encryptedText));
        }

        // Text that is not valid Base64 throws FormatException here, before any decryption is
        // tried.
        byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
        byte[]? entropyBytes = string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy);

        byte[] clearBytes = ProtectedData.Unprotect(encryptedBytes, entropyBytes, scope);

        return Encoding.UTF8.GetString(clearBytes);
    }
}
