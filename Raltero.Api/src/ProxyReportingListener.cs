/*
 * Forwards analytic events from an event service to the proxy client services registered on
 * RalteroApplication. The constructor subscribes to every event through AllEvents and to six event
 * classes through per-class handlers, and Stop removes exactly those subscriptions. The class
 * handlers turn application, purchase, login, error and announcement events into the proxy's typed
 * report calls, and ConfirmListener logs any call that fails. Generic events go through
 * ReportAllAnalytics or ReportClassAnalytic, which test IsSendAnalyticsEnabled in opposite ways,
 * and both then pass to ReportAnalytic. Services are looked up again on every event, and a missing
 * service means the event is not sent.
 */
using Raltero.Utils;

namespace Raltero.Api
{
    using System.Collections.Generic;
    using System;

    internal class ProxyReportingListener
    {
        public ProxyReportingListener(IAnalyticEventService analyticEventService)
        {
            Validation.CheckNotNull(analyticEventService, "analyticEventService");

            this.analyticEventService = analyticEventService;
            // Every event reaches this handler, but ReportAllAnalytics sends it only when the
            // configuration enables sending.
            analyticEventService.AllEvents += ReportAllAnalytics;
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Application,
                ApplicationEventListener);
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Purchase,
                PurchaseEventListener);
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Login,
                LoginEventListener);
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Error,
                ErrorEventListener);
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Announcement,
                AnnouncementEventListener);
            // Game events have no typed proxy call, so they go to ReportClassAnalytic, which sends
            // only when send-all is off or there is no configuration.
            analyticEventService.RegisterForClassEvents(
                AnalyticEventClass.Game,
                ReportClassAnalytic);
        }

        /// <summary>
        /// Uses the same handler delegates as the constructor, so each removal matches its
        /// subscription; after this the service no longer calls into this instance.
        /// </summary>
        public void Stop()
        {
            analyticEventService.AllEvents -= ReportAllAnalytics;
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Application,
                ApplicationEventListener);
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Purchase,
                PurchaseEventListener);
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Login,
                LoginEventListener);
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Error,
                ErrorEventListener);
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Announcement,
                AnnouncementEventListener);
            analyticEventService.UnregisterForClassEvents(
                AnalyticEventClass.Game,
                ReportClassAnalytic);
        }

        private void ApplicationEventListener(IAnalyticEvent analyticEvent)
        {
            IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
            // With no proxy client the event is dropped, including the fallback in the final else
            // branch.
            if (proxy == null) return;
            if (analyticEvent.IsEventType(ApplicationEventTypes.Install))
            {
                // An event whose type is Install is expected to be an InstallAnalytic; its
                // referrer travels in a one-entry extra-data dictionary.
                InstallAnalytic installEvent = analyticEvent as InstallAnalytic;
                proxy.ReportInstall(
                    installEvent.AppVersion, 
                    new Dictionary<string, object> { {"referrer", installEvent.Referrer} },
                    ConfirmListener);
            }
            else if (analyticEvent.IsEventType(ApplicationEventTypes.Launch))
            {
                LaunchAnalytic launchEvent = analyticEvent as LaunchAnalytic;
                proxy.ReportLaunch(launchEvent.AppVersion, null, ConfirmListener);
            }
            else if (analyticEvent.IsEventType(ApplicationEventTypes.Resume))
            {
                PauseResumeAnalytic pauseEvent = analyticEvent as PauseResumeAnalytic;
                // The pause/resume reason is sent as its enum name string.
                proxy.ReportResume(
                    RalteroApplication.Instance.ActiveUserSession,
                    pauseEvent.Reason.ToString(),
                    ConfirmListener);
            }
            else
            {
                // Other application types, such as Sound, View or Upgrade, take the class path and
                // are sent at most once overall.
                ReportClassAnalytic(analyticEvent);
            }
        }

        private void PurchaseEventListener(IAnalyticEvent analyticEvent)
        {
            IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
            if (proxy == null) return;
            // Only Bundle and Boost purchases are reported here; the two calls differ only in the
            // product type passed.
            if (analyticEvent.IsEventType(PurchaseEventTypes.Bundle))
            {
                BundlePurchaseAnalytic bundlePurchaseAnalytic = analyticEvent as BundlePurchaseAnalytic;
                proxy.ReportPurchase(
                    RalteroApplication.Instance.ActiveUserSession, 
                    bundlePurchaseAnalytic.BundleId,
                    bundlePurchaseAnalytic.Price, 
                    bundlePurchaseAnalytic.CurrencyCode,
                    bundlePurchaseAnalytic.TransactionId, 
                    bundlePurchaseAnalytic.Origin,
                    bundlePurchaseAnalytic.FullName,
                    RalteroProductType.TokenBundle,
                    ConfirmListener);
            }
            else if (analyticEvent.IsEventType(PurchaseEventTypes.Boost))
            {
                BoostBundlePurchaseAnalytic boostPurchaseAnalytic = analyticEvent as BoostBundlePurchaseAnalytic;
                proxy.ReportPurchase(
                    RalteroApplication.Instance.ActiveUserSession, 
                    boostPurchaseAnalytic.BundleId,
                    boostPurchaseAnalytic.Price,
                    boostPurchaseAnalytic.CurrencyCode,
                    boostPurchaseAnalytic.TransactionId, 
                    boostPurchaseAnalytic.Origin,
                    boostPurchaseAnalytic.FullName,
                    RalteroProductType.Boost,
                    ConfirmListener);
            }
        }

        private void LoginEventListener(IAnalyticEvent analyticEvent)
        {
            // Only registrations get a typed report, carrying the platform registration key; other
            // login events reach the proxy only through AllEvents.
            if (analyticEvent.IsEventType(LoginEventTypes.Register))
            {
                IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
                if (proxy == null) return;
                proxy.ReportRegistration(
                    RalteroApplication.Instance.ActiveUserSession, 
                    RalteroApplication.Instance.PlatformInfo.RegistrationKey,
                    ConfirmListener);
            }
        }

        private void ErrorEventListener(IAnalyticEvent analyticEvent)
        {
            ErrorMessageAnalytic errorAnalytic = analyticEvent as ErrorMessageAnalytic;
            if (errorAnalytic != null)
            {
                // The exception part is optional: for a plain error message this is null, so null
                // is passed as the exception.
                ExceptionAnalytic exceptionAnalytic = errorAnalytic as ExceptionAnalytic;
                IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
                if (proxy == null) return;
                proxy.ReportError(
                    RalteroApplication.Instance.ActiveUserSession,
                    errorAnalytic.Message,
                    exceptionAnalytic != null ? exceptionAnalytic.Exception : null,
                    analyticEvent.EventData,
                    ConfirmListener);
            }
        }

        private void AnnouncementEventListener(IAnalyticEvent analyticEvent)
        {
            // Events in the Announcement class that are not AnnouncementAnalytic instances are
            // ignored.
            AnnouncementAnalytic announcementAnalytic = analyticEvent as AnnouncementAnalytic;
            if (announcementAnalytic != null)
            {
                IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
                if (proxy == null) return;
                proxy.ReportEvent(
                    RalteroApplication.Instance.ActiveUserSession,
                    announcementAnalytic.EventClass,
                    announcementAnalytic.EventType,
                    announcementAnalytic.Campaign,
                    announcementAnalytic.Label,
                    announcementAnalytic.EventData,
                    ConfirmListener);
            }
        }

        private void ReportAllAnalytics(IAnalyticEvent analyticEvent)
        {
            IRalteroConfiguration platformConfig = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            // A missing configuration means nothing is sent here; ReportClassAnalytic covers that
            // case for the classes it is registered for.
            if (platformConfig != null && platformConfig.IsSendAnalyticsEnabled)
            {
                ReportAnalytic(analyticEvent);
            }
        }

        /// <summary>
        /// Reports what ReportAllAnalytics leaves out, so that each event is reported once.
        /// </summary>
        private void ReportClassAnalytic(IAnalyticEvent analyticEvent)
        {
            // Example: with a configuration whose sending is enabled, a Game event is sent by
            // ReportAllAnalytics and skipped here; with sending disabled or no configuration, only
            // this path sends it.
            IRalteroConfiguration platformConfig = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            if (platformConfig == null || !platformConfig.IsSendAnalyticsEnabled)
            {
                ReportAnalytic(analyticEvent);
            }
        }

        private void ReportAnalytic(IAnalyticEvent analyticEvent)
        {
            IRalteroConfiguration platformConfig = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            // A missing configuration counts as allowing reports, so only an explicit false for
            // IsReportAnalyticsEnabled blocks them.
            if (platformConfig == null || platformConfig.IsReportAnalyticsEnabled)
            {
                // The Plus client is preferred and is called without a callback, so its failures
                // never reach ConfirmListener.
                IProxyClientPlus proxyPlus = RalteroApplication.Instance.GetService<IProxyClientPlus>();
                if (proxyPlus != null)
                {
                    proxyPlus.ReportAnalytic(
                        RalteroApplication.Instance.ActiveUserSession,
                        analyticEvent.Serialize());
                }
                else
                {
                    IProxyClient proxy = RalteroApplication.Instance.GetService<IProxyClient>();
                    if (proxy != null)
                    {
                        proxy.ReportAnalytic(
                            RalteroApplication.Instance.ActiveUserSession,
                            analyticEvent.Serialize(),
                            ConfirmListener);
                    }
                }
            }
        }

        private void ConfirmListener(AsyncCallResult result)
        {
            // Successful results are ignored, and failures are only logged as warnings without a
            // retry.
            if (result.HasException)
            {
                RalteroApplication.LogWarning("Proxy Report Failed", result.Exception);
            }
        }

        /// <summary>
        /// Kept so that Stop unsubscribes from the same service the constructor registered with.
        /// </summary>
        private IAnalyticEventService analyticEventService;
    }
}
