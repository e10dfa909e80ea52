using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public enum AdNetwork { AdMob, AdBuddiz, Applifier, Chartboost, RevMob, Vungle, AdColony }

  public static class AdNetworkNames {
    /// <summary>Each network's section name in the switches.</summary>
    public static readonly Dictionary<AdNetwork, string> map = new Dictionary<AdNetwork, string> {
      { AdNetwork.AdMob, "admob" }, { AdNetwork.AdBuddiz, "adbuddiz" }, { AdNetwork.Applifier, "applifier" },
      { AdNetwork.Chartboost, "chartboost" }, { AdNetwork.RevMob, "revmob" }, { AdNetwork.Vungle, "vungle" },
      { AdNetwork.AdColony, "adcolony" }
    };
  }

  /// <summary>The networks that serve one ad format, each with its weight.</summary>
  public class AdNetworkEmitter {
    readonly List<Tpl<AdNetwork, float>> weights;

    AdNetworkEmitter(List<Tpl<AdNetwork, float>> weights) { this.weights = weights; }

    /// <summary>Reads a "services" section: network section names and their weights.</summary>
    public static AdNetworkEmitter apply(Config services) => new AdNetworkEmitter(
      AdNetworkNames.map.Select(kv => new Tpl<AdNetwork, float>(kv.Key, services.optFloat(kv.Value).getOrElse(0f)))
        .Where(t => t._2 > 0).ToList());

    public bool contains(AdNetwork network) => weights.Any(t => t._1 == network);

    /// <summary>The network that serves the next ad, picked in proportion to the weights.</summary>
    public Option<AdNetwork> random {
      get {
        var pick = UnityEngine.Random.value * weights.Sum(t => t._2);
        foreach (var t in weights) {
          if (pick < t._2) return F.some(t._1);
          pick -= t._2;
        }
        return weights.Count == 0 ? new Option<AdNetwork>() : F.some(weights.Last()._1);
      }
    }

    public override string ToString() => $"AdNetworkEmitter({string.Join(", ", weights.Select(t => $"{t._1}: {t._2}"))})";
  }
}
