using UnityEngine;
using Photon.Pun;

public class NetworkCarSetup : MonoBehaviourPun
{
    [Header("Local-only Objects")]
    public Camera localCamera;         // এই গাড়ির ক্যামেরা (শুধু নিজের)
    public GameObject localHUD;        // এই গাড়ির UI (স্পিডো, বাটন ইত্যাদি)

    private IxveTo.EasyCarController carController;

    void Awake()
    {
        carController = GetComponent<IxveTo.EasyCarController>();
    }

    void Start()
    {
        // Only this mode changes ownership; in every other mode the camera, HUD and tag keep their
        // scene setup.
        if (GameSessionManager.Instance.currentGameMode == GameMode.TimeTrialMultiPlayer)
        {
            // ১. চেক করা এটি কি আপনার গাড়ি? (অফলাইন মোডে PhotonNetwork.InRoom false থাকবে, তাই এটিও প্লেয়ার হবে)
            bool isMine = photonView.IsMine || !PhotonNetwork.InRoom;

            // ২. আপনার নতুন EasyCarController-এ পাবলিক ভ্যারিয়েবল ইউজ করা
            if (carController != null)
            {
                carController.isPlayer = isMine;
            }

            // ৩. ক্যামেরা এবং HUD একটিভ/ইনঅ্যাকটিভ করা
            if (localCamera != null) localCamera.gameObject.SetActive(isMine);
            if (localHUD != null) localHUD.SetActive(isMine);

            // ৪. ট্যাগ সেট করা
            gameObject.tag = isMine ? "Player" : "Racer";
        }
    }
}
