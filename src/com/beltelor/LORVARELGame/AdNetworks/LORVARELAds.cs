/*
 * Defines the ad calls the game makes, in two versions. One does nothing and reports no network as
 * initialised. The other initialises the SDKs that the configured formats name and picks a network
 * for each ad from weighted emitters. Start and quit interstitials are delayed through
 * ASync.WithDelay, and every interstitial shown updates lastShown, which the manual path checks.
 */
using System;
using System.Collections.Generic;
using AdSdks;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface LORVARELAds {
    void showStartInterstitial();
    void showBanner();
    void showQuitInterstitial();
    void showInterstitial();
    bool networkInitialized(AdNetwork network);
  }

  public class LorvarelAdsNoOpImpl : LORVARELAds {
    public void showStartInterstitial() { }
    public void showBanner() { }
    public void showQuitInterstitial() { }
    public void showInterstitial() { }
    public bool networkInitialized(AdNetwork network) => false;
  }

  /// <summary>
  /// Initialises the networks that the configured formats name and shows ads through them by the
  /// configured timings, in seconds; an interstitial asked for too early is skipped.
  /// </summary>
  public class LorvarelAdsImpl : LORVARELAds {
    readonly LORVARELConfig config;
    readonly HashSet<AdNetwork> initialized = new HashSet<AdNetwork>();
    /// <summary>
    /// Taken when the instance is created, so the manual start delays count from construction.
    /// </summary>
    readonly float startedAt = Time.realtimeSinceStartup;
    /// <summary>
    /// Negative infinity lets every cooldown pass before the first ad.
    /// </summary>
    float lastShown = float.NegativeInfinity, lastManual = float.NegativeInfinity;

    public LorvarelAdsImpl(LORVARELConfig config) {
      this.config = config;
      // Each enum value is visited once, so each SDK is initialised at most once, and only when
      // one of the three format checks finds the network in its emitter.
      foreach (AdNetwork n in Enum.GetValues(typeof(AdNetwork)))
        if (config.adNetInterstitialsEnabled(e => e.contains(n)) || config.adNetBannersEnabled(e => e.contains(n)) ||
            config.adNetIncentivizedEnabled(e => e.contains(n))) {
          AdSdk.initialize(n.ToString(), ids(n));
          initialized.Add(n);
        }
    }

    object ids(AdNetwork network) {
      switch (network) {
        case AdNetwork.AdMob: return config.admob;
        case AdNetwork.AdBuddiz: return config.adBuddiz;
        case AdNetwork.Applifier: return config.applifier;
        case AdNetwork.Chartboost: return config.chartboost;
        case AdNetwork.RevMob: return config.revmob;
        case AdNetwork.Vungle: return config.vungle;
        default: return config.adColony;
      }
    }

    public bool networkInitialized(AdNetwork network) => initialized.Contains(network);

    public void showStartInterstitial() =>
      config.interstitials.each(i => i.startDelay.each(d => ASync.WithDelay(d, () => show(i, "start"))));

    public void showQuitInterstitial() =>
      config.interstitials.each(i => i.quitDelay.each(d => ASync.WithDelay(d, () => show(i, "quit"))));

    /// <summary>Shown when the global and the manual delay since start and cooldown since the last one allow.</summary>
    public void showInterstitial() => config.interstitials.each(i => i.manual.each(m => {
      var now = Time.realtimeSinceStartup;
      // Example: with globalDelay 30 and m.delay 60, nothing shows before 60 s. An interstitial
      // shown 10 s ago blocks this one while globalCooldown is above 10.
      if (now - startedAt < Math.Max(i.globalDelay, m.delay) || now - lastShown < i.globalCooldown ||
          now - lastManual < m.cooldown) return;
      // Only this path sets lastManual, and it is set even when show then picks no network.
      lastManual = now;
      show(i, "after death");
    }));

    public void showBanner() =>
      config.banner.each(b => b.adNetworks.random.each(n => AdSdk.showBanner(n.ToString(), b.type.ToString())));

    void show(LORVARELConfig.Interstitials i, string placement) => i.adNetworks.random.each(n => {
      // Set only when a network was picked, so the global cooldown counts from ads actually shown.
      lastShown = Time.realtimeSinceStartup;
      AdSdk.showInterstitial(n.ToString(), placement);
    });
  }
}
