/*
 * Sends analytics hits in Google Analytics Measurement Protocol form. Each ClientImpl method
 * builds the fields of its own hit. Then send puts the protocol version, tracking id, client id,
 * app name and app version in front and posts the whole body to collectUrl. ClientNoOpImpl ignores
 * every call, so callers can hold a Client whether or not analytics is on.
 */
using System;
using System.Text;
using UnityEngine;

namespace com.beltelor.GoogleAnalytics {
  public interface Client {
    void SessionStart();
    void SessionEnd();
    void Event(string category, string action, string label = null, int? value = null);
    void AppView(string screenName);
  }

  public class ClientNoOpImpl : Client {
    public void SessionStart() { }
    public void SessionEnd() { }
    public void Event(string category, string action, string label = null, int? value = null) { }
    public void AppView(string screenName) { }
  }

  /// <summary>Posts Measurement Protocol hits through the engine's WWW.</summary>
  public class ClientImpl : Client {
    /// <summary>Where hits go; a setting, so that a host can point it at this machine.</summary>
    public static string collectUrl = "https://www.google-analytics.com/collect";

    readonly string trackingId, clientId, appName, appVersion;

    public ClientImpl(string trackingId, string clientId, string appName, string appVersion) {
      this.trackingId = trackingId;
      this.clientId = clientId;
      this.appName = appName;
      this.appVersion = appVersion;
    }

    /// <summary>
    /// Returns a fresh GUID string on each call, so a caller that needs a stable id must keep the
    /// value.
    /// </summary>
    public static string randomClientId => Guid.NewGuid().ToString();

    public void SessionStart() => send("t=event&ec=session&ea=start&sc=start");
    public void SessionEnd() => send("t=event&ec=session&ea=end&sc=end");
    public void AppView(string screenName) => send("t=appview&cd=" + esc(screenName));

    /// <summary>
    /// label and value are added only when they are non-null. For example, Event("game", "death",
    /// value: 3) sends t=event&amp;ec=game&amp;ea=death&amp;ev=3.
    /// </summary>
    public void Event(string category, string action, string label = null, int? value = null) =>
      send($"t=event&ec={esc(category)}&ea={esc(action)}" + (label == null ? "" : "&el=" + esc(label)) +
           (value == null ? "" : "&ev=" + value));

    void send(string hit) => new WWW(collectUrl, Encoding.UTF8.GetBytes(
      $"v=1&tid={esc(trackingId)}&cid={esc(clientId)}&an={esc(appName)}&av={esc(appVersion)}&{hit}"));

    static string esc(string s) => Uri.EscapeDataString(s);
  }
}
