namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Central version source of truth for VelleVel.
  /// Update <see cref="Version"/> (and the SemVer parts) before every release.
  /// </summary>
  public static class VelleVelVersion
  {
    public const int Major = 1;
    public const int Minor = 0;
    /// <summary>
    /// Must be kept in step with Version by hand; nothing derives one from the other.
    /// </summary>
    public const int Patch = 0;

    /// <summary>Full Semantic Version string, e.g. "1.0.0".</summary>
    public const string Version = "1.0.0";

    /// <summary>Human-readable release codename.</summary>
    public const string ReleaseName = "Formula Foundation";

    /// <summary>Minimum target Unity major line.</summary>
    public const string UnityTarget = "Unity 6.x (URP)";

    /// <summary>Product attribution.</summary>
    public const string Author = "VelleVel";

    /// <summary>In-tool support pointer.</summary>
    public const string SupportInfo = "For help, open Tools/VelleVel/Open Documentation.";

    /// <summary>"VelleVel v1.0.0 — Formula Foundation (Unity 6.x (URP))"</summary>
    public static string FullVersionString
    {
      // Built at each call from the constants above.
      get { return Author + " v" + Version + " — " + ReleaseName + " (" + UnityTarget + ")"; }
    }
  }
}
