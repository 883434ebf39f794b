// Stand-in for Plugin.Fingerprint.Abstractions: the plugin's request, result and availability types and the IFingerprint
// interface that CrossFingerprint.Current implements (see FingerprintSensor.cs for the sensor behind it).
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType { None, Fingerprint, Face }

    public enum FingerprintAvailability { Available, NoSensor, NoFingerprint, Unknown }

    /// <summary>
    /// This stub's result status has only five values, while the plugin's own enum has more, such
    /// as FallbackRequested and TooManyAttempts.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, Failed, Canceled, NotAvailable }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken));
    }
}
