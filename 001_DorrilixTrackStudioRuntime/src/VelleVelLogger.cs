using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Thin logging facade used by VelleVel Editor/Tools. Routes to
  /// Debug.Log with a consistent prefix and respects a verbose toggle.
  /// </summary>
  public static class VelleVelLogger
  {
    private const string Prefix = "[VelleVel] ";

    /// <summary>
    /// Only Info is gated; warnings, errors and exceptions always log.
    /// </summary>
    public static bool VerboseLogging = true;

    public static void Info(string message)
    {
      if (VerboseLogging)
      {
        Debug.Log(Prefix + message);
      }
    }

    public static void Warning(string message)
    {
      Debug.LogWarning(Prefix + message);
    }

    public static void Error(string message)
    {
      Debug.LogError(Prefix + message);
    }

    public static void Exception(Exception exception, string context = null)
    {
      if (!string.IsNullOrEmpty(context))
      {
        // The context is logged as a separate error line before the exception.
        Debug.LogError(Prefix + context);
      }
      Debug.LogException(exception);
    }
  }
}
