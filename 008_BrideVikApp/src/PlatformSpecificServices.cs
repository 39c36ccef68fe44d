/*
 * Bundles the platform-specific service implementations the app depends on into one immutable
 * object, such as navigation, HTTP client creation, barcode scanning and UI-thread dispatch. The
 * constructor validates its arguments and assigns them to get-only properties, which cannot change
 * afterwards. A single instance can therefore be handed around as the app's set of platform
 * services.
 */
using System;

namespace BrideVik.App
{
    public sealed class PlatformSpecificServices
    {
        public ICertificateManager CertificateManager { get; }

        public IPageNavigator PageNavigator { get; }

        public IHttpClientFactory HttpClientFactory { get; }

        public IPushNotificationUriProvider PushNotificationUriProvider { get; }

        public IUiThreadSynchronizer UiThreadSynchronizer { get; }

        public IBarcodeScanner BarcodeScanner { get; }

        public IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// The property name differs from its constructor parameter, asyncFeedbackContextFactory;
        /// callers must use the name as written.
        /// </summary>
        public IAsyncFeedbackContextFactory AsnycAsyncFeedbackContextFactory { get; }

        public IGlobalSettings GlobalSettings { get; }

        /// <summary>
        /// Eight of the nine arguments must be non-null, or an ArgumentNullException naming that
        /// parameter is thrown. globalSettings has no such check, so GlobalSettings can be null.
        /// </summary>
        public PlatformSpecificServices(ICertificateManager certificateManager,
                                        IPageNavigator pageNavigator,
                                        IHttpClientFactory httpClientFactory,
                                        IPushNotificationUriProvider pushNotificationUriProvider,
                                        IUiThreadSynchronizer uiThreadSynchronizer,
                                        IBarcodeScanner barcodeScanner,
                                        IDeviceInfo deviceInfo,
                                        IAsyncFeedbackContextFactory asyncFeedbackContextFactory,
                                        IGlobalSettings globalSettings)
        {
            if (certificateManager == null)
            {
                throw new ArgumentNullException(nameof(certificateManager));
            }

            if (pageNavigator == null)
            {
                throw new ArgumentNullException(nameof(pageNavigator));
            }

            if (httpClientFactory == null)
            {
                throw new ArgumentNullException(nameof(httpClientFactory));
            }

            if (pushNotificationUriProvider == null)
            {
                throw new ArgumentNullException(nameof(pushNotificationUriProvider));
            }

            if (uiThreadSynchronizer == null)
            {
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            }

            if (barcodeScanner == null)
            {
                throw new ArgumentNullException(nameof(barcodeScanner));
            }

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (asyncFeedbackContextFactory == null)
            {
                throw new ArgumentNullException(nameof(asyncFeedbackContextFactory));
            }

            // All checks run before any assignment, so an argument error is reported before any
            // property is set.
            CertificateManager = certificateManager;
            PageNavigator = pageNavigator;
            HttpClientFactory = httpClientFactory;
            PushNotificationUriProvider = pushNotificationUriProvider;
            UiThreadSynchronizer = uiThreadSynchronizer;
            BarcodeScanner = barcodeScanner;
            DeviceInfo = deviceInfo;
            AsnycAsyncFeedbackContextFactory = asyncFeedbackContextFactory;
            GlobalSettings = globalSettings;
        }
    }
}
