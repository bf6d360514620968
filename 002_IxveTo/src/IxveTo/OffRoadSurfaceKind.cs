namespace IxveTo
{
    /// <summary>
    /// The ground a track's off-road areas are made of (OffRoadSurfaceType.surface): it picks the
    /// trail material and the colour of the tyre marks left there.
    /// </summary>
    public enum OffRoadSurfaceKind
    {
        DirtyRaceBeach,
        Grass
    }
}
