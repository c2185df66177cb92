/*
 * Builds a machine identifier from WMI hardware values (system UUID, baseboard serial, processor
 * ID, C: volume serial) and the MAC addresses of active adapters, then hashes them. Each source
 * sits in its own try block, so a failed query drops only that part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace DorneTor.Launcher;

internal static class Fingerprint
{
    internal static string Value()
    {
        var parts = new List<string>();
        try
        {
            using var s = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            // Convert.ToString turns a null property into an empty string, which still takes a
            // slot in the joined text.
            foreach (ManagementObject o in s.Get()) parts.Add(Convert.ToString(o["UUID"]));
        }
        catch { }
        try
        {
            using var s = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
            foreach (ManagementObject o in s.Get()) parts.Add(Convert.ToString(o["SerialNumber"]));
        }
        catch { }
        try
        {
            using var s = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
            foreach (ManagementObject o in s.Get()) parts.Add(Convert.ToString(o["ProcessorId"]));
        }
        catch { }
        try
        {
            using var s = new ManagementObjectSearcher("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID='C:'");
            foreach (ManagementObject o in s.Get()) parts.Add(Convert.ToString(o["VolumeSerialNumber"]));
        }
        catch { }
        try
        {
            // Sorting makes the list independent of enumeration order, but adapters going up or
            // down change it.
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(x => !string.IsNullOrEmpty(x))
                .OrderBy(x => x);
            parts.Add(string.Join(",", macs));
        }
        catch { }
        // Parts join in query order, so any source changing or failing changes the hash.
        var raw = string.Join("|", parts);
        using var sha = SHA256.Create();
        // SHA-256's 32 bytes give 44 Base64 characters with one "=" pad. Swapping "+" and "/" and
        // trimming leaves a 43-character URL-safe string.
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(raw))).Replace("+", "-").Replace("/", "_").TrimEnd('=');
    }
}
