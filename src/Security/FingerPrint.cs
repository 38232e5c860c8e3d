/*
 * Derives a machine identifier by joining the machine name, processor count, platform, bitness and
 * system directory with '|', hashing them with SHA-256 and keeping the first 32 uppercase hex
 * characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenreVik.Security
{
    internal static class FingerPrint
    {
        internal static string Value()
        {
            string facts = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.Platform + "|" + Environment.Is64BitOperatingSystem + "|" + Environment.SystemDirectory;
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(facts))).Replace("-", "").Substring(0, 32);
            }
        }
    }
}
