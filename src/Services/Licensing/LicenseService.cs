/*
 * Decides whether the program may run, using either a signed licence file or a trial start date
 * kept on disk. CheckStatus uses the licence file when one exists and falls back to the trial only
 * when none does. ActivateWithFile checks a chosen file and copies it into place. Both use
 * ReadLicense, which parses the fields, verifies the signature and matches the hardware id, and
 * leaves the expiry test to its callers.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace POS.Desktop.Services.Licensing;

/// <summary>
/// A licence file holds "HardwareId=", "ExpiresOn=" (yyyy-MM-dd) and "Signature=" lines; the
/// signature is the vendor's RSA-SHA256 (PKCS#1 v1.5) over "hardwareId|expiresOn", checked
/// against the public key below. Without a licence file a 14-day trial runs from the first start.
/// </summary>
public static class LicenseService
{
    private const int TrialDays = 14;

    // SubjectPublicKeyInfo of the vendor's RSA-2048 key; the private key is never in this project.
    private const string VendorPublicKey =
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAw22lrSLDrALO4GF7cvdFxPstXDOKbReihoGz69qhtjF/2a3DsdkFBCTWkx7Ta/qGgiy53ktuIV/XNF9sDq9dBqNFVhmP5oeScyaB7Z/lkq6ksxjWiuj8WBOqFP1b212IsG6j8qfe5zcMn8H35JBr3XZQpgSo4XUh3j7T5c6lJz4NJu4OTY9gq8kTo8Jvu1sl7OTSCVOL+a0ICsODBz81uGPwM7Ziwc3ZbI44Qe+sZ4IH3oZ5KnWYmxXzM8iofUONh4+xs+rPQumoULuid9e0GcBYM+8flFRUVk12WDyt6sQ7A2LT+ARKnQfJ0fysoLgNmY8E7c38mymWdsvFiABjVwIDAQAB";

    private static string TrialFilePath => Path.Combine(AppDataPaths.RootFolder, "trial.dat");

    public static (LicenseStatus Status, int? TrialDaysLeft, DateTime? ExpiresOn) CheckStatus()
    {
        if (File.Exists(AppDataPaths.LicenseFilePath))
        {
            var (error, expiresOn) = ReadLicense(AppDataPaths.LicenseFilePath);
            // A licence file that exists but is invalid counts as NotActivated and never falls
            // back to the trial.
            if (error != null) return (LicenseStatus.NotActivated, null, null);
            // The licence is valid through its expiry day and counts as expired only from the next
            // day.
            return (DateTime.Today > expiresOn ? LicenseStatus.ActivatedExpired : LicenseStatus.Activated, null, expiresOn);
        }

        // The trial starts on the first run; an unreadable start date counts as an ended trial.
        if (!File.Exists(TrialFilePath))
            File.WriteAllText(TrialFilePath, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Example: a trial started 10 days ago gives 4; a start date in the future gives more than
        // 14, capped at 14; 14 or more elapsed days give 0, which means TrialExpired.
        int daysLeft = 0;
        if (DateTime.TryParseExact(File.ReadAllText(TrialFilePath).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
            daysLeft = Math.Min(TrialDays, TrialDays - (DateTime.Today - start).Days);
        return daysLeft > 0 ? (LicenseStatus.TrialActive, daysLeft, null) : (LicenseStatus.TrialExpired, 0, null);
    }

    public static (bool Success, string Message) ActivateWithFile(string path)
    {
        var (error, expiresOn) = ReadLicense(path);
        // Parse, signature and machine errors are reported before the expiry check.
        if (error != null) return (false, error);
        if (DateTime.Today > expiresOn) return (false, $"ملف الترخيص منتهي الصلاحية منذ {expiresOn:yyyy-MM-dd}.");
        try
        {
            // Skips the copy when the chosen file already is the licence file, comparing full
            // paths without regard to case, because copying a file onto itself fails.
            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(AppDataPaths.LicenseFilePath), StringComparison.OrdinalIgnoreCase))
                File.Copy(path, AppDataPaths.LicenseFilePath, true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (false, "تعذر حفظ ملف الترخيص: " + ex.Message);
        }
        return (true, $"تم تفعيل البرنامج بنجاح. الترخيص صالح حتى {expiresOn:yyyy-MM-dd}.");
    }

    /// <summary>
    /// Returns the reason the file is refused (expiry aside), or null with its expiry date.
    /// </summary>
    private static (string? Error, DateTime ExpiresOn) ReadLicense(string path)
    {
        // The same message covers an unreadable file, a missing field and a malformed date.
        const string notLicense = "الملف المختار ليس ملف ترخيص صالح.";
        Dictionary<string, string> fields;
        try
        {
            // Only the first 20 lines are read. Each line splits at its first '=', so Base64
            // padding in the signature survives. Lines without '=' are dropped, and for a repeated
            // key the first value wins.
            fields = File.ReadLines(path).Take(20).Select(l => l.Split('=', 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (notLicense, default);
        }

        // All three fields are required, and the date must be exactly yyyy-MM-dd.
        if (!fields.TryGetValue("HardwareId", out var hardwareId) || !fields.TryGetValue("ExpiresOn", out var expiresText)
            || !fields.TryGetValue("Signature", out var signatureText)
            || !DateTime.TryParseExact(expiresText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiresOn))
            return (notLicense, default);

        bool signatureOk;
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(VendorPublicKey), out _);
            // The signed text uses expiresText as it appears in the file, not the parsed date, so
            // it must match the signed "<hardware id>|<yyyy-MM-dd>" byte for byte.
            signatureOk = rsa.VerifyData(Encoding.UTF8.GetBytes($"{hardwareId}|{expiresText}"),
                Convert.FromBase64String(signatureText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            // Bad Base64, or key or signature data the RSA provider rejects, counts as a wrong
            // signature.
            signatureOk = false;
        }
        if (!signatureOk) return ("توقيع ملف الترخيص غير صحيح، الملف معدّل أو ليس من المورد.", default);

        // Checked only after the signature passes, comparing with this machine's id without regard
        // to case.
        if (!string.Equals(hardwareId, HardwareIdService.GetHardwareId(), StringComparison.OrdinalIgnoreCase))
            return ("ملف الترخيص هذا صادر لجهاز آخر.", default);
        return (null, expiresOn);
    }
}
