using Photon.Pun;
using UnityEngine;


namespace IxveTo
{
    /// <summary>
    /// This declares no members, so it adds only what MonoBehaviourPun provides.
    /// </summary>
    public class Nitro : MonoBehaviourPun
    {
    }
}
