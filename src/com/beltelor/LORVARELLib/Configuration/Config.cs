/*
 * Loads JSON settings from an address and reads values by dotted paths. apply runs a coroutine
 * through ASync that waits for the download, parses the text and completes the future with a
 * Config or the failure. Sub-configs share the parsed document and keep their scope, so messages
 * show the path from the root. Each read goes through find, opt and get in turn: a missing path
 * becomes None, and then an exception.
 */
using System;
using System.Collections;
using System.Text.Json;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Configuration {
  /// <summary>
  /// JSON settings read by dotted paths ("ads.enabled-when"). get* fails with a message that names the
  /// path when it is missing or of another type; opt* gives None when it is missing.
  /// </summary>
  public class Config {
    readonly JsonElement json;
    /// <summary>
    /// The dotted path of this section from the root; it is empty for the root itself.
    /// </summary>
    readonly string scope;

    Config(JsonElement json, string scope) {
      this.json = json;
      this.scope = scope;
    }

    /// <summary>The JSON that the engine's WWW fetched from the address.</summary>
    public static Future<Config> apply(string url) {
      var result = new Future<Config>();
      ASync.run(fetch(url, result));
      return result;
    }

    static IEnumerator fetch(string url, Future<Config> result) {
      var www = new WWW(url);
      while (!www.isDone) yield return null;
      Try<Config> config;
      try {
        // A download error fails the future, and so does text that JsonDocument.Parse rejects.
        if (www.error != null) throw new Exception($"Can't fetch config from {url}: {www.error}");
        config = new Try<Config>(new Config(JsonDocument.Parse(www.text).RootElement, ""));
      } catch (Exception e) {
        config = new Try<Config>(e);
      }
      result.complete(config);
    }

    public Config getSubConfig(string path) => get(path, "an object", subConfig(path));
    public Option<Config> optSubConfig(string path) => opt(path, "an object", subConfig(path));
    public string getString(string path) => get(path, "a string", str);
    public Option<string> optString(string path) => opt(path, "a string", str);
    /// <summary>
    /// A number that does not fit an int, such as 2.5 or 3000000000, counts as the wrong type and
    /// is not rounded.
    /// </summary>
    public int getInt(string path) => get(path, "an int", e => when(e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out _), e.GetInt32));
    public float getFloat(string path) => get(path, "a float", number);
    public Option<float> optFloat(string path) => opt(path, "a float", number);
    public bool getBool(string path) =>
      get(path, "a bool", e => when(e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False, e.GetBoolean));

    public override string ToString() => json.GetRawText();

    Fn<JsonElement, Option<Config>> subConfig(string path) =>
      e => when(e.ValueKind == JsonValueKind.Object, () => new Config(e, full(path)));
    static Option<string> str(JsonElement e) => when(e.ValueKind == JsonValueKind.String, e.GetString);
    static Option<float> number(JsonElement e) => when(e.ValueKind == JsonValueKind.Number, e.GetSingle);
    /// <summary>
    /// read runs only when ok is true, so GetString or GetSingle never sees a value of another
    /// kind.
    /// </summary>
    static Option<A> when<A>(bool ok, Func<A> read) => ok ? F.some(read()) : new Option<A>();

    /// <summary>
    /// Example: a sub-config at "ads" reading "interstitials.delay" reports
    /// "ads.interstitials.delay".
    /// </summary>
    string full(string path) => scope == "" ? path : scope + "." + path;

    /// <summary>
    /// Example: "a.b" on {"a":{"b":1}} gives 1. On {"a":2} it gives None, because 2 is not an
    /// object.
    /// </summary>
    Option<JsonElement> find(string path) {
      var current = json;
      foreach (var key in path.Split('.'))
        if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(key, out current))
          return new Option<JsonElement>();
      return F.some(current);
    }

    /// <summary>
    /// A value that is present but of the wrong kind throws here as well, so only a missing path
    /// gives None.
    /// </summary>
    Option<A> opt<A>(string path, string type, Fn<JsonElement, Option<A>> read) =>
      find(path).map(e => read(e).getOrElse(() =>
        F.throws<A>(new Exception($"Config path '{full(path)}' is not {type}: {e.GetRawText()}"))));

    A get<A>(string path, string type, Fn<JsonElement, Option<A>> read) =>
      opt(path, type, read).getOrElse(() =>
        F.throws<A>(new Exception($"Config path '{full(path)}' is missing ({type} expected)")));
  }
}
