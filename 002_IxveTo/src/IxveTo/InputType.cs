namespace IxveTo
{
    /// <summary>
    /// How the player drives: the on-screen buttons (Mobile) or the keyboard alone. The race shows
    /// its mobile controls only for Mobile.
    /// </summary>
    public enum InputType
    {
        Mobile,
        Keyboard
    }
}
