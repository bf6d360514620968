using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IxveToPlayer
{
    /// <summary>
    /// The garage scenes the desktop host (or the garage screens) open by name: the car showroom where the default
    /// car is picked (CarShowRoomScene, also loaded under its older name CarCustomization), the player's cars
    /// (MyCarListScene), car customisation (CarCustomizeScene) and the driver garage of the older create-profile
    /// flow (DriverCustomize). Each holds its controller, the API singletons it calls, UiManager's pop-ups and a camera;
    /// the managers kept across scenes come from MainMenuScene, which the Player loads first.
    /// </summary>
    internal static class GarageScenes
    {
        public static void CarShowRoom()
        {
            Common(typeof(GetDefaultCarListAPI), typeof(UpdateCarModelAPI), typeof(AddCarListAPI), typeof(GetUserCarListAPI));
            var canvas = Canvas();
            var showroom = Kit.Go("CarShowroom", canvas, true, typeof(CarShowroomUIScript)).GetComponent<CarShowroomUIScript>();
            // The garage buttons' script, as on the menu hub.
            Kit.Go("CarDriverDownloading", canvas, true, typeof(CarDriverDownloadingUIScript));
            MainMenuRows.ConfigureCarShowroom(showroom);
            Kit.Go("CarSpawnPoint", null, false);
            Showroom(canvas.gameObject);
        }

        /// <summary>
        /// CarShowRoomScene's showroom sequence ("the showroom scene" of CONTROLLER.isInShowroom): ShowroomManager fills
        /// its three platforms with the participants' cars and drivers (its fallback cars and drivers when there are none)
        /// and hands them to ShowroomCameraController's spline dolly tour; the tour ends on the garage, where the mechanics
        /// walk (MechanicCutsceneController) and GarageIntroManager lines cars up, reveals them, drives the first three
        /// out along Path_1 and then shows the garage's UI (its gameplay). SpacircuitIntroManager runs its Spa intro (a
        /// row of cars, a camera tour, the cars driven along Path_1) in a room of its own. The track (trackObj) holds Path_1.
        /// </summary>
        static void Showroom(GameObject gameplay)
        {
            Transform At(Transform parent, string name, Vector3 position, float yaw = 0f)
            {
                var t = Kit.Go(name, parent).transform;
                t.localPosition = position;
                t.localRotation = Quaternion.Euler(0f, yaw, 0f);
                return t;
            }
            Transform[] Row(Transform parent, string name, Vector3 first, Vector3 step, int count, float yaw = 0f) =>
                Enumerable.Range(0, count).Select(i => At(parent, name + i, first + step * i, yaw)).ToArray();
            string[] families = Prefabs.CarFamilies.Take(3).ToArray();

            var track = Kit.Go("Track");
            var path = Kit.Go("Path_1", track.transform);
            for (int i = 0; i < 8; i++)
                At(path.transform, "Way " + i, new Vector3(60f * Mathf.Sin(i * Mathf.PI / 4f), 0f, 80f + 60f * Mathf.Cos(i * Mathf.PI / 4f)));

            var root = Kit.Go("Showroom");
            var fader = Kit.Go("ScreenFader", Kit.Add<Canvas>("FadeCanvas", root.transform, true).transform, true, typeof(ScreenFader)).GetComponent<ScreenFader>();
            var loading = Kit.Go("Loading", root.transform);

            var manager = Kit.Go("ShowroomManager", root.transform, false, typeof(ShowroomManager)).GetComponent<ShowroomManager>();
            manager.trackObj = track;
            manager.gameplayObj = gameplay;
            manager.screenFader = fader;
            manager.loadingObj = loading;
            manager.dwellTimePerSlot = 1.5f;
            manager.cameraTravelTime = 1f;
            manager.fallbackCars = families.Select(f => new ShowroomManager.FallbackCarEntry { carName = f + "-V 0.1", bundleName = f }).ToList();
            manager.fallbackDrivers = new List<ShowroomManager.FallbackDriverEntry>
            {
                new ShowroomManager.FallbackDriverEntry { driverName = "Lando White", bundleName = "Lando_White", gender = "male" },
                new ShowroomManager.FallbackDriverEntry { driverName = "Mia Stone", bundleName = "Mia_Stone", gender = "female" },
            };
            for (int i = 0; i < 3; i++)
            {
                var slot = Kit.Go("ShowroomSlot_" + i, root.transform, false, typeof(ShowroomSlot)).GetComponent<ShowroomSlot>();
                slot.transform.localPosition = new Vector3(8f * (i - 1), 0f, 0f);
                slot.carSpawnPoint = At(slot.transform, "CarSpawnPoint", Vector3.zero);
                slot.driverSpawnPoint = At(slot.transform, "DriverSpawnPoint", new Vector3(2.5f, 0f, 0f));
                slot.cameraAnchor = At(slot.transform, "CameraAnchor", new Vector3(0f, 1.5f, -6f));
                slot.wheelBoneName = "Wheel_FR";
                slot.doWheelSequence = i == 0;
                if (slot.doWheelSequence) slot.wheelCameraAnchor = At(slot.transform, "WheelCameraAnchor", new Vector3(3f, 0.5f, 1.5f), -90f);
                manager.slots.Add(slot);
            }

            var tour = Kit.Go("ShowroomCamera", root.transform, false, typeof(ShowroomCameraController)).GetComponent<ShowroomCameraController>();
            manager.cameraController = tour;
            tour.dollyCamera = Kit.Go("DollyCamera", tour.transform, false, typeof(Camera), typeof(Unity.Cinemachine.CinemachineCamera), typeof(Unity.Cinemachine.CinemachineSplineDolly))
                .GetComponent<Unity.Cinemachine.CinemachineCamera>();
            tour.splineContainer = Kit.Go("DollyTrack", tour.transform, false, typeof(UnityEngine.Splines.SplineContainer)).GetComponent<UnityEngine.Splines.SplineContainer>();
            tour.introStartTransform = At(tour.transform, "IntroStart", new Vector3(0f, 12f, -14f));
            tour.screenFader = fader;
            // The tyre that rolls across the screen between the tour and the garage.
            tour.tyreTransition = Kit.Go("TyreTransition", root.transform);
            var tyre = Kit.Go("Tyre", tour.tyreTransition.transform, false, typeof(Animator)).GetComponent<Animator>();
            tyre.runtimeAnimatorController = new RuntimeAnimatorController { name = "TyreTransition", animationClips = new[] { new AnimationClip { name = "TyreRoll" } } };
            tour.tyreTransition.SetActive(false);

            var garage = Kit.Go("Garage", root.transform);
            tour.garageShowRoom = garage;
            var mechanics = Kit.Go("Mechanics", garage.transform, false, typeof(MechanicCutsceneController)).GetComponent<MechanicCutsceneController>();
            Animator[] Mechanics(string name) => Row(mechanics.transform, name, new Vector3(-6f, 0f, 6f), new Vector3(3f, 0f, 0f), 2)
                .Select(t => t.gameObject.AddComponent<Animator>()).ToArray();
            mechanics.mechanicAnimator1 = Mechanics("MechanicA");
            mechanics.mechanicAnimator2 = Mechanics("MechanicB");

            var intro = Kit.Go("GarageIntro", root.transform, false, typeof(GarageIntroManager)).GetComponent<GarageIntroManager>();
            manager.garageIntroManager = intro;
            intro.carSpawnPoints = Row(garage.transform, "GarageSpawn", new Vector3(-6f, 0f, 0f), new Vector3(6f, 0f, 0f), 3);
            intro.fallbackCars = families.Select(f => new GarageIntroManager.FallbackCarEntry { carName = f + "-V 0.2", bundleName = f }).ToList();
            intro.introCamera = Kit.Go("GarageCamera", root.transform, false, typeof(Camera)).GetComponent<Camera>();
            intro.introCamera.enabled = false;
            intro.showroomVirtualCamera = tour.dollyCamera.gameObject;
            intro.cameraRevealAnchors = Row(garage.transform, "RevealAnchor", new Vector3(-8f, 3f, -10f), new Vector3(16f, 0f, 0f), 2);
            intro.CarRunwayPositions = Row(track.transform, "RunwayCamera", new Vector3(0f, 4f, 10f), new Vector3(0f, 0f, 30f), 2);
            intro.lights1 = Kit.Go("GarageLights1", garage.transform, false, typeof(Light));
            intro.lights2 = Kit.Go("GarageLights2", garage.transform, false, typeof(Light));
            intro.lights1.SetActive(false);
            intro.lights2.SetActive(false);
            intro.trackObj = track;
            intro.showroomObject = root;
            intro.gameplayObj = gameplay;
            intro.screenFader = fader;
            intro.tyreTransition = tour.tyreTransition;

            var room = Kit.Go("SpacircuitRoom");
            var spa = Kit.Go("SpacircuitIntro", room.transform, false, typeof(SpacircuitIntroManager)).GetComponent<SpacircuitIntroManager>();
            spa.carSpawnPoints = Row(room.transform, "SpaSpawn", new Vector3(-6f, 0f, -40f), new Vector3(6f, 0f, 0f), 3);
            spa.fallbackCars = families.Select(f => new SpacircuitIntroManager.FallbackCarEntry { carName = f + "-V 0.1", bundleName = f }).ToList();
            spa.introCamera = Kit.Go("SpaCamera", room.transform, false, typeof(Camera)).GetComponent<Camera>();
            spa.overviewPoint = At(room.transform, "Overview", new Vector3(0f, 6f, -52f));
            spa.cameraAnchors = Row(room.transform, "SpaAnchor", new Vector3(-6f, 1.5f, -46f), new Vector3(6f, 0f, 0f), 3);
            spa.trackStartPositions = Row(room.transform, "SpaStart", new Vector3(-2f, 0f, 16f), new Vector3(0f, 0f, 6f), 3);

            // The platforms' name labels and the fader's image, after the fill (which would hand them to the garage's
            // own text and image fields).
            AfterFill.Then(() =>
            {
                foreach (var slot in manager.slots)
                {
                    slot.playerNameText = Kit.Go("PlayerName", slot.transform, true, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
                    slot.carNameText = Kit.Go("CarName", slot.transform, true, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
                }
                Kit.Set(fader, "fadeImage", fader.gameObject.AddComponent<UnityEngine.UI.Image>());
            });
        }

        public static void MyCarList()
        {
            Common(Apis.Garage);
            var list = Kit.Go("MyCarList", Canvas(), true, typeof(MyCarListUIScript)).GetComponent<MyCarListUIScript>();
            list.gameDB = Database;
            var points = Kit.Go("SpawnPoints", null, false).transform;
            list.spawnPointContainer = points;
            list.leftSpawnPoint = Point(points, "Left", -6f);
            list.centerSpawnPoint = Point(points, "Center", 0f);
            list.rightSpawnPoint = Point(points, "Right", 6f);
        }

        public static void CarCustomize()
        {
            Common(Apis.Garage);
            var customize = Kit.Go("CarCustomize", Canvas(), true, typeof(CarCustomizeScreenScript)).GetComponent<CarCustomizeScreenScript>();
            customize.gameDB = Database;
            customize.spawnPoint = Point(null, "CarSpawnPoint", 0f);
            // Each list sits in its panel, the tool buttons in the tool panel.
            RectTransform Panel(string panel, string content, out GameObject holder)
            {
                holder = Kit.Go(panel, customize.transform, true);
                return (RectTransform)Kit.Go(content, holder.transform, true).transform;
            }
            customize.carToolSelectionContent = Panel("carToolSelectionPanel", "carToolSelectionContent", out customize.carToolSelectionPanel);
            customize.carTextureContent = Panel("carTextureListPanel", "carTextureContent", out customize.carTextureListPanel);
            customize.carWheelRingcontent = Panel("carWheelRingListPanel", "carWheelRingcontent", out customize.carWheelRingListPanel);
            customize.carSpoilercontent = Panel("carSpoilerListPanel", "carSpoilercontent", out customize.carSpoilerListPanel);
            customize.carTyreContent = Panel("carTyreListPanel", "carTyreContent", out customize.carTyreListPanel);
            customize.carSponserContent = Panel("carSponserListPanel", "carSponserContent", out customize.carSponserListPanel);
            // Each customisation tile: its selected mark, thumbnail and label.
            var button = typeof(UnityEngine.UI.Button);
            customize.carWheelRingPrefab = Kit.Row("CarCustomizeScreenScript.carWheelRingPrefab", "Selected, Thumb:I, Label:T", button);
            customize.carTextureItemPrefab = Kit.Row("CarCustomizeScreenScript.carTextureItemPrefab", "Selected, Thumb:R, Label:T", button);
            customize.carSpoilerPrefab = Kit.Row("CarCustomizeScreenScript.carSpoilerPrefab", "Selected, Thumb:I, Label:T", button);
            customize.carTyrePrefab = Kit.Row("CarCustomizeScreenScript.carTyrePrefab", "Selected, Thumb:I, Label:T", button);
            customize.carSponserItemPrefab = Kit.Row("CarCustomizeScreenScript.carSponserItemPrefab", "Selected, Thumb:R, Label:T", button);
            // The tool buttons (texture, rims, spoiler, tyres, sponsor), each with its highlight as child 0, wired as the
            // Inspector does: each passes itself to its tool's method.
            AfterFill.Then(() =>
            {
                var tools = new (string name, System.Action<GameObject> open)[]
                {
                    ("TextureTool", customize.CarTextureSelectionBtn), ("RimTool", customize.CarWheelRimSelectionBtn),
                    ("SpoilerTool", customize.CarSpoilerSelectionBtn), ("TyreTool", customize.CarTyreSelectionBtn), ("SponsorTool", customize.CarSponserBtn),
                };
                foreach (var (name, open) in tools)
                {
                    var tool = Kit.Go(name, customize.carToolSelectionContent, true, typeof(UnityEngine.UI.Image), button);
                    Kit.Go("Selected", tool.transform, true);
                    tool.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => open(tool));
                }
            });
        }

        public static void DriverCustomize()
        {
            Common(typeof(GetDriverListAPI), typeof(UpdateDriverAPI));
            var canvas = Canvas();
            var drivers = Kit.Go("DriverList", canvas, true, typeof(DriverListUIScript)).GetComponent<DriverListUIScript>();
            Kit.Go("CarDriverDownloading", canvas, true, typeof(CarDriverDownloadingUIScript));
            MainMenuRows.ConfigureDriverList(drivers);
        }

        static void Common(params System.Type[] apis)
        {
            var camera = Kit.Go("Main Camera", null, false, typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            Kit.Go("EventSystem", null, false, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            var overlay = Overlay.Add();
            Apis.Add(apis);
            AfterFill.Then(() => Overlay.AfterFill(overlay));
        }

        static Transform Canvas() => Kit.Add<Canvas>("Canvas", null, true).transform;

        static Transform Point(Transform parent, string name, float x)
        {
            var t = Kit.Go(name, parent).transform;
            t.localPosition = new Vector3(x, 0f, 0f);
            return t;
        }

        /// <summary>
        /// The car the garages and showrooms display ("Car" in the car folders and bundles): a body with its livery
        /// slot and main texture, four wheels with rims, a spoiler, and the garage scripts that dress it from the
        /// catalogue (UpdateCarModelScript, SponsorLogoPlacer, CarSkinHolder, DragRotatorScript); its Rigidbody is
        /// removed by the garages. No race scripts: it is not driven.
        /// </summary>
        internal static GameObject ShowroomCar() => Kit.Prefab("Car", false, car =>
        {
            var mesh = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
            var body = Kit.Go("Body", car.transform, false, mesh).GetComponent<MeshRenderer>();
            body.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Body", mainTexture = new Texture2D(64, 64) { name = "Body" } };
            var update = car.GetComponent<UpdateCarModelScript>();
            update.garbageDatabase = Database;
            update.carBodyRenderer = new List<Renderer> { body };
            update.tyreList = new List<GameObject>();
            update.wheelRing = new List<Renderer>();
            foreach (string w in new[] { "FR", "FL", "RR", "RL" })
            {
                var wheel = Kit.Go("Wheel_" + w, car.transform, false, mesh);
                update.tyreList.Add(wheel);
                update.wheelRing.Add(Kit.Go("Rim_" + w, wheel.transform, false, mesh).GetComponent<MeshRenderer>());
            }
            update.spoiler = Kit.Go("Spoiler", car.transform, false, mesh);
            var sponsor = car.GetComponent<SponsorLogoPlacer>();
            sponsor.garageDatabase = Database;
            sponsor.targetRenderer = body;
            car.GetComponent<CarSkinHolder>().textureSlots.Add(new CarTextureSlot { partName = "Body", type = SlotType.Texture, targetRenderer = body });
        }, typeof(Rigidbody), typeof(BoxCollider), typeof(UpdateCarModelScript), typeof(SponsorLogoPlacer), typeof(CarSkinHolder), typeof(DragRotatorScript));

        /// <summary>The make each family is sold under (the server's make names, which the car lists match brands by).</summary>
        static readonly Dictionary<string, string> MakeNames = new Dictionary<string, string> { ["F1-75"] = "Rosso", ["F10"] = "Verde" };

        static GarageDatabase s_Database;

        /// <summary>
        /// The garage's car catalogue (the GarageDatabase asset the car scenes' Inspector holds): one brand per model
        /// family the game ships (F1-75, F10, F14 T, F248, in the order the server lists the makes, named as the makes),
        /// five models each with four liveries, and the rims, spoilers, tyres and sponsor logos offered.
        /// </summary>
        internal static GarageDatabase Database
        {
            get
            {
                if (s_Database != null) return s_Database;
                var db = ScriptableObject.CreateInstance<GarageDatabase>();
                db.name = "GameDB";
                foreach (string family in Prefabs.CarFamilies)
                {
                    var brand = ScriptableObject.CreateInstance<ManufacturerData>();
                    brand.name = brand.brandName = MakeNames.TryGetValue(family, out string make) ? make : family;
                    brand.brandLogo = Kit.Sprite(family + "_Logo");
                    foreach (string car in Prefabs.Liveries(family))
                    {
                        var data = ScriptableObject.CreateInstance<CarData>();
                        data.name = data.carName = car;
                        data.textureName = car + "_Texture";
                        data.modelGroupFolder = family;
                        data.carThumbnail = Kit.Sprite(car);
                        data.textureNames = Enumerable.Range(1, 4).Select(i => i == 1 ? data.textureName : data.textureName + "_" + i).ToList();
                        brand.modelsList.Add(data);
                    }
                    db.allBrands.Add(brand);
                }
                var mesh = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
                for (int i = 1; i <= 3; i++)
                {
                    var ring = ScriptableObject.CreateInstance<WheelRing>();
                    ring.name = "WheelRing" + i;
                    ring.wheelRingThumbnail = Kit.Sprite(ring.name);
                    ring.wheelPrefab = Kit.Prefab(ring.name, false, mesh);
                    db.wheelRingList.Add(ring);
                    var spoiler = ScriptableObject.CreateInstance<Spoilers>();
                    spoiler.name = "Spoiler" + i;
                    spoiler.spoilersThumbnail = Kit.Sprite(spoiler.name);
                    spoiler.SpoilersPrefab = Kit.Prefab(spoiler.name, false, mesh);
                    db.spoilerList.Add(spoiler);
                    var tyre = ScriptableObject.CreateInstance<Tyre>();
                    tyre.name = "Tyre" + i;
                    tyre.tyreThumbnail = Kit.Sprite(tyre.name);
                    // UpdateCarModelScript reads the tyre's mesh four levels down: wheel/rim/hub/tyre/mesh.
                    tyre.tyrePrefab = Kit.Prefab(tyre.name, false, go =>
                    {
                        var t = go.transform;
                        foreach (string level in new[] { "Wheel", "Hub", "Tyre" }) t = Kit.Go(level, t).transform;
                        Kit.Go("Mesh", t, false, mesh);
                    });
                    db.tyreList.Add(tyre);
                    var logo = ScriptableObject.CreateInstance<SponserLogo>();
                    logo.name = "Sponsor" + i;
                    logo.sponserLogoThumbnail = new Texture2D(2, 2) { name = logo.name };
                    db.sponserLogoList.Add(logo);
                }
                return s_Database = db;
            }
        }
    }
}
