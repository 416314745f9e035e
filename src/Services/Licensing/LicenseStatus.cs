namespace POS.Desktop.Services.Licensing;

/// <summary>
/// NotActivated comes only from a licence file that exists but is refused.
/// </summary>
public enum LicenseStatus
{
    NotActivated,
    TrialActive,
    TrialExpired,
    Activated,
    ActivatedExpired
}
