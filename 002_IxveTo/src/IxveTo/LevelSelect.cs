using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The level picker that CarBrandSelectionScript holds a reference to in the Inspector. It
    /// adds nothing beyond MonoBehaviour: no caller reads anything from it.
    /// </summary>
    public class LevelSelect : MonoBehaviour
    {
    }
}
