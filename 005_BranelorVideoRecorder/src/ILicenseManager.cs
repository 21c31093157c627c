/*
 * Contract for validating a license PIN and reporting whether the license dialog may be shown.
 */
namespace Branelor.VideoRecorder
{
    internal interface ILicenseManager
    {
        bool CanDisplayLicenseDialog { get; }

        bool ValidateLicense(string pin);
    }
}
