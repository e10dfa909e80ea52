/*
 * Loads a remote configuration and turns it into typed, read-only ad and link settings. apply
 * fetches a Config from a URL and passes the result to the private constructor. The constructor
 * reads one section per ad network, three optional placement sections (interstitials,
 * incentivized, banner), the rule deciding when ads are enabled, and a links section. Each nested
 * class is an immutable holder whose ToString prints its values. The adNet*Enabled helpers run a
 * caller's predicate on a placement's network list and answer false when that placement is not
 * configured.
 */
using System;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

public partial class LORVARELConfig
{
    public readonly Admob admob;
    public readonly AdBuddiz adBuddiz;
    public readonly Applifier applifier;
    public readonly Chartboost chartboost;
    public readonly RevMob revmob;
    public readonly Vungle vungle;
    public readonly AdColony adColony;
    /// <summary>
    /// The three placement sections are read with optSubConfig, so each is an empty Option when its
    /// ads.* section is absent, and callers must check before use.
    /// </summary>
    public readonly Option<Interstitials> interstitials;
    public readonly Option<Incentivized> incentivized;
    public readonly Option<Banner> banner;
    public readonly Links links;

    /// <summary>
    /// The raw Config the fields were parsed from; ToString prints it after the parsed values.
    /// </summary>
    public readonly Config underlying;
    public readonly IAdsEnabledWhen adsEnabledWhen;

    /// <summary>
    /// Each network's section key is built from AdNetworkNames, so AdMob settings live under ads.
    /// followed by the name mapped for AdNetwork.AdMob, not under a literal string in this file.
    /// </summary>
    private LORVARELConfig(Config config)
    { 
      underlying = config;
      admob = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.AdMob]}").mapVal(cfg => new Admob(
        publisherId: cfg.getString("publisher-id"),
        interstitialId: cfg.getString("interstitial-id"),
        bannerId: cfg.getString("banner-id")
      ));
      adBuddiz = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.AdBuddiz]}").mapVal(cfg => new AdBuddiz(
        publisherKey: cfg.getString("publisher-key")
      ));
      applifier = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.Applifier]}").mapVal(cfg => new Applifier(
        gameId: cfg.getString("game-id"),
        zoneId: cfg.getString("zone-id"),
        incZoneId: cfg.getString("inc-zone-id"),
        incRewardKey: cfg.getString("inc-reward-key")
      ));
      chartboost = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.Chartboost]}").mapVal(cfg => new Chartboost(
        appId: cfg.getString("app-id"),
        appSignature: cfg.getString("app-signature")
      ));
      // RevMob needs two screen rectangles, read from banner-rects.top and banner-rects.bottom and
      // built by rect. Each edge and size may therefore be given either as a percentage key or as
      // an absolute key ending in -a.
      revmob = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.RevMob]}").mapVal(cfg => {
        var rectCfg = cfg.getSubConfig("banner-rects");
        return new RevMob(
          cfg.getString("app-id"),
          topBannerRect: rect(rectCfg.getSubConfig("top")),
          bottomBannerRect: rect(rectCfg.getSubConfig("bottom"))
        );
      });
      vungle = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.Vungle]}").mapVal(cfg => new Vungle(
        appId: cfg.getString("app-id"),
        displayCloseButton: cfg.getBool("display-close-button")
      ));
      adColony = config.getSubConfig($"ads.{AdNetworkNames.map[AdNetwork.AdColony]}").mapVal(cfg => new AdColony(
        appId: cfg.getString("app-id"),
        zoneId: cfg.getString("zone-id")
      ));
      // Inside this section the start and quit delays and the manual and mid-game blocks are
      // optional. refresh-period, global-delay, global-cooldown and services are read with the
      // required getters.
      interstitials = config.optSubConfig("ads.interstitials").map(cfg => new Interstitials(
        startDelay: cfg.optFloat("at-start"),
        quitDelay: cfg.optFloat("at-quit"),
        manual: cfg.optSubConfig("manual").map(mCfg => new Interstitials.Manual(
          delay: mCfg.getInt("delay"), cooldown: mCfg.getInt("cooldown")
        )),
        midgame: cfg.optSubConfig("mid-game").map(mgCfg => new Interstitials.Midgame(
          periodS: mgCfg.getInt("period-s"),
          maxPeriodS: mgCfg.getInt("max-period-s"),
          counterMultiplier: mgCfg.getFloat("counter-multiplier")
        )),
	      refreshPeriod: cfg.getInt("refresh-period"),
        globalDelay: cfg.getInt("global-delay"),
        globalCooldown: cfg.getInt("global-cooldown"),
        adNetworks: AdNetworkEmitter.apply(cfg.getSubConfig("services"))
      ));
      incentivized = config.optSubConfig("ads.incentivized").map(cfg => new Incentivized(
        adNetworks: AdNetworkEmitter.apply(cfg.getSubConfig("services"))
      ));
      // The banner position comes from the type key and the networks from services, the same
      // layout the other placements use.
      banner = config.optSubConfig("ads.banner").map(cfg => new Banner(
        cfg.getString("type").mapVal<string, Banner.Type>(v => {
          // Only the exact lowercase strings top and bottom are accepted; any other value throws,
          // with the offending value quoted in the message.
          switch (v) {
          case "top": return Banner.Type.Top;
          case "bottom": return Banner.Type.Bottom;
          default: throw new Exception($"Unknown banner type: '{v}'");
          }
        }), 
        adNetworks: AdNetworkEmitter.apply(cfg.getSubConfig("services"))
      ));
      // Picks one IAdsEnabledWhen variant from the value key of ads.enabled-when.
      adsEnabledWhen = 
        config.getSubConfig("ads.enabled-when").mapVal<Config, IAdsEnabledWhen>(cfg => {
          var value = cfg.getString("value");
          switch(value) {
          case "never": return new AdsEnabledWhen.Never();
          case "always": return new AdsEnabledWhen.Always();
          // The unlicensed variant reads its public key and its timeout from keys nested under
          // unlicensed, within the same enabled-when section.
          case "unlicensed": return new AdsEnabledWhen.Unlicensed(
            androidPublicKey: cfg.getString("unlicensed.android-public-key"),
            timeoutS: cfg.getFloat("unlicensed.license-check-timeout-s")
          );
          // The message prints the whole enabled-when section rather than only the value key.
          default: throw new Exception($"Unknown 'ads enabled when': '{cfg}'");
        }}
      );

      // Links keeps its section unparsed; each link is looked up when it is asked for.
      links = new Links(config.getSubConfig("links"));
    }

    public class Admob {
      public readonly string publisherId, interstitialId, bannerId;

      public Admob(string publisherId, string interstitialId, string bannerId) {
        this.publisherId = publisherId; this.interstitialId = interstitialId; this.bannerId = bannerId;
      }

      public override string ToString() => $"AdMob[publisherId: {publisherId}, interstitialId: {interstitialId}, bannerId: {bannerId}]";
    }

    public class AdBuddiz {
      public readonly string publisherKey;

      public AdBuddiz(string publisherKey) {
        this.publisherKey = publisherKey;
      }

      public override string ToString() => $"AdBuddiz[publisherKey: {publisherKey}]";
    }

    public class Applifier {
      public readonly string gameId, zoneId, incZoneId, incRewardKey;

      public Applifier(string gameId, string zoneId, string incZoneId, string incRewardKey) {
        this.incRewardKey = incRewardKey; this.incZoneId = incZoneId; this.zoneId = zoneId; this.gameId = gameId;
      }

      public override string ToString() => $"Applifier[gameId: {gameId}, zoneId: {zoneId}, incZoneId: {incZoneId}, incRewardKey: {incRewardKey}]";
    }

    public class Chartboost {
      public readonly string appId, appSignature;

      public Chartboost(string appId, string appSignature) {
        this.appId = appId; this.appSignature = appSignature;
      }

      public override string ToString() => $"Chartboost[appId: {appId}, appSignature: {appSignature}]";
    }

    public class RevMob {
      public readonly string appId;
      public readonly Rect topBannerRect;
      public readonly Rect bottomBannerRect;

      public RevMob(string appId, Rect topBannerRect, Rect bottomBannerRect) {
        this.appId = appId; this.topBannerRect = topBannerRect; this.bottomBannerRect = bottomBannerRect;
      }

      public override string ToString() => $"RevMob[appId: {appId}, topBannerRect: {topBannerRect}, bottomBannerRect: {bottomBannerRect}]";
    }

    public class Vungle {
      public readonly string appId;
      public readonly bool displayCloseButton;

      public Vungle(string appId, bool displayCloseButton) {
        this.appId = appId; this.displayCloseButton = displayCloseButton;
      }

      public override string ToString() => $"Vungle[appId: {appId}, displayCloseButton: {displayCloseButton}]";
    }

    public class AdColony {
      public readonly string appId;
      public readonly string zoneId;

      public AdColony(string appId, string zoneId) {
        this.appId = appId; this.zoneId = zoneId;
      }

      public override string ToString() => $"AdColony[appId: {appId}, zoneId: {zoneId}]";
    }

    /// <summary>
    /// Holds the interstitial placement's settings: optional start and quit delays, optional manual
    /// and mid-game blocks, required integer timings and the networks to draw from.
    /// </summary>
    public class Interstitials {
      public readonly Option<float> startDelay;
      public readonly Option<float> quitDelay;
      public readonly Option<Manual> manual;
      public readonly Option<Midgame> midgame;
      public readonly int refreshPeriod;
      public readonly int globalDelay;
      public readonly int globalCooldown;
      public readonly AdNetworkEmitter adNetworks;

      public Interstitials(
        Option<float> startDelay, Option<float> quitDelay, 
        Option<Manual> manual, Option<Midgame> midgame,
        int refreshPeriod,
        int globalDelay, int globalCooldown, AdNetworkEmitter adNetworks
      ) {
        this.startDelay = startDelay;
        this.quitDelay = quitDelay;
        this.manual = manual;
        this.midgame = midgame;
        this.refreshPeriod = refreshPeriod;
        this.globalDelay = globalDelay;
        this.globalCooldown = globalCooldown;
        this.adNetworks = adNetworks;
      }

      public override string ToString() => 
        $"Interstitials[startDelay: {startDelay}, quitDelay: {quitDelay}, manual: {manual}, midgame: {midgame}, " +
        $"refreshPeriod: {refreshPeriod}, globalDelay: {globalDelay}, globalCooldown: {globalCooldown}, adNetworks: {adNetworks}]";

      /// <summary>
      /// Mid-game settings: two integer periods and a float multiplier, all required once mid-game
      /// is present.
      /// </summary>
      public class Midgame {
        public readonly int periodS;
        public readonly int maxPeriodS;
        public readonly float counterMultiplier;

        public Midgame(int periodS, int maxPeriodS, float counterMultiplier) {
          this.periodS = periodS; this.maxPeriodS = maxPeriodS; this.counterMultiplier = counterMultiplier;
        }

        public override string ToString() => $"Midgame[periodS: {periodS}, maxPeriodS: {maxPeriodS}, counterMultiplier: {counterMultiplier}]";
      }

      public class Manual {
        public readonly int delay;
        public readonly int cooldown;

        public Manual(int delay, int cooldown) {
          this.delay = delay; this.cooldown = cooldown;
        }

        public override string ToString() => $"Manual[delay: {delay}, cooldown: {cooldown}]";
      }
    }

    public class Incentivized {
      public readonly AdNetworkEmitter adNetworks;

      public Incentivized(AdNetworkEmitter adNetworks) {
        this.adNetworks = adNetworks;
      }

      public override string ToString() => $"Incentivized[adNetworks: {adNetworks}]";
    }

    /// <summary>
    /// A banner placement is one fixed position plus the networks that may fill it.
    /// </summary>
    public class Banner {
      public readonly Type type;
      public readonly AdNetworkEmitter adNetworks;

      public Banner(Type type, AdNetworkEmitter adNetworks) {
        this.type = type;
        this.adNetworks = adNetworks;
      }

      public override string ToString() => $"Banner[type: {type}, adNetworks: {adNetworks}]";

      public enum Type { Top, Bottom }
    }

    /// <summary>
    /// Each property lookup goes to the stored Config through optString every time it is read, so
    /// nothing is cached and a missing key gives an empty Option instead of failing.
    /// </summary>
    public class Links {
      private readonly Config links;

      public Links(Config links) {
        this.links = links;
      }

      public Option<string> googlePlus { get { return this["g+"]; } }
      public Option<string> twitter { get { return this["twitter"]; } }
      public Option<string> facebook { get { return this["facebook"]; } }
      public Option<string> moreGames { get { return this["more-games"]; } }
      public Option<string> rate { get { return this["rate"]; } }
      public Option<string> noAds { get { return this["no-ads"]; } }

      /// <summary>
      /// Accepts any key, so links without a named property can still be read; for example
      /// this["rate"] returns the same value as rate.
      /// </summary>
      public Option<string> this[string key] { get { return links.optString(key); } }

      public override string ToString() => $"Links({links})";
    }

    /// <summary>
    /// Loading is asynchronous: the constructor runs only when the Future for the URL completes,
    /// and the mapped Future carries the parsed object.
    /// </summary>
    public static Future<LORVARELConfig> apply(string url) => Config.apply(url).map(c => new LORVARELConfig(c));

    /// <summary>
    /// The percentage key wins. With left = 10, the result is pWidthToAbs(10). Only when left is
    /// missing is left-a read, and that value is used unchanged. The fallback is passed as a
    /// lambda, so the absolute key is not read at all when the percentage exists.
    /// </summary>
    private static float rectParam(Config cfg, string name, Fn<float,float> percentToAbsolute) =>
      cfg.optFloat(name).map(percentToAbsolute).getOrElse(() => cfg.getFloat(name + "-a"));

    /// <summary>
    /// Horizontal values (left and width) go through the width conversion and vertical ones (top
    /// and height) through the height conversion. The arguments follow Rect's x, y, width, height
    /// order.
    /// </summary>
    private static Rect rect(Config cfg) => new Rect(
      rectParam(cfg, "left", ScreenUtils.pWidthToAbs), 
      rectParam(cfg, "top", ScreenUtils.pHeightToAbs), 
      rectParam(cfg, "width", ScreenUtils.pWidthToAbs), 
      rectParam(cfg, "height", ScreenUtils.pHeightToAbs)
    );

    /// <summary>
    /// Applies the predicate to the banner placement's network emitter. When no banner section
    /// exists it returns false without calling the predicate.
    /// </summary>
    public bool adNetBannersEnabled(Fn<AdNetworkEmitter, bool> predicate) {
      return banner.map(cfg => predicate(cfg.adNetworks)).getOrElse(() => false);
    }

    /// <summary>
    /// Same pattern as adNetBannersEnabled, applied to the interstitials section.
    /// </summary>
    public bool adNetInterstitialsEnabled(Fn<AdNetworkEmitter, bool> predicate) {
      return interstitials.map(cfg => predicate(cfg.adNetworks)).getOrElse(() => false);
    }

    /// <summary>
    /// Same pattern again, for the incentivized section.
    /// </summary>
    public bool adNetIncentivizedEnabled(Fn<AdNetworkEmitter, bool> predicate) {
      return incentivized.map(cfg => predicate(cfg.adNetworks)).getOrElse(() => false);
    }

    /// <summary>
    /// One-line dump of every parsed section followed by the raw config.
    /// </summary>
    public override string ToString() =>
      $"LORVARELConfig[admob: {admob}, adBuddiz: {adBuddiz}, applifier: {applifier}, chartboost: {chartboost}, revmob: {revmob}, " +
      $"vungle: {vungle}, adColony: {adColony}, interstitials: {interstitials}, incentivized: {incentivized}, banner: {banner}, " +
      $"adsEnabledWhen: {adsEnabledWhen}, links: {links}, underlying: {underlying}]";
    
    /// <summary>
    /// Has no members: code that uses adsEnabledWhen tells the variants apart by their runtime
    /// type.
    /// </summary>
    public interface IAdsEnabledWhen { }

    public static class AdsEnabledWhen {
      /// <summary>
      /// Built only for the unlicensed value. androidPublicKey and timeoutS come from
      /// unlicensed.android-public-key and unlicensed.license-check-timeout-s.
      /// </summary>
      public class Unlicensed : IAdsEnabledWhen {
        public readonly string androidPublicKey;
        public readonly float timeoutS;

        public Unlicensed(string androidPublicKey, float timeoutS) {
          this.androidPublicKey = androidPublicKey; this.timeoutS = timeoutS;
        }

        public override string ToString() => $"Unlicensed[androidPublicKey: {androidPublicKey}, timeoutS: {timeoutS}]";
      }
      /// <summary>
      /// Never and Always carry no data; their ToString returns just the variant name.
      /// </summary>
      public class Never : IAdsEnabledWhen { public override string ToString() => "Never"; } 
      public class Always : IAdsEnabledWhen { public override string ToString() => "Always"; }
    } 
}
