using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace POS.Desktop.Services.Licensing;

public static class HardwareIdService
{
    /// <summary>
    /// A hash of facts that stay the same across OS updates, shown as XXXX-XXXX-XXXX-XXXX so the
    /// user can read it out to the vendor.
    /// </summary>
    public static string GetHardwareId()
    {
        var facts = string.Join("|", Environment.MachineName.ToUpperInvariant(), Environment.ProcessorCount,
            RuntimeInformation.OSArchitecture, Environment.OSVersion.Platform);
        var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(facts)), 0, 8);
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
    }
}
