using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The car picker that MainUtility holds a reference to in the Inspector. It adds nothing
    /// beyond MonoBehaviour: no caller reads anything from it.
    /// </summary>
    public class CarSelect : MonoBehaviour
    {
    }
}
