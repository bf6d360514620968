using System.Collections.Generic;
using IxveTo;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// A race's laps are counted through its checkpoints. A player car whose throttle is
    /// held through the InputSystem drives down a line of Checkpoint_Trigger gates, and
    /// Checkpoint_Trigger moves the car's Car_Position on gate by gate, in track order.
    /// </summary>
    [Collection("Engine")]
    public class RaceDriveTests
    {
        /// <summary>A practice race of <paramref name="laps"/> laps on a straight line of <paramref name="gates"/>
        /// Checkpoint_Trigger gates 40 m apart, and the player's car 8 m before gate 0.</summary>
        static Car_Position Race(int gates, int laps, out Checkpoint_Manager checkpoints)
        {
            Host.Reset();

            GameSessionManager session = new GameObject("GameSessionManager").AddComponent<GameSessionManager>();
            session.currentGameMode = GameMode.Practice;

            // The race manager is only looked up by the car and the gates; its own race flow stays off.
            GameObject raceObject = new GameObject("Race_Manager");
            Race_Manager race = raceObject.AddComponent<Race_Manager>();
            race.enabled = false;
            race.raceStarted = true;
            race.totalLaps = laps;

            GameObject track = new GameObject("Checkpoints");
            for (int i = 0; i < gates; i++)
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
            checkpoints = track.AddComponent<Checkpoint_Manager>();

            GameObject car = new GameObject("PlayerCar");
            car.tag = "Player";
            car.transform.position = new Vector3(0f, 0.5f, -8f);
            Rigidbody body = car.AddComponent<Rigidbody>();
            body.useGravity = false;
            car.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4.5f);
            car.AddComponent<EasyCarController>();
            GameObject nameTag = new GameObject("NameTag");
            nameTag.transform.SetParent(car.transform, false);
            GameObject rank = new GameObject("Rank");
            rank.transform.SetParent(nameTag.transform, false);
            Car_Position position = car.AddComponent<Car_Position>();
            position.playerName = nameTag.AddComponent<TextMeshPro>();
            position.localPositions = new[] { rank };
            return position;
        }

        [Fact]
        public void HeldThrottleDrivesTheCarThroughItsCheckpointsInOrder()
        {
            Car_Position position = Race(4, 3, out Checkpoint_Manager checkpoints);
            GameObject car = position.gameObject;
            EasyCarController controller = car.GetComponent<EasyCarController>();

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
            Assert.Same(checkpoints.checkpoints[0], position.nextCheckpoint);
        }

        /// <summary>
        /// The car is set down in each listed gate and lifted out of it again (the gate counts as it leaves): gates
        /// count in track order, one missed gate is let through as an alternate route, a passage further ahead or
        /// back counts nothing, and the lap line (gate 0) ends a lap when the car comes to it from the last gate or the one
        /// before it.
        /// </summary>
        [Theory]
        [InlineData(new[] { 1, 2, 3, 4, 5, 0 }, 2, 0)]
        [InlineData(new[] { 1, 2, 3, 5, 0 }, 2, 0)]
        [InlineData(new[] { 1, 2, 5, 0 }, 1, 2)]
        [InlineData(new[] { 1, 2, 1, 0 }, 1, 2)]
        [InlineData(new[] { 1, 2, 3, 0 }, 1, 3)]
        [InlineData(new[] { 1, 2, 3, 4, 0 }, 2, 0)]
        public void GatesCountInTrackOrderAndTheLapLineEndsALap(int[] gates, int lap, int checkpoint)
        {
            Car_Position position = Race(6, 3, out Checkpoint_Manager checkpoints);
            Transform car = position.transform;
            Host.RunUntil(() => false, 2);
            foreach (int gate in gates)
            {
                car.position = checkpoints.checkpoints[gate].position + Vector3.up * 0.5f;
                Host.RunUntil(() => false, 2);
                car.position += Vector3.up * 30f;
                Host.RunUntil(() => false, 2);
            }
            Assert.Equal((lap, checkpoint), (position.currentLap, position.currentCheckpoint));
        }
    }
}
