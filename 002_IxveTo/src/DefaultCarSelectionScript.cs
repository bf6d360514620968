/*
 * Builds a list of selectable cars and keeps the chosen car in GameSessionManager. Start hides a
 * skip button, appends fixed entries to cars, then spawns one prefab per car. The first car is
 * selected by default, and each item's button calls SelectCar with its own index. Selecting moves
 * a highlight child between items and copies the car's fields into the session.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DefaultCarSelectionScript : MonoBehaviour
{
    /// <summary>
    /// Serializable so the list can be edited in the inspector; entries set there come before the
    /// ones LoadDummyCars appends.
    /// </summary>
    [Serializable]
    public class CarData
    {
        public string carId;
        public string bundleName;
        public string carName;
        public string imageUrl;
        public int year;
    }

    [Header("Cars")]
    public List<CarData> cars = new List<CarData>();

    [Header("References")]
    public GameObject carPrefab;
    public Transform contentParent;

    private GameObject currentSelectedObj;
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    /// <summary>
    /// Kept parallel to cars: spawnedCars[i] is the item built for cars[i], which lets SelectCar
    /// use one index for both.
    /// </summary>
    private List<GameObject> spawnedCars = new List<GameObject>();

    void Start()
    {
        // The order matters: cars must be filled before SpawnCars walks it, or only inspector
        // entries would be spawned.
        carDriverDownloadingUIScript.skipNowLoadingBar_CarScreen_1.SetActive(false); // Hiding skipnow button
        LoadDummyCars();
        SpawnCars();
    }

    void SpawnCars()
    {
        for (int i = 0; i < cars.Count; i++)
        {
            CarData car = cars[i];
            GameObject obj = Instantiate(carPrefab, contentParent);
            spawnedCars.Add(obj);

            // The prefab layout is read by child index. Child 0 is the selection highlight, 1 the
            // image, 2 the name text, and child 0 of child 3 the year text.
            obj.transform.GetChild(2).GetComponent<TMP_Text>().text = car.carName;
            obj.transform.GetChild(3).GetChild(0).GetComponent<TMP_Text>().text = car.year.ToString();

            Image img = obj.transform.GetChild(1).GetComponent<Image>();
            // An image is fetched only when a downloader exists and the URL is non-empty;
            // otherwise the prefab's own image stays.
            if (ImageDownloader.Instance != null && !string.IsNullOrEmpty(car.imageUrl))
            {
                ImageDownloader.Instance.DownloadImage(car.imageUrl, img, null);
            }

            // The first car is preselected and written to the session, so a choice exists even if
            // the player never taps. With an empty list nothing is written.
            if (i == 0)
            {
                obj.transform.GetChild(0).gameObject.SetActive(true);
                currentSelectedObj = obj;
                GameSessionManager.Instance.selectedCarName = car.carName;
                GameSessionManager.Instance.selectedCarID = car.carId;
                GameSessionManager.Instance.selectedCarImageUrl = car.imageUrl;
                GameSessionManager.Instance.selectedCarYear = car.year;
                GameSessionManager.Instance.selectedCarBundleName = car.bundleName;

            }
            else
            {
                obj.transform.GetChild(0).gameObject.SetActive(false);
            }

            // Copying i into a local gives each lambda its own value. A for-loop variable is
            // shared, so capturing i directly would make every button pass cars.Count.
            int index = i;
            Button btn = obj.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.AddListener(() => SelectCar(index));
            }
        }
    }

    /// <summary>
    /// Appends six hard-coded cars to whatever the list already holds.
    /// </summary>
    void LoadDummyCars()
    {
        cars.Add(new CarData
        {
            carId = "01234567-89ab-cdef-0123-456789abcde8",
            bundleName = "F1-75",
            carName = "F1-75-V 0.4",
            year = 2021,
            imageUrl = "https://storage.example/game/thumbnail/cars/6bc3462c-df9f-4f58-9927-f8e155c7db2b.png"
        });
        cars.Add(new CarData
        {
            carId = "0a2c4e6f-8b1d-3a5c-7e9f-d2b4c6a8e0f1",
            bundleName = "F2002",
            carName = "F2002-V 0.5",
            year = 2022,
            imageUrl = "https://storage.example/game/thumbnail/cars/c14ace0d-fd3b-4803-a9a2-62b58790669e.png"
        });
        cars.Add(new CarData
        {
            carId = "1f2e3d4c-5b6a-7980-1a2b-3c4d5e6f7a8b",
            bundleName = "F248",
            carName = "F248-V 0.1",
            year = 2023,
            imageUrl = "https://storage.example/game/thumbnail/cars/0fc66372-dc29-4e03-876e-524983e42b54.png"
        });
        cars.Add(new CarData
        {
            carId = "2e0c8a6f-4b1d-7c3a-9f5e-a8c6e4b2d0f3",
            bundleName = "SF-16-H",
            carName = "SF-16-H-V 0.2",
            year = 2024,
            imageUrl = "https://storage.example/game/thumbnail/cars/61e2ae28-5669-455b-b11a-62c2aabb1264.png"
        });
        cars.Add(new CarData
        {
            carId = "4d5e6f7a-8b9c-0d1e-2f3a-4b5c6d7e8f9a",
            bundleName = "F1-75",
            carName = "F1-75-V 0.2",
            year = 2025,
            imageUrl = "https://storage.example/game/thumbnail/cars/b4dea73b-27ad-41bb-9a35-6799a2be95d6.png"
        });
        cars.Add(new CarData
        {
            carId = "57ba5e11-b8d6-4a7f-82c6-c4d1cd6cfe84",
            bundleName = "SF-16-H",
            carName = "SF-16-H-V 0.5",
            year = 2026,
            imageUrl = "https://storage.example/profileImage/afaf1fcc-2196-491c-b8f0-fe3916b3d87b.png"
        });
    }
    /// <summary>
    /// For example, tapping the third item calls SelectCar(2). The old highlight turns off,
    /// spawnedCars[2] lights up, and cars[2]'s name, id, image URL, year and bundle name replace
    /// the session's selected-car fields.
    /// </summary>
    void SelectCar(int index)
    {
        if (currentSelectedObj != null)
        {
            currentSelectedObj.transform.GetChild(0).gameObject.SetActive(false);
        }

        currentSelectedObj = spawnedCars[index];
        currentSelectedObj.transform.GetChild(0).gameObject.SetActive(true);

        GameSessionManager.Instance.selectedCarName = cars[index].carName;
        GameSessionManager.Instance.selectedCarID = cars[index].carId;
        GameSessionManager.Instance.selectedCarImageUrl = cars[index].imageUrl;
        GameSessionManager.Instance.selectedCarYear = cars[index].year;
        GameSessionManager.Instance.selectedCarBundleName = cars[index].bundleName;

        Debug.Log("Selected Car : " + GameSessionManager.Instance.selectedCarName);
    }
}
