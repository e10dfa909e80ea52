// Stand-ins for services and a device that can't run here (plain, not their SDKs): Chartboost's binding,
// the ad networks' SDKs, the Android device and the licence server.
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace Chartboost {
  /// <summary>No impression ever shows; the back button is never consumed.</summary>
  public static class CBBinding {
    public static bool isImpressionVisible() => false;
    public static bool onBackPressed() => false;
  }
}

namespace AdSdks {
  /// <summary>The ad networks' SDKs: each call prints what was asked.</summary>
  public static class AdSdk {
    public static void initialize(string network, object ids) => Console.WriteLine($"[ads] {network} initialized with {ids}");
    public static void showInterstitial(string network, string placement) => Console.WriteLine($"[ads] {network} interstitial ({placement})");
    public static void showBanner(string network, string side) => Console.WriteLine($"[ads] {network} banner at {side}");
  }
}

namespace com.beltelor.LORVARELLib.Android {
  public static class AndroidView {
    public static void hideNavigationBar() => Console.WriteLine("[device] navigation bar hidden");
  }

  public static class AndroidActivity {
    public static void sharePNG(string path, string title, string text) =>
      Console.WriteLine($"[device] share intent '{title}': {path} - {text}");
  }
}

namespace com.beltelor.LORVARELGame.Android {
  /// <summary>The licence server: it always refuses.</summary>
  public static class LVLChecker {
    public static Future<Unit> check(float timeoutS, string publicKey) {
      var result = new Future<Unit>();
      result.complete(new Try<Unit>(new Exception("Licence not verified")));
      return result;
    }
  }
}
