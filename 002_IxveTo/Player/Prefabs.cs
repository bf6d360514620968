namespace IxveToPlayer
{
    /// <summary>The prefabs the code loads by name (Resources.Load, PhotonNetwork.Instantiate, asset bundle assets).</summary>
    internal static class Prefabs
    {
        public static void RegisterAll()
        {
        }
    }
}
