/*
 * Sends exceptions to the Unity console as errors.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public static class Log {
    public static void error(Exception e) => Debug.LogError(e);
  }
}
