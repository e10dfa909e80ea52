/*
 * Creates one game-wide object at startup. It fixes the screen orientation and sleep timeout,
 * starts fetching a remote configuration, and derives from that configuration a future ads
 * implementation chosen by the configuration's ads rule. Analytics sessions open on creation,
 * close on pause or quit, and reopen on resume through app lifecycle subscriptions. The object is
 * built either by an explicit setup call or lazily by the instance property from the static
 * LORVARELSettings values, and only the first of these succeeds.
 */
using System;
using System.Runtime.CompilerServices;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Functional.Matching;
using Chartboost;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Exception = System.Exception;

namespace com.beltelor.LORVARELGame {
    public class LORVARELGame {
        private const string PP_KEY_CLIENT_ID = "google-analytics-client-id";

        /// <summary>
        /// Holds the single instance; it stays null until setup runs, which is all that initialized
        /// reports.
        /// </summary>
        private static LORVARELGame _instance;
        public readonly Client analytics;
        /// <summary>
        /// Static so the constructor's SessionStart call is guarded by a flag that lives outside
        /// any instance; OnApplicationQuit ends the session only once it is set.
        /// </summary>
        private static bool sessionStarted;
        public readonly bool portrait;
        public readonly ScreenOrientation[] screenOrientations;

        public readonly Future<LORVARELConfig> configuration;
        public readonly Future<LORVARELAds> ads;

        private LORVARELGame(
            bool portrait, int sleepTimeout, string configurationUrl,
            Option<AnalyticsData> analyticsData
        ) {
            this.portrait = portrait;
            // Lists the orientations allowed for the chosen mode; the autorotate flags below apply
            // the same split to Unity's Screen.
            screenOrientations = portrait
                ? new[] { ScreenOrientation.Portrait, ScreenOrientation.PortraitUpsideDown }
                : new[] {
                    ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeLeft,
                    ScreenOrientation.LandscapeRight
                  };

            Screen.autorotateToLandscapeLeft = !portrait;
            Screen.autorotateToLandscapeRight = !portrait;
            Screen.autorotateToPortrait = portrait;
            Screen.autorotateToPortraitUpsideDown = portrait;

            Screen.sleepTimeout = sleepTimeout;

            // Appending the current tick count as a query parameter makes each launch request a
            // distinct URL, so an earlier cached response for the same address is not reused.
            configuration = 
                LORVARELConfig.apply(configurationUrl + "?t=" + System.DateTime.Now.Ticks);
            // A failed load is only logged; a successful one needs no action here because the ads
            // future below consumes it.
            configuration.onComplete(_ => _.voidFold(c => { }, Log.error));

            // Once the configuration arrives, the ads rule picks the implementation. Always gives
            // full ads, Never gives the no-op version, and Unlicensed defers to checkLicense. Any
            // other subtype of the rule throws ArgumentException inside this mapping.
            ads = configuration.flatMap(c => 
                Match.match<LORVARELConfig.IAdsEnabledWhen>(c.adsEnabledWhen).returning<Future<LORVARELAds>>()
                 .when((LORVARELConfig.AdsEnabledWhen.Always _) => 
                    Future.successful<LORVARELAds>(new LorvarelAdsImpl(c))
                 )
                 .when((LORVARELConfig.AdsEnabledWhen.Never _) => 
                    Future.successful<LORVARELAds>(new LorvarelAdsNoOpImpl())
                 )
                 .when((LORVARELConfig.AdsEnabledWhen.Unlicensed data) =>
                    checkLicense(c, data)
                 )
                 .getOrElse(() => F.throws<Future<LORVARELAds>>(
                     new ArgumentException("Unknown type: " + c.adsEnabledWhen)
                 ))
            );

            // Without analytics data a no-op client is used, so the session calls here and in the
            // lifecycle handlers need no null checks.
            analytics = analyticsData.map(ad => 
                (Client) new ClientImpl(ad.trackingId, analyticsClientId, ad.applicationName, ad.applicationVersion)).getOrElse(
                () => new ClientNoOpImpl()
            );

            if (!sessionStarted) {
                analytics.SessionStart();
                sessionStarted = true;
            }

            // A pause ends the analytics session and a resume starts a new one; quitting ends it.
            ASync.onAppPause.subscribe(OnApplicationPause);
            ASync.onAppQuit.subscribe(_ => OnApplicationQuit());

            // Initial setting up
            AndroidView.hideNavigationBar();
        }

        /// <summary>
        /// The first read with no instance calls setup with the LORVARELSettings values. After
        /// that, a direct setup call throws.
        /// </summary>
        public static LORVARELGame instance {
            get { return _instance ?? setup(
                LORVARELSettings.portrait, LORVARELSettings.screenTimeout, 
                LORVARELSettings.configurationUrl,
                LORVARELSettings.analytics
            ); }
        }

        public static bool initialized {
            get { return _instance != null; }
        }

        private static string analyticsClientId {
            get {
                // An empty stored value means no id was saved yet. A random one is generated and
                // persisted, so later launches report the same client id.
                var clientId = PlayerPrefs.GetString(PP_KEY_CLIENT_ID, string.Empty);
                if (clientId == string.Empty) {
                    clientId = ClientImpl.randomClientId;
                    PlayerPrefs.SetString(PP_KEY_CLIENT_ID, clientId);
                }
                return clientId;
            }
        }

        public static LORVARELGame setup(
            bool portrait, int sleepTimeout, string configurationUrl, Option<AnalyticsData> analyticsData
        ) {
            // This may run only once. Later callers must use instance, which calls this with
            // LORVARELSettings when nothing exists yet.
            if (_instance != null) throw new Exception("Already initialized, please use .instance!");
            _instance = new LORVARELGame(portrait, sleepTimeout, configurationUrl, analyticsData);
            return _instance;
        }

        public static void OnGUI() {
            // Acts only after the ads future has completed with a value. While a Chartboost
            // impression is visible, Unity GUI controls are disabled so they don't react beneath
            // it.
            instance.ads.value.flatMap(_ => _.value).each(ads => {
                    if (ads.networkInitialized(AdNetwork.Chartboost))
                        GUI.enabled = !CBBinding.isImpressionVisible();
                }
            );
        }

        public static bool ESCPressed {
            // True only when Escape went down this frame and Chartboost did not consume the back
            // press for its own overlay.
            get { return Input.GetKeyDown(KeyCode.Escape) && !CBBinding.onBackPressed(); }
        }

        private void OnApplicationQuit() {
            if (sessionStarted) analytics.SessionEnd();
        }

        private void OnApplicationPause(bool paused) {
            if (paused) analytics.SessionEnd();
            else {
                // The navigation bar is hidden again on resume, as it was at startup.
                AndroidView.hideNavigationBar();
                analytics.SessionStart();
            }
        }

        private static Future<LORVARELAds> checkLicense(LORVARELConfig config, LORVARELConfig.AdsEnabledWhen.Unlicensed data) {
            // On Android a successful license check yields the no-op ads, and any failure is
            // recovered into full ads. For example, a check that fails within timeoutS gives
            // LorvarelAdsImpl. Other platforms throw IllegalStateException.
            if (Application.platform == RuntimePlatform.Android)
                return LVLChecker.check(data.timeoutS, data.androidPublicKey)
                    .map(_ => (LORVARELAds) new LorvarelAdsNoOpImpl())
                    .recover(e => F.some((LORVARELAds) new LorvarelAdsImpl(config)));
            else throw new IllegalStateException("License checking on " + Application.platform + " is not implemented!");
        }

        public class AnalyticsData {
            public readonly string trackingId, applicationName, applicationVersion;

            public AnalyticsData(string trackingId, string applicationName, string applicationVersion) {
                this.trackingId = trackingId;
                this.applicationName = applicationName;
                this.applicationVersion = applicationVersion;
            }
        }
    }

    public static class LORVARELSettings {
        public static readonly bool portrait = true;
        public static readonly int screenTimeout = -1;
        public static readonly string appVersion = "1.0";
        public static readonly string configurationUrl = "http://shared.example/switches/slice-the-cheese-test.json";
        public static readonly Option<LORVARELGame.AnalyticsData> analytics = F.some(new LORVARELGame.AnalyticsData("UA-00000000-0", "Slice the Cheese", appVersion));
    }
}
