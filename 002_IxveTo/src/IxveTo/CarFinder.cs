using Photon.Pun;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// Finds the local player's car: the active racer that is not a bot, carries the "Player" tag
    /// and is either owned by this client (PhotonView.IsMine) or has no PhotonView at all, as in
    /// the offline modes where the view is stripped from the spawned car. Returns null while no
    /// such car exists (before the spawn, or for a spectator).
    /// </summary>
    public static class CarFinder
    {
        public static GameObject GetMyCar()
        {
            Car_Position[] cars = Object.FindObjectsByType<Car_Position>(FindObjectsSortMode.None);
            foreach (Car_Position car in cars)
            {
                if (car == null || car.isBot || !car.CompareTag("Player")) continue;

                PhotonView view = car.GetComponent<PhotonView>();
                if (view == null || view.IsMine)
                    return car.gameObject;
            }
            return null;
        }
    }
}
