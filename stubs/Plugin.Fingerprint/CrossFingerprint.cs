// Stand-in for Plugin.Fingerprint: CrossFingerprint.Current, answered by the phone's fingerprint sensor, which the device
// side drives through FingerprintSensor:
//   IsAvailable (sensor present, default true), IsEnrolled (a finger is enrolled, default true),
//   IsWaiting / Prompt (an AuthenticateAsync waits for a finger; its "title: reason"),
//   Touch(bool matches) -> Succeeded or Failed, Cancel() -> Canceled (the person pressed the prompt's Cancel).
// A new AuthenticateAsync, or the caller's CancellationToken, cancels the waiting one. As on Android, the prompt needs the
// app's activity: AuthenticateAsync throws until SetCurrentActivityResolver was called.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static Func<Activity> activityResolver;

        public static IFingerprint Current { get; } = new SensorFingerprint();

        public static void SetCurrentActivityResolver(Func<Activity> resolver) => activityResolver = resolver;

        internal static Activity CurrentActivity => activityResolver != null ? activityResolver()
            : throw new InvalidOperationException("Resolver for the current activity is not set. Call CrossFingerprint.SetCurrentActivityResolver in the start code.");

        sealed class SensorFingerprint : IFingerprint
        {
            /// <summary>
            /// This stub ignores allowAlternativeAuthentication and answers only from the
            /// IsAvailable and IsEnrolled flags, while the plugin also checks the device's own
            /// sensor and, when the argument is true, device credentials.
            /// </summary>
            public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
                => Task.FromResult(FingerprintSensor.Availability);

            public Task<AuthenticationType> GetAuthenticationTypeAsync()
                => Task.FromResult(FingerprintSensor.IsAvailable ? AuthenticationType.Fingerprint : AuthenticationType.None);

            /// <summary>
            /// This stub shows no system prompt: its task completes only when the device side calls
            /// FingerprintSensor.Touch or Cancel, a newer request replaces it, or the token is
            /// canceled.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken))
            {
                _ = CurrentActivity;
                return FingerprintSensor.Wait(authRequestConfig, cancellationToken);
            }
        }
    }

    public static class FingerprintSensor
    {
        static readonly object gate = new object();
        static TaskCompletionSource<FingerprintAuthenticationResult> pending;
        static string prompt;

        public static bool IsAvailable { get; set; } = true;
        public static bool IsEnrolled { get; set; } = true;

        public static bool IsWaiting { get { lock (gate) return pending != null; } }
        public static string Prompt { get { lock (gate) return pending != null ? prompt : null; } }

        public static void Touch(bool matches)
        {
            if (!Finish(null, matches ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed, matches ? null : "Fingerprint not recognized"))
                throw new InvalidOperationException("No fingerprint prompt is open.");
        }

        public static void Cancel()
        {
            if (!Finish(null, FingerprintAuthenticationResultStatus.Canceled, "Cancel"))
                throw new InvalidOperationException("No fingerprint prompt is open.");
        }

        internal static FingerprintAvailability Availability
            => !IsAvailable ? FingerprintAvailability.NoSensor : !IsEnrolled ? FingerprintAvailability.NoFingerprint : FingerprintAvailability.Available;

        internal static Task<FingerprintAuthenticationResult> Wait(AuthenticationRequestConfiguration config, CancellationToken token)
        {
            FingerprintAvailability availability = Availability;
            if (availability != FingerprintAvailability.Available)
                return Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable, ErrorMessage = availability.ToString() });

            var tcs = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<FingerprintAuthenticationResult> previous;
            lock (gate)
            {
                previous = pending;
                pending = tcs;
                prompt = config.Title + ": " + config.Reason;
            }
            previous?.TrySetResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled, ErrorMessage = "Canceled" });
            if (token.CanBeCanceled)
                token.Register(() => Finish(tcs, FingerprintAuthenticationResultStatus.Canceled, "Canceled"));
            return tcs.Task;
        }

        /// <summary>Completes the waiting request (or only <paramref name="only"/> if given); false if none waits.</summary>
        static bool Finish(TaskCompletionSource<FingerprintAuthenticationResult> only, FingerprintAuthenticationResultStatus status, string error)
        {
            TaskCompletionSource<FingerprintAuthenticationResult> tcs;
            lock (gate)
            {
                if (pending == null || (only != null && pending != only)) return false;
                tcs = pending;
                pending = null;
            }
            return tcs.TrySetResult(new FingerprintAuthenticationResult { Status = status, ErrorMessage = error });
        }
    }
}
