/*
 * Tracks a machine-wide install folder and a per-user profile that ties a password to a purchase.
 * StudioInstallation stores the canonical install path under HKLM, encrypted with machine-scope
 * DPAPI, and IsRegistered decrypts it to compare against a candidate folder. StudioProfile hashes
 * a license text and checks it against a digest list embedded in the assembly. Save writes a
 * config file plus a 112-byte DPAPI-protected record of salt, PBKDF2 key and digest. Read returns
 * that record only if it decrypts and its digest is still listed, and Matches checks a password
 * against it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;

static class StudioInstallation
{
    internal const string Name = "Alia Creative Studio";
    internal const string ProductKey = @"SOFTWARE\Alia Creative Studio";
    internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AliaCreativeStudio";
    internal static string Folder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Name); } }
    /// <summary>
    /// Gives the full path with the trailing separator dropped, so "C:\Apps\X\" and "C:\Apps\X"
    /// yield the same string for both registration and comparison.
    /// </summary>
    static string Canonical(string path) { return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar); }
    internal static void Register(string folder)
    {
        // Machine-bound but writable only by elevated administrators.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            key.SetValue("MachineInstallation", System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(Canonical(folder)), null, System.Security.Cryptography.DataProtectionScope.LocalMachine));
    }
    internal static bool IsRegistered(string folder)
    {
        try
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey)) {
                // A missing key, or a value that is not a byte array, gives null, which makes the
                // result false.
                byte[] protectedMarker = key == null ? null : key.GetValue("MachineInstallation") as byte[];
                // The comparison ignores case, and any decrypt, access or I/O failure below
                // reports false instead of throwing.
                return protectedMarker != null && String.Equals(Canonical(folder),
                    System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(protectedMarker, null, System.Security.Cryptography.DataProtectionScope.LocalMachine)),
                    StringComparison.OrdinalIgnoreCase); }
        }
        catch (System.Security.Cryptography.CryptographicException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (System.Security.SecurityException) { return false; }
        catch (IOException) { return false; }
    }
}

// Purchase verification, DPAPI password derivation, and local config storage.
static class StudioProfile
{
    /// <summary>
    /// Used as entropy for both Protect and Unprotect of the profile; changing it makes existing
    /// profile files fail to decrypt, so Read returns null for them.
    /// </summary>
    static readonly byte[] Purpose = System.Text.Encoding.UTF8.GetBytes("Alia Creative Studio profile v1");
    /// <summary>
    /// The embedded list is read once, on the first ValidLicense call, and then reused.
    /// </summary>
    static readonly Lazy<HashSet<string>> Allowed = new Lazy<HashSet<string>>(ReadLicenses);
    internal static string Root
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Alia Creative Studio", "Workspace"); }
    }
    static string ProfilePath { get { return Path.Combine(Root, "profile.dat"); } }
    static HashSet<string> ReadLicenses()
    {
        using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("licenses.sha256"))
        using (StreamReader reader = new StreamReader(stream)) { HashSet<string> values = new HashSet<string>(StringComparer.Ordinal); string value; while ((value = reader.ReadLine()) != null) values.Add(value); return values; }
    }
    internal static string LicenseDigest(string value)
    {
        // Trims, uppercases and collapses whitespace runs, so " ab\t cd " becomes "AB CD" before
        // hashing; the result is 64 lowercase hex characters.
        string normal = System.Text.RegularExpressions.Regex.Replace(value.Trim().ToUpperInvariant(), @"\s+", " ");
        using (var sha = System.Security.Cryptography.SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(normal))).Replace("-", "").ToLowerInvariant();
    }
    internal static bool ValidLicense(string digest) { return Allowed.Value.Contains(digest); }
    static byte[] Derive(string password, byte[] salt)
    {
        // Uses PBKDF2 with HMAC-SHA256, 160000 iterations and 32 output bytes; Save and Matches
        // must use the same parameters or passwords stop matching.
        using (var derive = new System.Security.Cryptography.Rfc2898DeriveBytes(password, salt, 160000, System.Security.Cryptography.HashAlgorithmName.SHA256)) return derive.GetBytes(32);
    }
    internal static void Save(string password, string digest, string config)
    {
        // The license is checked before anything is written, so an unlisted digest leaves both
        // files untouched.
        if (!ValidLicense(digest)) throw new InvalidOperationException("Lütfen lisans anahtarınızı giriniz.");
        Directory.CreateDirectory(Root);
        byte[] salt = new byte[16]; using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(salt);
        // The layout is bytes 0–15 salt, 16–47 derived key and 48–111 the digest's 64 ASCII
        // characters; Read and Matches rely on these offsets.
        byte[] profile = new byte[112];
        Buffer.BlockCopy(salt, 0, profile, 0, salt.Length);
        Buffer.BlockCopy(Derive(password, salt), 0, profile, 16, 32);
        Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(digest), 0, profile, 48, 64);
        byte[] encrypted = System.Security.Cryptography.ProtectedData.Protect(profile, Purpose, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        // The config is written before the profile, so a failure in the second Store leaves the
        // new config beside the previous profile.
        Store(Path.Combine(Root, ".env"), System.Text.Encoding.UTF8.GetBytes(config));
        Store(ProfilePath, encrypted);
    }
    static void Store(string path, byte[] content)
    {
        // Content goes to a uniquely named temporary first, so the target is only replaced after
        // the bytes are fully written; the finally removes the temporary if writing or swapping
        // failed.
        string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { File.WriteAllBytes(temporary, content); if (File.Exists(path)) File.Replace(temporary, path, null); else File.Move(temporary, path); }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
    internal static byte[] Read()
    {
        try
        {
            // Files over 4096 bytes are rejected before they are read.
            if (!File.Exists(ProfilePath) || new FileInfo(ProfilePath).Length > 4096) return null;
            byte[] content = System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(ProfilePath), Purpose, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return content.Length == 112 && ValidLicense(System.Text.Encoding.ASCII.GetString(content, 48, 64)) ? content : null;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (System.Security.Cryptography.CryptographicException) { return null; }
    }
    internal static bool Matches(string password, byte[] profile)
    {
        if (profile == null || profile.Length != 112) return false;
        byte[] salt = new byte[16];
        Buffer.BlockCopy(profile, 0, salt, 0, salt.Length);
        byte[] actual = Derive(password, salt); int difference = 0;
        // All 32 bytes are combined with no early exit, so the loop runs fully whatever the first
        // mismatch is; any differing byte leaves a nonzero bit.
        for (int i = 0; i < actual.Length; i++) difference |= actual[i] ^ profile[16 + i];
        return difference == 0;
    }
}
