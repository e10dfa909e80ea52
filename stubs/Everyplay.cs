// Stand-in for Everyplay, the gameplay recording service (plain, not its SDK): support is a flag that a
// host or test sets (false by default); what the game asks for is printed.
using System;

public static class Everyplay {
  static bool supported;
  public static event Action<bool> ReadyForRecording;
  public static event Action<int> UploadDidStart, UploadDidComplete;

  /// <summary>Whether this device records; setting it raises ReadyForRecording.</summary>
  public static bool Supported {
    get => supported;
    set { supported = value; ReadyForRecording?.Invoke(value); }
  }

  public static bool IsSupported() => supported;
  public static bool IsRecordingSupported() => supported;
  public static void SetTargetFPS(int fps) { }
  public static void SetDisableSingleCoreDevices(bool disable) { }
  public static void StartRecording() => Console.WriteLine("[Everyplay] recording started");
  public static void StopRecording() => Console.WriteLine("[Everyplay] recording stopped");
  public static void SetMetadata(string key, object value) => Console.WriteLine($"[Everyplay] metadata {key} = {value}");
  public static void ShowWithPath(string path) => Console.WriteLine("[Everyplay] show " + path);
  public static void ShowSharingModal() => Console.WriteLine("[Everyplay] sharing modal");
}
