/*
 * Stores an installation folder path in the machine-wide registry, encrypted with DPAPI at machine
 * scope, and later checks whether a given folder matches it. It also keeps a per-user profile: a
 * 112-byte payload holding a random salt, a PBKDF2 key derived from a password, and a licence
 * digest, encrypted with DPAPI for the current user and written to the workspace next to a config
 * file. Save writes the profile, Read loads and validates it, and Matches checks a typed password
 * against what Read returned. Licence digests are tested against a set read once, on first use,
 * from an embedded resource.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Media = System.Windows.Media;
using WinFormsApplication = System.Windows.Forms.Application;

internal static class StudioInstallation {
    internal const string Name = "Obronix Creative Studio";
    internal const string ProductKey = @"SOFTWARE\Obronix Creative Studio";
    internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ObronixCreativeStudio";

    internal static string Folder {
        get {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Name);
        }
    }

    /// <summary>
    /// Resolves to a full path and strips a trailing separator, so "C:\A\" and "C:\A" are stored
    /// and compared as the same text.
    /// </summary>
    static string Canonical(string path) {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Needs write access to HKLM; CreateSubKey opens the key or creates it, and each call
    /// overwrites the stored value.
    /// </summary>
    internal static void Register(string folder) {
        using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ProductKey))
            key.SetValue("MachineInstallation", ProtectedData.Protect(Encoding.UTF8.GetBytes(Canonical(folder)), null, DataProtectionScope.LocalMachine));
    }

    /// <summary>
    /// A missing key or value, or any failure to read or decrypt it, gives false instead of an
    /// exception; the path comparison ignores case.
    /// </summary>
    internal static bool IsRegistered(string folder) {
        try {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductKey)) {
                var protectedValue = key == null ? null : key.GetValue("MachineInstallation") as byte[];
                return protectedValue != null && string.Equals(Canonical(folder), Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedValue, null, DataProtectionScope.LocalMachine)), StringComparison.OrdinalIgnoreCase);
            }
        } catch (CryptographicException) { return false; } catch (UnauthorizedAccessException) { return false; } catch (System.Security.SecurityException) { return false; } catch (IOException) { return false; }
    }
}

// Local-only commercial access control. The salted password key is derived
// with PBKDF2 and wrapped with Windows DPAPI for the current user, so the key
// cannot be copied to and decrypted on another computer/account. Licence keys
// are checked against an embedded list of SHA-256 digests.
internal static class StudioProfile {
    static readonly byte[] Purpose = Encoding.UTF8.GetBytes("Obronix Creative Studio profile v1");
    /// <summary>
    /// The embedded list is read on the first ValidLicense call and then reused.
    /// </summary>
    static readonly Lazy<HashSet<string>> Allowed = new Lazy<HashSet<string>>(ReadLicenses);
    internal static string Root {
        get {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obronix Creative Studio", "Workspace");
        }
    }
    static string ProfilePath { get { return Path.Combine(Root, "profile.dat"); } }

    /// <summary>
    /// Each line is added exactly as read, with no trimming, so an entry matches only if it equals
    /// LicenseDigest output character for character.
    /// </summary>
    static HashSet<string> ReadLicenses() {
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("licenses.sha256"))
        using (var reader = new StreamReader(stream)) {
            var values = new HashSet<string>(StringComparer.Ordinal);
            string line;
            while ((line = reader.ReadLine()) != null) values.Add(line);
            return values;
        }
    }

    // Normalizes whitespace and case before forming the lowercase hex digest.
    internal static string LicenseDigest(string value) {
        // Example: "  ab\t\tcd " becomes "AB CD" before hashing.
        string key = Regex.Replace(value.Trim().ToUpperInvariant(), @"\s+", " ");
        using (var sha = SHA256.Create()) {
            // A SHA-256 hash is 32 bytes, so this yields 64 lowercase hex characters.
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "").ToLowerInvariant();
        }
    }

    internal static bool ValidLicense(string digest) {
        return Allowed.Value.Contains(digest);
    }

    static byte[] Derive(string password, byte[] salt) {
        // 160000 iterations of PBKDF2 with SHA-256, producing a 32-byte key.
        using (var keyStream = new Rfc2898DeriveBytes(password, salt, 160000, HashAlgorithmName.SHA256)) return keyStream.GetBytes(32);
    }

    internal static void Save(string password, string digest, string config) {
        // Checked first so nothing is written for an unknown licence.
        if (!ValidLicense(digest)) throw new InvalidOperationException("Lütfen lisans anahtarınızı giriniz.");
        Directory.CreateDirectory(Root);
        var salt = new byte[16];
        using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
        // Layout: bytes 0–15 salt, 16–47 derived key, 48–111 ASCII digest (16 + 32 + 64 = 112);
        // Read and Matches rely on these offsets.
        var payload = new byte[112];
        Buffer.BlockCopy(salt, 0, payload, 0, salt.Length);
        Buffer.BlockCopy(Derive(password, salt), 0, payload, 16, 32);
        // Exactly 64 bytes are copied, so a digest with fewer ASCII bytes makes BlockCopy throw.
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(digest), 0, payload, 48, 64);
        var protectedBytes = ProtectedData.Protect(payload, Purpose, DataProtectionScope.CurrentUser);
        // The config is written before the profile.
        Store(Path.Combine(Root, ".env"), Encoding.UTF8.GetBytes(config));
        Store(ProfilePath, protectedBytes);
    }

    static void Store(string path, byte[] content) {
        // Write to a temporary file first and then replace the existing file,
        // so an interrupted write does not leave the old content deleted.
        string replacement = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try {
            File.WriteAllBytes(replacement, content);
            if (File.Exists(path))
                File.Replace(replacement, path, null);
            else
                File.Move(replacement, path);
        } finally {
            // After a successful replace or move the temporary file is gone; this only removes it
            // after a failure.
            if (File.Exists(replacement)) File.Delete(replacement);
        }
    }

    internal static byte[] Read() {
        try {
            // Files over 4096 bytes are rejected before any decryption is attempted.
            if (!File.Exists(ProfilePath) || new FileInfo(ProfilePath).Length > 4096)
                return null;
            byte[] payload = ProtectedData.Unprotect(File.ReadAllBytes(ProfilePath), Purpose, DataProtectionScope.CurrentUser);
            // A wrong size or a digest no longer in the list returns null, the same result as a
            // missing or undecryptable file.
            return payload.Length == 112 && ValidLicense(Encoding.ASCII.GetString(payload, 48, 64)) ? payload : null;
        } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; } catch (CryptographicException) { return null; }
    }

    internal static bool Matches(string password, byte[] profile) {
        if (profile == null || profile.Length != 112) return false;
        var salt = new byte[16];
        Buffer.BlockCopy(profile, 0, salt, 0, salt.Length);
        var expected = Derive(password, salt);
        int difference = 0;
        // Every byte is XORed and ORed into one value without stopping early, so any single
        // differing byte makes the result nonzero.
        for (int i = 0; i < expected.Length; i++) difference |= expected[i] ^ profile[16 + i];
        return difference == 0;
    }
}
