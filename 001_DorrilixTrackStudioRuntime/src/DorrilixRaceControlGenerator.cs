/*
 * Places a race control tower and a three-step podium beside the start/finish straight, both under
 * the pit-building group. The spot is one path point chosen from the start/finish indices. Both
 * structures stand to its left and copy its heading, so they line up with the straight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixRaceControlGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<int> starts = DorrilixPitLaneGenerator.GetStartFinishIndices(ctx.Path);
            // Fewer than four start/finish points builds nothing.
            if (starts.Count < 4) return;
            Transform parent = ctx.GetGroup("11_PitBuildings");
            // Takes the index a third of the way through the list; for example, nine indices gives
            // starts[3].
            DorrilixTrackPathPoint p = ctx.Path[starts[starts.Count / 3]];
            // Half the road width plus 26 m of clearance, so the tower stands well back from the
            // podium, which sits at half width plus 5 m.
            float side = p.width * 0.5f + 9f + 9f + 8f;
            Vector3 pos = p.position + -p.Right * side;
            Quaternion rot = Quaternion.LookRotation(p.forward, Vector3.up);

            GameObject tower = new GameObject("RaceControlTower");
            tower.transform.SetParent(parent, false);
            tower.transform.position = pos;
            tower.transform.rotation = rot;
            // The base spans 0 to 14 m high. The glass control room is centred at 14.5 m and is 3
            // m tall, so it covers 13 to 16 m, overlaps the base by 1 m and is wider than it.
            DorrilixMeshUtility.CreateBox(tower.transform, "Base", new Vector3(0, 7, 0), new Vector3(8, 14, 8), lib.Building);
            Material glass = DorrilixMaterialFactory.CreateLit("Dorrilix_ControlGlass", new Color(0.25f, 0.4f, 0.55f), 0.85f, 0.2f, true);
            DorrilixMeshUtility.CreateBox(tower.transform, "ControlRoom", new Vector3(0, 14.5f, 1), new Vector3(9, 3, 9), glass);

            Vector3 podiumPos = p.position + -p.Right * (p.width * 0.5f + 5f);
            GameObject podium = new GameObject("Podium");
            podium.transform.SetParent(parent, false);
            podium.transform.position = podiumPos;
            podium.transform.rotation = rot;
            // Each step is centred at half its height so its bottom rests on the podium origin:
            // the 1.5 m middle step, with the 1 m and 0.7 m steps 2.2 m to either side.
            DorrilixMeshUtility.CreateBox(podium.transform, "Step1", new Vector3(0, 0.75f, 0), new Vector3(2, 1.5f, 2), lib.Building);
            DorrilixMeshUtility.CreateBox(podium.transform, "Step2", new Vector3(-2.2f, 0.5f, 0), new Vector3(2, 1, 2), lib.Building);
            DorrilixMeshUtility.CreateBox(podium.transform, "Step3", new Vector3(2.2f, 0.35f, 0), new Vector3(2, 0.7f, 2), lib.Building);
        }
    }
}
