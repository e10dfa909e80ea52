// Stand-in for Everyplay, the gameplay recording service (plain, not its SDK): support is a flag that a
// host or test sets (false by default); what the game asks for is printed.
using System;

public static class Everyplay {
  static bool supported;
  static int recordings;
  public static event Action<bool> ReadyForRecording;
  public static event Action<int> UploadDidStart, UploadDidComplete;

  /// <summary>Whether this device records; setting it raises ReadyForRecording.</summary>
  public static bool Supported {
    get => supported;
    set { supported = value; ReadyForRecording?.Invoke(value); }
  }

  public static bool IsSupported() => supported;
  public static bool IsRecordingSupported() => supported;
  public static void SetTargetFPS(int fps) => Console.WriteLine("[Everyplay] target fps " + fps);
  public static void SetDisableSingleCoreDevices(bool disable) => Console.WriteLine("[Everyplay] single-core devices disabled: " + disable);
  public static void StartRecording() => Console.WriteLine("[Everyplay] recording started");
  public static void StopRecording() {
    recordings++;
    Console.WriteLine("[Everyplay] recording stopped");
  }
  public static void SetMetadata(string key, object value) => Console.WriteLine($"[Everyplay] metadata {key} = {value}");
  public static void ShowWithPath(string path) => Console.WriteLine("[Everyplay] show " + path);
  /// <summary>The sharing screen, where the player uploads the last recording (its id is the count of recordings).</summary>
  public static void ShowSharingModal() {
    Console.WriteLine("[Everyplay] sharing modal: video " + recordings + " uploaded");
    UploadDidStart?.Invoke(recordings);
    UploadDidComplete?.Invoke(recordings);
  }
}
