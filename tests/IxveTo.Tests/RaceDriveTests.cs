using System.Collections.Generic;
using IxveTo;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// E1/E2: a race's laps are counted through its checkpoints. A player car whose throttle is
    /// held through the InputSystem drives down a line of Checkpoint_Trigger gates, and
    /// Checkpoint_Trigger moves the car's Car_Position on gate by gate, in track order.
    /// </summary>
    [Collection("Engine")]
    public class RaceDriveTests
    {
        [Fact]
        public void HeldThrottleDrivesTheCarThroughItsCheckpointsInOrder()
        {
            Host.Reset();

            GameSessionManager session = new GameObject("GameSessionManager").AddComponent<GameSessionManager>();
            session.currentGameMode = GameMode.Practice;

            // The race manager is only looked up by the car and the gates; its own race flow stays off.
            GameObject raceObject = new GameObject("Race_Manager");
            Race_Manager race = raceObject.AddComponent<Race_Manager>();
            race.enabled = false;
            race.raceStarted = true;
            race.totalLaps = 3;

            GameObject track = new GameObject("Checkpoints");
            for (int i = 0; i < 4; i++)
            {
                GameObject gate = new GameObject("CP_" + i);
                gate.transform.SetParent(track.transform, false);
                gate.transform.position = new Vector3(0f, 0f, 40f * i);
                BoxCollider box = gate.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(20f, 5f, 1.5f);
                Checkpoint_Trigger trigger = gate.AddComponent<Checkpoint_Trigger>();
                trigger.currentCheckpoint = i;
                trigger.currentSpawnpoint = i;
            }
            track.AddComponent<Checkpoint_Manager>();

            GameObject car = new GameObject("PlayerCar");
            car.tag = "Player";
            car.transform.position = new Vector3(0f, 0.5f, -8f);
            Rigidbody body = car.AddComponent<Rigidbody>();
            body.useGravity = false;
            car.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4.5f);
            EasyCarController controller = car.AddComponent<EasyCarController>();
            GameObject nameTag = new GameObject("NameTag");
            nameTag.transform.SetParent(car.transform, false);
            GameObject rank = new GameObject("Rank");
            rank.transform.SetParent(nameTag.transform, false);
            Car_Position position = car.AddComponent<Car_Position>();
            position.playerName = nameTag.AddComponent<TextMeshPro>();
            position.localPositions = new[] { rank };

            InputSystem input = new GameObject("InputSystem").AddComponent<InputSystem>();
            input.canControl = true;
            input.AccelDown();

            List<int> passed = new List<int>();
            float startZ = car.transform.position.z;
            Host.RunUntil(() =>
            {
                if (position.currentCheckpoint != (passed.Count > 0 ? passed[passed.Count - 1] : 0))
                    passed.Add(position.currentCheckpoint);
                return position.currentCheckpoint == 3;
            }, 1500);

            Assert.Equal(new[] { 1, 2, 3 }, passed);
            Assert.True(controller.currentSpeed > 50f, "speed " + controller.currentSpeed);
            Assert.True(car.transform.position.z > startZ + 120f, "z " + car.transform.position.z);
            Assert.Equal(1, position.currentLap);
            Assert.True(position.canPassLap);
            Assert.Same(track.GetComponent<Checkpoint_Manager>().checkpoints[0], position.nextCheckpoint);
        }
    }
}
