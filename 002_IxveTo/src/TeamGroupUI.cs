using UnityEngine;

/// <summary>
/// Attach this to the parent prefab (TeamGroupPrefab).
/// </summary>
public class TeamGroupUI : MonoBehaviour
{
    /// <summary>
    /// Team member rows are placed under this transform instead of under the group root, so the
    /// group's layout sizes itself around them.
    /// </summary>
    [Header("Players")]
    public Transform playersParent;     // ContentLayout content parent
}
