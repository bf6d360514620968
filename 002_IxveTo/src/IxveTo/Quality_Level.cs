namespace IxveTo
{
    /// <summary>The default graphics level MainUtility starts a new player on.</summary>
    public enum Quality_Level
    {
        Low,
        High
    }
}
