using System;
using System.Collections.Generic;
using System.Linq;
using IxveTo;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>
    /// The prefabs the code loads by name (Resources.Load paths, asset bundle asset names, PhotonNetwork
    /// prefab names), and the helper for prefab fields (list rows and cards). Resources and bundle lookups find a
    /// prefab by the last part of its path, so one registration answers every folder the code names.
    /// </summary>
    internal static class Prefabs
    {
        public static GameObject RaceCar { get; private set; }

        /// <summary>The car families the game ships (its bot list and the asset bundles' core cars), in the makes' order.</summary>
        public static readonly string[] CarFamilies = { "F1-75", "F10", "F14 T", "F248" };

        /// <summary>The driver models (bundle names) the race maps every driver name to.</summary>
        public static readonly string[] DriverModels =
            { "carlos_lopez", "charles_martin", "danica_reynolds", "jessica_turner", "lando_white", "lewis_king", "lella_ricci", "max_baker", "michele_durand" };

        /// <summary>A family's five liveries, named as the server and the race name cars: "F1-75-V 0.1" … "F1-75-V 0.5".</summary>
        public static IEnumerable<string> Liveries(string family) => Enumerable.Range(1, 5).Select(i => family + "-V 0." + i);

        public static void RegisterAll()
        {
            // The race car: "Cars/Core_<bundle>_Car/<quality>/Core_<bundle>_Car/Game_Car", "Cars/<car name>/Game_Car",
            // the opponent and spectator variants, and the car bundles' "Game_Car" and "Game_<name>" assets.
            RaceCar = Car("Game_Car");
            // The car shown in the garage and showrooms: "Cars/Core_<bundle>_Car/<quality>/Core_<bundle>_Car/Car",
            // "Cars/<family>/<family>_Car/<car name>", and the car bundles' assets named after the car.
            var showroomCar = GarageScenes.ShowroomCar();
            foreach (string family in CarFamilies)
            {
                Host.RegisterPrefab("Game_" + family, RaceCar);
                Host.RegisterPrefab(family, showroomCar);
                foreach (string car in Liveries(family))
                {
                    Host.RegisterPrefab("Game_" + car, RaceCar);
                    Host.RegisterPrefab(car, showroomCar);
                }
            }
            // The drivers: "Drivers/Core_<bundle>_Driver/Driver".
            var driver = Kit.Prefab("Driver", false, d => { Kit.Go("Male", d.transform); Kit.Go("Female", d.transform); }, typeof(Animator), typeof(DriverSkinHolder));
            // The driver bundles' assets, named after the driver models the race maps driver names to.
            foreach (string name in DriverModels) Host.RegisterPrefab(name, driver);
        }

        /// <summary>A race car: body, wheels, the race scripts and the name tag and minimap icon the race reads.</summary>
        static GameObject Car(string name) => Kit.Prefab(name, false, car =>
        {
            var controller0 = car.GetComponent<EasyCarController>();
            controller0.maleDriver = Kit.Go("MaleDriver", car.transform, false, typeof(DriverSkinHolder));
            controller0.femaleDriver = Kit.Go("FemaleDriver", car.transform, false, typeof(DriverSkinHolder));
            controller0.femaleDriver.SetActive(false);
            car.tag = "Player";
            car.GetComponent<BoxCollider>().size = new Vector3(2f, 1f, 4.5f);
            car.GetComponent<BoxCollider>().center = new Vector3(0f, 0.2f, 0f);   // the car's origin at axle height, 0.3 m up
            var body = Kit.Go("Body", car.transform, false, typeof(MeshFilter), typeof(MeshRenderer));
            var controller = car.GetComponent<EasyCarController>();
            string[] wheels = { "FL", "FR", "RL", "RR" };
            controller.Wheel_Colliders = wheels.Select((w, i) =>
            {
                var wc = Kit.Go("WheelCollider_" + w, car.transform, false, typeof(WheelCollider));
                wc.transform.localPosition = new Vector3(i % 2 == 0 ? -0.9f : 0.9f, -0.3f, i < 2 ? 1.6f : -1.5f);
                return wc.GetComponent<WheelCollider>();
            }).ToArray();
            controller.Wheel_Transforms = wheels.Select(w => Kit.Go("Wheel_" + w, body.transform, false, typeof(MeshFilter), typeof(MeshRenderer)).transform).ToArray();
            var icon = Kit.Go("MinimapIcon", car.transform, false, typeof(SpriteRenderer));
            icon.transform.localPosition = new Vector3(0f, 10f, 0f);
            var tag = Kit.Go("NameTag", car.transform, false, typeof(TextMeshPro));
            var position = car.GetComponent<Car_Position>();
            position.playerName = tag.GetComponent<TextMeshPro>();
            position.localPositions = Enumerable.Range(1, 3).Select(i => Kit.Go("Position" + i, tag.transform)).ToArray();
            car.GetComponent<CarDamage>().MeshList = new[] { body.GetComponent<MeshFilter>() };
            car.GetComponent<Car_AI>().enabled = false;
        }, new[] { typeof(Rigidbody), typeof(BoxCollider), typeof(PhotonView), typeof(EasyCarController), typeof(Car_AI), typeof(Car_Position),
           typeof(BestCurrent_Time), typeof(CarDamage), typeof(CameraSwitch), typeof(EasyCarAudio), typeof(Nitro), typeof(RPM),
           typeof(CarSkinHolder) }, car =>
        {
            // Each driver's dashboard: the speed and gear read-outs the race links to the car controller.
            var controller = car.GetComponent<EasyCarController>();
            foreach (var driver in new[] { controller.maleDriver, controller.femaleDriver })
            {
                var dashboard = Kit.Go("Dashboard", driver.transform, true);
                Kit.Go("SpeedText", dashboard.transform, true, typeof(TextMeshProUGUI));
                Kit.Go("GearText", dashboard.transform, true, typeof(TextMeshProUGUI));
                Kit.Go("SpeedFill", Kit.Go("Speed", dashboard.transform, true).transform, true, typeof(UnityEngine.UI.Image));
            }
        });

        /// <summary>A UI row or card for a prefab field: an asset holding the components its code reads from each instance.</summary>
        public static GameObject Row(string name, params Type[] components) => Kit.Prefab(name, true, components);

        /// <summary>As <see cref="Row(string, Type[])"/>, with the root's own UI pieces (<paramref name="own"/>: its Image,
        /// Button...) and children the code reads by index or name (<paramref name="shape"/>).</summary>
        public static GameObject Row(string name, Type[] components, Type[] own, Action<GameObject> shape = null) =>
            Kit.Prefab(name, true, shape, components, go => { foreach (var t in own ?? Type.EmptyTypes) go.AddComponent(t); });
    }
}
