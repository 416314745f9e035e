/*
 * Drives the licensing service through its trial countdown, refused activations and the hardware
 * identifier, each test starting from the emptied app-data folder that DbTest prepares. The trial
 * test moves the clock by rewriting the trial start-date file directly. The activation test builds
 * a correctly formatted licence signed by a freshly generated RSA key, so the signature itself is
 * the only thing wrong with it.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using POS.Desktop.Services;
using POS.Desktop.Services.Licensing;
using Xunit;

namespace POS.Desktop.Tests;

public class LicenseTests : DbTest
{
    private static string TrialFile => Path.Combine(AppDataPaths.RootFolder, "trial.dat");

    [Fact]
    public void Trial_starts_on_first_run_with_full_days_and_expires_after_its_length()
    {
        Assert.Equal((LicenseStatus.TrialActive, (int?)14, (DateTime?)null), LicenseService.CheckStatus());
        // The second identical call shows that checking again on the same day keeps the full 14
        // days.
        Assert.Equal((LicenseStatus.TrialActive, (int?)14, (DateTime?)null), LicenseService.CheckStatus());

        // A start ten days back leaves 14 − 10 = 4 days; fifteen days back is past the 14-day
        // length and reports expired.
        File.WriteAllText(TrialFile, DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Assert.Equal(4, LicenseService.CheckStatus().Item2);

        File.WriteAllText(TrialFile, DateTime.Today.AddDays(-15).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Assert.Equal(LicenseStatus.TrialExpired, LicenseService.CheckStatus().Item1);
    }

    [Fact]
    public void Files_that_are_not_licences_or_are_not_vendor_signed_are_refused()
    {
        var notLicense = Path.Combine(AppDataPaths.RootFolder, "notes.lic");
        File.WriteAllText(notLicense, "hello");
        Assert.False(LicenseService.ActivateWithFile(notLicense).Item1);
        Assert.False(LicenseService.ActivateWithFile(Path.Combine(AppDataPaths.RootFolder, "missing.lic")).Item1);
        Assert.False(File.Exists(AppDataPaths.LicenseFilePath));

        // Right machine and a future date, but signed with a key that is not the vendor's.
        var hardwareId = HardwareIdService.GetHardwareId();
        var expiresOn = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        using var forgeryKey = RSA.Create(2048);
        // The signed payload is the hardware id and expiry joined by a pipe, hashed with SHA-256
        // under PKCS#1 v1.5 padding: the same values the file lists on its HardwareId and
        // ExpiresOn lines.
        var signature = forgeryKey.SignData(Encoding.UTF8.GetBytes($"{hardwareId}|{expiresOn}"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var forged = Path.Combine(AppDataPaths.RootFolder, "forged.lic");
        File.WriteAllText(forged, $"HardwareId={hardwareId}\nExpiresOn={expiresOn}\nSignature={Convert.ToBase64String(signature)}\n");

        var (success, message) = LicenseService.ActivateWithFile(forged);
        Assert.False(success);
        Assert.Contains("توقيع", message);
        Assert.False(File.Exists(AppDataPaths.LicenseFilePath));

        // Placing the forged file straight at the licence path, skipping activation, still yields
        // NotActivated with no days or expiry, as does a file that is not a licence at all.
        File.Copy(forged, AppDataPaths.LicenseFilePath);
        Assert.Equal((LicenseStatus.NotActivated, (int?)null, (DateTime?)null), LicenseService.CheckStatus());
        File.Copy(notLicense, AppDataPaths.LicenseFilePath, true);
        Assert.Equal(LicenseStatus.NotActivated, LicenseService.CheckStatus().Item1);
    }

    [Fact]
    public void Hardware_id_is_stable_and_readable()
    {
        var id = HardwareIdService.GetHardwareId();
        Assert.Equal(id, HardwareIdService.GetHardwareId());
        // Expects four groups of four uppercase hex digits joined by hyphens, such as
        // 0A1B-2C3D-4E5F-6789.
        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", id);
    }
}
