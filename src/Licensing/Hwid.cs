/*
 * Gives a stable id of this machine: the SHA-256 hex of its name, processor count and OS version.
 * Only machine-wide values go in, so every user of the machine gets the same id; nothing is stored.
 */
using System.Security.Cryptography;
using System.Text;

namespace sixScreenRec.App.Licensing;

public static class Hwid
{
    public static string Get()
    {
        var source = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
    }
}
