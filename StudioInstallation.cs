/*
 * Records an install folder in the machine-wide registry product key and later checks a folder
 * against that record. Register encrypts the normalized path with machine-scope DPAPI, and
 * IsRegistered decrypts it and compares, so both must go through the same Canonical form.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class StudioInstallation
{
    internal const string Name = "Obronix Creative Studio";
    internal const string ProductKey = @"SOFTWARE\Obronix Creative Studio";
    internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ObronixCreativeStudio";
    internal static string Folder
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Name); }
    }
    /// <summary>
    /// Resolves relative parts and drops a trailing separator, so "C:\Apps\Studio\" and
    /// "C:\Apps\Studio" give the same string.
    /// </summary>
    private static string Canonical(string path)
    {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
    }
    internal static void Register(string folder)
    {
        // Overwrites any earlier MachineInstallation value, so only the last registered folder is
        // kept.
        using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ProductKey))
            key.SetValue("MachineInstallation", ProtectedData.Protect(
                Encoding.UTF8.GetBytes(Canonical(folder)), null, DataProtectionScope.LocalMachine));
    }
    internal static bool IsRegistered(string folder)
    {
        try
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductKey))
            {
                var bytes = key == null ? null : key.GetValue("MachineInstallation") as byte[];
                // The comparison ignores case. A missing key or value gives false, and decryption,
                // access or IO failures are caught below as false.
                return bytes != null && string.Equals(Canonical(folder),
                    Encoding.UTF8.GetString(ProtectedData.Unprotect(bytes, null, DataProtectionScope.LocalMachine)),
                    StringComparison.OrdinalIgnoreCase);
            }
        }
        catch (CryptographicException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (System.Security.SecurityException) { return false; }
        catch (IOException) { return false; }
    }
}
