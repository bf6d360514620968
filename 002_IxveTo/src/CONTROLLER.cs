/// <summary>App-wide switches.</summary>
public static class CONTROLLER
{
    /// <summary>Whether Debug logging is on; GameSessionManager applies it at start.</summary>
    public static bool isLogEnabled = true;

    /// <summary>
    /// Set when the showroom scene is entered from the showroom flow, so it opens on its
    /// cutscene; the showroom clears it once read.
    /// </summary>
    public static bool isInShowroom;
}
