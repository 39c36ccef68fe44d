using System.Runtime.CompilerServices;

// The tests build the per-application services (RegistrationService, PushNotificationDispatcher) directly.
[assembly: InternalsVisibleTo("BrideVik.Tests")]
