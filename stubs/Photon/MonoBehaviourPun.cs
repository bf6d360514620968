// Stands in for Photon PUN 2's MonoBehaviourPun, MonoBehaviourPunCallbacks and the view sync components (Photon.Pun).
// An enabled MonoBehaviourPunCallbacks is a callback target of PhotonNetwork; its callbacks do nothing until overridden.
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
    }

    // The sync components: with one client in a room there is nobody to sync to.
    public class PhotonTransformView : MonoBehaviour { }
    public class PhotonTransformViewClassic : MonoBehaviour { }
    public class PhotonRigidbodyView : MonoBehaviour { }
    public class PhotonAnimatorView : MonoBehaviour { }
}
