/*
 * Keeps a per-user profile that ties a password-derived key to an accepted license digest, with a
 * config file beside it in the local app data workspace. LicenseDigest normalizes and hashes
 * license keys, and a digest is accepted only if it is listed in the embedded resource, checked
 * both on save and on read. Save encrypts a 112-byte payload with user-scope DPAPI. Read decrypts
 * and checks it, and Matches re-derives the key from the stored salt to verify a password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

internal static class StudioProfile
{
    private static readonly byte[] Purpose = Encoding.UTF8.GetBytes("Obronix Creative Studio profile v1");
    /// <summary>
    /// Loads the embedded digest list once, on the first validation.
    /// </summary>
    private static readonly Lazy<HashSet<string>> Allowed = new Lazy<HashSet<string>>(ReadLicenses);
    internal static string Root
    {
        get {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Obronix Creative Studio", "Workspace");
        }
    }
    private static string ProfilePath {
        get { return Path.Combine(Root, "profile.dat"); }
    }
    private static HashSet<string> ReadLicenses()
    {
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("licenses.sha256"))
        using (var reader = new StreamReader(stream))
        {
            var keys = new HashSet<string>(StringComparer.Ordinal);
            string line;
            while ((line = reader.ReadLine()) != null) keys.Add(line);
            return keys;
        }
    }
    internal static string LicenseDigest(string value)
    {
        // For example, "  ab12  cd34 " becomes "AB12 CD34" before hashing, and the result is 64
        // lowercase hex characters.
        var normalized = Regex.Replace(value.Trim().ToUpperInvariant(), @"\s+", " ");
        using (var sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(normalized))).Replace("-", "").ToLowerInvariant();
    }
    internal static bool ValidLicense(string digest) { return Allowed.Value.Contains(digest); }
    private static byte[] Derive(string password, byte[] salt)
    {
        using (var kdf = new Rfc2898DeriveBytes(password, salt, 160000, HashAlgorithmName.SHA256)) return kdf.GetBytes(32);
    }

    internal static void Save(string password, string digest, string config)
    {
        if (!ValidLicense(digest)) throw new InvalidOperationException("Lütfen lisans anahtarınızı giriniz.");
        Directory.CreateDirectory(Root);
        var salt = new byte[16]; using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
        // Layout is bytes 0–15 salt, 16–47 derived key and 48–111 the 64 ASCII digest characters,
        // so 16 + 32 + 64 = 112.
        var payload = new byte[112];
        Buffer.BlockCopy(salt, 0, payload, 0, 16);
        Buffer.BlockCopy(Derive(password, salt), 0, payload, 16, 32);
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(digest), 0, payload, 48, 64);
        // Purpose is passed as DPAPI entropy, so Read must supply the same bytes to decrypt.
        var profile = ProtectedData.Protect(payload, Purpose, DataProtectionScope.CurrentUser);
        Store(Path.Combine(Root, ".env"), Encoding.UTF8.GetBytes(config));
        Store(ProfilePath, profile);
    }
    private static void Store(string path, byte[] content)
    {
        // Writes to a uniquely named temp file, then moves or replaces it into place. The finally
        // deletes the temp if a step failed.
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllBytes(temp, content);
            if (File.Exists(path)) File.Replace(temp, path, null);
            else File.Move(temp, path);
        }
        finally
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
    }
    internal static byte[] Read()
    {
        try
        {
            // Missing or oversized files are rejected before decryption. After decryption, a wrong
            // length or an unlisted digest also returns null.
            if (!File.Exists(ProfilePath) || new FileInfo(ProfilePath).Length > 4096) return null;
            var b = ProtectedData.Unprotect(File.ReadAllBytes(ProfilePath), Purpose, DataProtectionScope.CurrentUser);
            return b.Length == 112 && ValidLicense(Encoding.ASCII.GetString(b, 48, 64)) ? b : null;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (CryptographicException) { return null; }
    }
    internal static bool Matches(string password, byte[] profile)
    {
        if (profile == null || profile.Length != 112) return false;
        var salt = new byte[16]; Buffer.BlockCopy(profile, 0, salt, 0, salt.Length);
        var actual = Derive(password, salt); int diff = 0;
        // Checks every byte without stopping at the first difference, and any mismatch leaves diff
        // nonzero.
        for (int i = 0; i < actual.Length; i++) diff |= actual[i] ^ profile[16 + i];
        return diff == 0;
    }
}
