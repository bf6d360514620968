/*
 * Builds a list of selectable drivers and stores the chosen driver in GameSessionManager. Start
 * hides a skip button, appends fixed driver entries, then instantiates one prefab per driver under
 * contentParent. The first driver is preselected, and every item's button calls SelectDriver with
 * its index. A selection moves the highlight child to the tapped item and copies that driver's
 * name, id, image URL, age, bundle name and gender into the session.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DefaultDriverSelectionScript : MonoBehaviour
{
    /// <summary>
    /// Serializable so entries can be set in the inspector; LoadDummyDrivers appends after them.
    /// Gender is a free string, and an entry that omits it leaves it null, which is copied into the
    /// session as is.
    /// </summary>
    [Serializable]
    public class DriverData
    {
        public string driverId;
        public string bundleName;
        public string driverName;
        public string imageUrl;
        public string gender;
        public int age;
    }

    [Header("Drivers")]
    public List<DriverData> drivers = new List<DriverData>();

    [Header("References")]
    public GameObject driverPrefab;
    public Transform contentParent;

    private GameObject currentSelectedObj;
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    /// <summary>
    /// Parallel to drivers: spawnedDrivers[i] holds the item made for drivers[i], so one index
    /// reaches both in SelectDriver.
    /// </summary>
    private List<GameObject> spawnedDrivers = new List<GameObject>();

    void Start()
    {
        // Drivers must be loaded before SpawnDrivers runs, since it spawns only what the list
        // holds at that moment.
        carDriverDownloadingUIScript.skipNowLoadingBar_DriverScreen_1.SetActive(false); // Hiding SkipNow Button
        LoadDummyDrivers();
        SpawnDrivers();
    }

    void SpawnDrivers()
    {
        for (int i = 0; i < drivers.Count; i++)
        {
            DriverData driver = drivers[i];
            GameObject obj = Instantiate(driverPrefab, contentParent);
            spawnedDrivers.Add(obj);

            // Children are addressed by position: 0 highlight, 1 image, 2 name text, and child 0
            // of 3 the age text, shown as "Age : " followed by the number, e.g. "Age : 22".
            obj.transform.GetChild(2).GetComponent<TMP_Text>().text = driver.driverName;
            obj.transform.GetChild(3).GetChild(0).GetComponent<TMP_Text>().text = "Age : "+driver.age.ToString();
            var img = obj.transform.GetChild(1).GetComponent<Image>();

            // The download is skipped when no downloader exists or the URL is empty, leaving the
            // prefab's default image.
            if (ImageDownloader.Instance != null && !string.IsNullOrEmpty(driver.imageUrl))
            {
                ImageDownloader.Instance.DownloadImage(driver.imageUrl, img, null);
            }

            // Preselecting the first driver fills every session field, so later screens have a
            // driver even without a tap. An empty list leaves the session untouched.
            if (i == 0)
            {
                obj.transform.GetChild(0).gameObject.SetActive(true);
                currentSelectedObj = obj;
                GameSessionManager.Instance.selectedDriverName = driver.driverName;
                GameSessionManager.Instance.selectedDriverID = driver.driverId;
                GameSessionManager.Instance.selectedDriverImageUrl = driver.imageUrl;
                GameSessionManager.Instance.selectedDriverAge = driver.age;
                GameSessionManager.Instance.selectedDriverBundleName = driver.bundleName;
                GameSessionManager.Instance.selectedDriverGender = driver.gender;
            }
            else
            {
                obj.transform.GetChild(0).gameObject.SetActive(false);
            }

            // The copy gives each closure its own index. Capturing the shared loop variable would
            // make every button pass drivers.Count and fail the list lookup.
            int temp = i;
            var button = obj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(() => SelectDriver(temp));
            }
        }
    }

    /// <summary>
    /// For example, SelectDriver(4) turns off the previous highlight and lights spawnedDrivers[4].
    /// It then overwrites all six session driver fields from drivers[4], including gender even when
    /// that is null.
    /// </summary>
    void SelectDriver(int index)
    {
        if (currentSelectedObj != null)
        {
            currentSelectedObj.transform.GetChild(0).gameObject.SetActive(false);
        }

        currentSelectedObj = spawnedDrivers[index];
        currentSelectedObj.transform.GetChild(0).gameObject.SetActive(true);


        GameSessionManager.Instance.selectedDriverName = drivers[index].driverName;
        GameSessionManager.Instance.selectedDriverID = drivers[index].driverId;
        GameSessionManager.Instance.selectedDriverImageUrl = drivers[index].imageUrl;
        GameSessionManager.Instance.selectedDriverAge = drivers[index].age;
        GameSessionManager.Instance.selectedDriverBundleName = drivers[index].bundleName;
        GameSessionManager.Instance.selectedDriverGender = drivers[index].gender;

        Debug.Log("Selected Driver : " + GameSessionManager.Instance.selectedDriverName);
    }

    /// <summary>
    /// Appends six hard-coded drivers. In most entries bundleName differs from driverName, so code
    /// that loads a driver's bundle must read bundleName.
    /// </summary>
    void LoadDummyDrivers()
    {
        drivers.Add(new DriverData
        {
            bundleName = "Lella Ricci",
            driverId = "ac786ac0-149c-11f1-8565-5254aa19f35d",
            driverName = "Abbi Harrison",
            gender = "female",
            age = 22,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Abbi Harrison.png"
        });
        drivers.Add(new DriverData
        {
            bundleName = "Max Baker",
            driverId = "22e49f54-14a1-11f1-8565-5254aa19f35d",
            driverName = "Alain Roy",
            gender = "male",
            age = 21,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Alain Roy.png"
        });
        drivers.Add(new DriverData
        {
            bundleName = "Michele Durand",
            driverId = "2f6e0506-14a2-11f1-8565-5254aa19f35d",
            driverName = "Alice Thompson",
            gender = "male",
            age = 23,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Alice Thompson.png"
        });
        drivers.Add(new DriverData
        {
            bundleName = "Michele Durand",
            driverId = "2fb82b84-14a2-11f1-8565-5254aa19f35d",
            driverName = "Ana Rodriguez",
            gender = "female",
            age = 18,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Ana Rodriguez.png"
        });
        drivers.Add(new DriverData
        {
            bundleName = "jessica_turner",
            driverId = "1767d98a-1495-11f1-913b-e073e7c3c136",
            driverName = "Bruna Fernandes",
            gender = "female",
            age = 26,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Bruna Fernandes.png"
        });
        drivers.Add(new DriverData
        {
            bundleName = "Carlos Lopez",
            driverId = "aaaa1111-aaaa-4111-aaaa-aaaaaaaaaaaa",
            driverName = "Carlos Lopez",
            age = 25,
            imageUrl = "https://storage-dev.example/game/Thumbnail/Drivers/Carlos Lopez.png"
        });
    }
}
