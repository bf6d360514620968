/// <summary>
/// The tyre tracks left in mud, as SkidmarkVisualController names them: the off-road tyre-mark
/// mesh, whose renderer that controller dresses for the weather and terrain.
/// </summary>
public class TyreTrack_Manager : IxveTo.OffRoadTireMarks_Manager
{
}
