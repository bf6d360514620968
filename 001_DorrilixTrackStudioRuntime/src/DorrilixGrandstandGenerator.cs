/*
 * Places spectator stands beside the racing line and builds each one from box meshes under the
 * 13_Grandstands group. Build first puts a start/finish stand at the middle of that straight when
 * it has more than six points. It then fills up to grandstandCount with stands at spread-out heavy
 * turns, normal turns and straights, cycling through the enabled styles and alternating sides.
 * FaceTrack rotates every stand so its local +X points at the track; rows step back along -X and
 * up in Y, and hoardings and flood lamps face +X. The crowd palette and flood material are made
 * once per Build, and vipBudget caps how many stands get real spot lights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds tiered spectator grandstands with coloured crowd blocks.
    /// Stands are varied between covered, open, hospitality and terraced styles;
    /// covered and hospitality stands get flood-light towers that light up
    /// at night.
    /// </summary>
    public static class DorrilixGrandstandGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // Nothing is built when stands are disabled or the count is zero or negative.
            if (!ctx.Settings.generateGrandstands) return;
            int target = Mathf.Max(0, ctx.Settings.grandstandCount);
            if (target == 0) return;

            var styles = new List<StandStyle>();
            if (ctx.Settings.galleryRoofed) styles.Add(StandStyle.Roofed);
            if (ctx.Settings.galleryOpen) styles.Add(StandStyle.Open);
            if (ctx.Settings.galleryHospitality) styles.Add(StandStyle.Hospitality);
            if (ctx.Settings.galleryTerrace) styles.Add(StandStyle.Terrace);
            // With no style enabled, open stands are used, so the style cycle below never takes a
            // modulo of zero.
            if (styles.Count == 0) styles.Add(StandStyle.Open);
            bool boards = ctx.Settings.grandstandSponsorBoards;

            Transform group = ctx.GetGroup("13_Grandstands");
            int standIndex = 1;
            int placed = 0;

            Material[] crowdMats = BuildCrowdPalette(lib);
            Material floodMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_StandFlood", new Color(1f, 0.97f, 0.88f), 2.6f);
            // Number of covered/hospitality stands whose flood towers cast real light.
            int vipBudget = 2;

            // Always one dedicated start/finish stand spanning the grid.
            List<int> sfStraight = DorrilixPitLaneGenerator.GetStartFinishIndices(ctx.Path);
            // The start/finish stand uses the roofed style when it is enabled, otherwise the first
            // enabled style.
            StandStyle sfStyle = styles.Contains(StandStyle.Roofed) ? StandStyle.Roofed : styles[0];
            // This stand is centred on the middle index of the straight, set 10 m beyond the road
            // edge and given a 44 m length.
            if (sfStraight.Count > 6)
            {
                DorrilixTrackPathPoint pt = ctx.Path[sfStraight[sfStraight.Count / 2]];
                Vector3 pos = pt.position + pt.Right * (pt.width * 0.5f + 10f);
                // A roofed or hospitality start stand always gets lit flood towers and spends one
                // unit of vipBudget, leaving one for the remaining stands.
                bool hospitality = sfStyle == StandStyle.Roofed || sfStyle == StandStyle.Hospitality;
                BuildStand(group, "Grandstand_" + (standIndex++).ToString("000"), pos, FaceTrack(pos, pt), 44f, sfStyle, lib, crowdMats, floodMat, 0, hospitality, boards);
                if (hospitality) vipBudget--;
                placed++;
            }

            var candidates = new List<DorrilixTrackPathPoint>();
            // Candidates are ordered heavy turns, then normal turns, then straights, so heavy
            // corners are filled first when grandstandCount is small.
            foreach (int i in DorrilixPlacementUtility.PickSpread(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.HeavyTurn), 6)) candidates.Add(ctx.Path[i]);
            foreach (int i in DorrilixPlacementUtility.PickSpread(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.NormalTurn), 6)) candidates.Add(ctx.Path[i]);
            foreach (int i in DorrilixPlacementUtility.PickSpread(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.Straight), 6)) candidates.Add(ctx.Path[i]);

            int styleCursor = 0;
            // placed advances together with c, so the loop stops at grandstandCount stands in
            // total (counting the start/finish stand) or when the candidates run out.
            for (int c = 0; c < candidates.Count && placed < target; c++, placed++)
            {
                DorrilixTrackPathPoint pt = candidates[c];
                // Styles cycle in list order. For example, with roofed and terrace enabled, stands
                // alternate roofed, terrace, roofed.
                StandStyle style = styles[styleCursor++ % styles.Count];
                float length = style == StandStyle.Terrace ? 34f : style == StandStyle.Hospitality ? 20f : 26f;
                // Even candidates go on the path's right side and odd ones on the left.
                float side = (c % 2 == 0) ? 1f : -1f;
                // Terraces sit 20 m beyond the road edge and other styles 15 m; on a 12 m road, an
                // open stand lands 21 m from the centre line.
                float offset = pt.width * 0.5f + (style == StandStyle.Terrace ? 20f : 15f);
                Vector3 pos = pt.position + pt.Right * side * offset;
                // Other styles never get lights. Roofed and hospitality stands placed after the
                // budget runs out still get tower geometry, but without spot lights.
                bool hospitality = (style == StandStyle.Roofed || style == StandStyle.Hospitality) && vipBudget > 0;
                if (hospitality) vipBudget--;
                // c + 1 offsets the crowd colours, so neighbouring stands start on different
                // palette entries.
                BuildStand(group, "Grandstand_" + (standIndex++).ToString("000"), pos, FaceTrack(pos, pt), length, style, lib, crowdMats, floodMat, c + 1, hospitality, boards);
            }
        }

        /// <summary>
        /// Starts from the path direction and turns 180 degrees if the rotated local right axis
        /// points away from the track in the horizontal plane. This way a stand on either side
        /// faces the road with its +X.
        /// </summary>
        private static Quaternion FaceTrack(Vector3 pos, DorrilixTrackPathPoint pt)
        {
            Quaternion rot = Quaternion.LookRotation(pt.forward, Vector3.up);
            Vector3 toTrack = pt.position - pos;
            toTrack.y = 0f;
            if (Vector3.Dot(rot * Vector3.right, toTrack) < 0f) rot *= Quaternion.Euler(0f, 180f, 0f);
            return rot;
        }

        private static void BuildStand(Transform group, string name, Vector3 pos, Quaternion rot, float length, StandStyle style, DorrilixMaterialLibrary lib, Material[] crowdMats, Material floodMat, int seed, bool castLight, bool sponsorBoards)
        {
            GameObject standGo = new GameObject(name);
            standGo.transform.SetParent(group, false);
            standGo.transform.position = pos;
            standGo.transform.rotation = rot;
            DorrilixGeneratedProp.Tag(standGo, DorrilixReplacementCategory.GrandstandPrefab, false);

            // Terraces are only grass banks with crowd and optional hoardings: no base, legs, roof
            // or lights.
            if (style == StandStyle.Terrace)
            {
                BuildTerrace(standGo.transform, length, lib, crowdMats, seed);
                if (sponsorBoards) BuildFrontHoardings(standGo.transform, length, 1.4f, lib);
                return;
            }

            // Hospitality stands get 4 rows and the others 6. sectionCount is length/10 rounded
            // and clamped to 2..4, so 26 m gives 3 colour sections per row and 44 m gives 4.
            int rows = style == StandStyle.Hospitality ? 4 : 6;
            int sectionCount = Mathf.Clamp(Mathf.RoundToInt(length / 10f), 2, 4); // colour sections per row (density)
            // Every row uses the same offset, so colour sections line up vertically through the
            // stand.
            int crowdSeed = seed;
            // depth spans the row offsets: 6 rows stepping back 1.2 m each give 6 m, and the base
            // is centred at half that depth and made 3 m deeper.
            float depth = (rows - 1) * 1.2f;
            DorrilixMeshUtility.CreateBox(standGo.transform, "Base", new Vector3(-depth * 0.5f, 0.15f, 0f), new Vector3(depth + 3f, 0.3f, length + 2f), lib.Concrete);
            for (int r = 0; r < rows; r++)
            {
                // Each row sits 0.9 m higher and 1.2 m further back than the one before, with a
                // riser 1 m in front of it toward the track.
                float y = 0.6f + r * 0.9f;
                float x = -r * 1.2f;
                DorrilixMeshUtility.CreateBox(standGo.transform, "Row_" + (r + 1), new Vector3(x, y, 0f), new Vector3(2f, 0.5f, length), lib.Grandstand);
                DorrilixMeshUtility.CreateBox(standGo.transform, "Riser_" + (r + 1), new Vector3(x + 1f, y - 0.45f, 0f), new Vector3(0.2f, 0.9f, length), lib.Concrete);
                // Crowd blocks, tinted in colour sections.
                BuildCrowdRow(standGo.transform, "Crowd_" + (r + 1), x - 0.15f, y + 0.5f, length - 1f, 1.4f, crowdMats, sectionCount, crowdSeed);
            }
            if (style == StandStyle.Roofed || style == StandStyle.Hospitality)
            {
                // The towers stand behind the rows at -rows*1.6 (-9.6 m for 6 rows), near each
                // end, and are rows*0.9 + 7 tall (12.4 m for 6 rows), above the roof.
                float floodLen = -(rows * 1.6f);
                float floodDist = rows * 0.9f + 7f;
                var lightList = new List<Light>();
                var a = BuildFloodTower(standGo.transform, new Vector3(floodLen, 0f, -length * 0.42f), floodDist, lib.Metal, floodMat, castLight);
                var b = BuildFloodTower(standGo.transform, new Vector3(floodLen, 0f, length * 0.42f), floodDist, lib.Metal, floodMat, castLight);
                if (a != null) lightList.Add(a);
                if (b != null) lightList.Add(b);
                // DorrilixNightLights is added only when at least one spot exists, which means
                // only when castLight was true.
                if (lightList.Count > 0) standGo.AddComponent<DorrilixNightLights>().lights = lightList.ToArray();
            }
            for (int s = 0; s < 3; s++)
            {
                // Three support legs are placed at -40%, 0 and +40% of the stand length.
                float z = Mathf.Lerp(-length * 0.4f, length * 0.4f, s / 2f);
                DorrilixMeshUtility.CreateBox(standGo.transform, "Leg_" + (s + 1), new Vector3(-rows * 0.5f, 1.4f, z), new Vector3(0.5f, 2.8f, 0.5f), lib.Concrete);
            }
            if (style == StandStyle.Roofed || style == StandStyle.Hospitality)
            {
                // The roof sits one row step above the top row plus 1.5 m: 6.9 m for 6 rows and
                // 5.1 m for 4 rows.
                float roofHeight = rows * 0.9f + 1.5f;
                // Cantilever roof with front fascia and rear supports.
                DorrilixMeshUtility.CreateBox(standGo.transform, "Roof", new Vector3(-rows * 0.6f, roofHeight, 0f), new Vector3(rows * 1.6f, 0.3f, length + 2f), lib.Metal);
                // The fascia sits at the roof's track-facing edge, half the roof depth forward of
                // the roof centre.
                DorrilixMeshUtility.CreateBox(standGo.transform, "Fascia", new Vector3(-rows * 0.6f + rows * 0.8f, roofHeight - 0.5f, 0f), new Vector3(0.25f, 0.9f, length + 2f), lib.Metal);
                for (int p = 0; p < 2; p++)
                {
                    float postZ = p == 0 ? -length * 0.42f : length * 0.42f;
                    DorrilixMeshUtility.CreateBox(standGo.transform, "RoofPost_" + (p + 1), new Vector3(-rows * 1.1f, roofHeight * 0.5f, postZ), new Vector3(0.3f, roofHeight, 0.3f), lib.Metal);
                }
            }
            if (style == StandStyle.Hospitality)
            {
                // A new glass material is created for every hospitality stand.
                Material glass = DorrilixMaterialFactory.CreateTransparent("Dorrilix_VIPGlass", new Color(0.4f, 0.6f, 0.75f, 0.45f), 0.85f);
                DorrilixMeshUtility.CreateBox(standGo.transform, "VIP_Suite", new Vector3(-rows * 1f, rows * 0.9f + 0.4f, 0f), new Vector3(3.2f, 2.6f, length * 0.8f), lib.Building);
                DorrilixMeshUtility.CreateBox(standGo.transform, "VIP_Glass", new Vector3(-rows * 1f + 1.6f, rows * 0.9f + 0.6f, 0f), new Vector3(0.1f, 1.8f, length * 0.78f), glass);
            }
            // The hoardings sit 1.6 m toward the track from the stand origin, in front of the
            // first row.
            if (sponsorBoards) BuildFrontHoardings(standGo.transform, length, 1.6f, lib);
        }

        // Advertising hoardings (dasher boards) along the track-facing edge of a stand.
        private static void BuildFrontHoardings(Transform parent, float length, float frontX, DorrilixMaterialLibrary lib)
        {
            // Panel count is length/9 rounded and clamped to 2..4. For 26 m that is 3 panels over
            // 25 m usable, each 8.33 m long, centred at z = -8.33, 0 and 8.33, with the 0.5 m
            // shortening leaving gaps between them.
            int count = Mathf.Clamp(Mathf.RoundToInt(length / 9f), 2, 4);
            float usable = length - 1f;
            float panelLen = usable / count;
            for (int p = 0; p < count; p++)
            {
                float z = -usable * 0.5f + panelLen * (p + 0.5f);
                float w = 0.9f;
                // Hoarding frame with an advertising face on its track-facing side.
                Material frame = DorrilixMaterialFactory.CreateLit("Dorrilix_StandAd_Face", HoardingTint(p), 0.1f, 0.0f, true);
                DorrilixMeshUtility.CreateBox(parent, "AdBoard_" + (p + 1), new Vector3(frontX, w, z), new Vector3(0.15f, 1.4f, panelLen - 0.5f), frame);
                // The face quad sits 0.09 m in front of the centre of the 0.15 m thick board and
                // is turned -90 degrees about Y.
                var facePart = DorrilixMeshUtility.CreateBillboardQuad(parent, "AdBoard_" + (p + 1) + "_Face", new Vector3(frontX + 0.09f, w, z), new Vector2(panelLen - 0.5f, 1.4f), frame, Quaternion.Euler(0f, -90f, 0f));
                // Swappable sponsor surface on the face.
                var surface = facePart.AddComponent<DorrilixSponsorSurface>();
                surface.panelWidth = panelLen - 0.5f;
                surface.panelHeight = 1.4f;
                surface.group = DorrilixSponsorGroup.Trackside;
            }
        }

        private static Color HoardingTint(int i)
        {
            Color[] c = { new Color(0.85f, 0.2f, 0.2f), new Color(0.2f, 0.45f, 0.85f), new Color(0.95f, 0.75f, 0.1f), new Color(0.2f, 0.7f, 0.4f) };
            // The index wraps modulo 4, so the fifth panel reuses the first tint.
            return c[i % c.Length];
        }

        private static void BuildTerrace(Transform parent, float length, DorrilixMaterialLibrary lib, Material[] crowdMats, int seed)
        {
            // Five grass banks each rise 0.7 m and step back 1.8 m, from 0.4 m tall at x = 0 to
            // 3.2 m tall at x = -7.2. A retaining wall stands behind them at -9 m.
            int sectionCount = Mathf.Clamp(Mathf.RoundToInt(length / 10f), 2, 4);
            for (int b = 0; b < 5; b++)
            {
                float height = 0.4f + b * 0.7f;
                float x = -b * 1.8f;
                DorrilixMeshUtility.CreateBox(parent, "Bank_" + (b + 1), new Vector3(x, height * 0.5f, 0f), new Vector3(2.2f, height, length), lib.Grass);
                BuildCrowdRow(parent, "Crowd_" + (b + 1), x - 0.2f, height + 0.5f, length - 1f, 1.6f, crowdMats, sectionCount, seed);
            }
            DorrilixMeshUtility.CreateBox(parent, "TerraceWall", new Vector3(-9f, 0.9f, 0f), new Vector3(0.4f, 1.8f, length), lib.Concrete);
        }

        private static void BuildCrowdRow(Transform parent, string name, float x, float y, float length, float width, Material[] crowdMats, int sectionCount, int colorOffset)
        {
            // Nothing is added without a palette, and a sectionCount below 1 is raised to 1 so the
            // length is never divided by zero.
            if (crowdMats == null || crowdMats.Length == 0) return;
            sectionCount = Mathf.Max(1, sectionCount);
            float sectionLen = length / sectionCount;
            for (int s = 0; s < sectionCount; s++)
            {
                float z = -length * 0.5f + sectionLen * (s + 0.5f);
                // The colour index is the offset plus the section number, wrapping over the
                // palette: offset 2 with six colours gives entries 2, 3 and 4.
                Material mat = crowdMats[(colorOffset + s) % crowdMats.Length];
                // Blocks are 0.35 m shorter than their section, leaving small gaps between the
                // colour blocks.
                DorrilixMeshUtility.CreateBox(parent, name + "_S" + (s + 1), new Vector3(x, y, z), new Vector3(width, 0.5f, sectionLen - 0.35f), mat);
            }
        }

        // Flood-light tower: pole, lamp head with four lamps and a local spot light.
        // Returns the spot (for per-base day/night toggling) or null when not lit.
        private static Light BuildFloodTower(Transform parent, Vector3 baseLocal, float height, Material poleMat, Material floodMat, bool castLight)
        {
            GameObject tower = new GameObject("FloodTower");
            tower.transform.SetParent(parent, false);
            tower.transform.localPosition = baseLocal;
            tower.transform.localRotation = Quaternion.identity;
            DorrilixMeshUtility.CreateBox(tower.transform, "Pole", new Vector3(0f, height * 0.5f, 0f), new Vector3(0.35f, height, 0.35f), poleMat);
            DorrilixMeshUtility.CreateBox(tower.transform, "Head", new Vector3(0.5f, height, 0f), new Vector3(1.2f, 0.6f, 2.6f), poleMat);
            for (int lamp = 0; lamp < 4; lamp++)
            {
                // The four lamps are spread evenly across the head at z = -0.9, -0.3, 0.3 and 0.9.
                float z = Mathf.Lerp(-0.9f, 0.9f, lamp / 3f);
                DorrilixMeshUtility.CreateBox(tower.transform, "Lamp_" + (lamp + 1), new Vector3(1.15f, height, z), new Vector3(0.12f, 0.5f, 0.5f), floodMat);
            }
            // Unlit towers still get the emissive lamp geometry, but no Light component.
            if (!castLight) return null;
            GameObject spotObj = new GameObject("FloodSpot");
            spotObj.AddComponent<DorrilixKeepDynamic>();
            spotObj.transform.SetParent(tower.transform, false);
            spotObj.transform.localPosition = new Vector3(1.15f, height, 0f);
            // Aims toward local +X (the track) and downward, about 52 degrees below horizontal.
            spotObj.transform.localRotation = Quaternion.LookRotation(new Vector3(1f, -1.3f, 0f).normalized, Vector3.up);
            var light = spotObj.AddComponent<Light>();
            light.type = LightType.Spot;
            light.color = new Color(1f, 0.97f, 0.88f);
            // The range is the tower height plus 45 m, so the cone reaches the ground in front of
            // the stand.
            light.range = height + 45f;
            light.spotAngle = 82f;
            light.intensity = 3.4f;
            light.shadows = LightShadows.None;
            // Starts disabled; DorrilixNightLights enables it for night scenes.
            light.enabled = false; // DorrilixNightLights switches for the night scene
            return light;
        }

        // Six tinted variants of the shared crowd material used for
        // seat colour blocks - a classic grandstand look.
        private static Material[] BuildCrowdPalette(DorrilixMaterialLibrary lib)
        {
            Color[] tops =
            {
                new Color(0.85f, 0.32f, 0.30f),
                new Color(0.36f, 0.47f, 0.85f),
                new Color(0.90f, 0.82f, 0.36f),
                new Color(0.38f, 0.74f, 0.46f),
                new Color(0.92f, 0.56f, 0.30f),
                new Color(0.86f, 0.86f, 0.90f)
            };
            Material[] mats = new Material[tops.Length];
            for (int i = 0; i < tops.Length; i++) mats[i] = TintedCrowd(lib.Crowd, tops[i]);
            return mats;
        }

        private static Material TintedCrowd(Material src, Color tint)
        {
            // Copies the library crowd material when one exists, so each tint is a separate
            // instance; otherwise a lit material is created from the tint.
            Material m = src != null ? new Material(src) : DorrilixMaterialFactory.CreateLit("Dorrilix_Crowd_Tint", tint, 0.1f, 0f, true);
            m.name = "Dorrilix_Crowd_" + Mathf.RoundToInt(tint.r * 255f) + "_" + Mathf.RoundToInt(tint.g * 255f) + "_" + Mathf.RoundToInt(tint.b * 255f);
            // Sets both _BaseColor and _Color when present, to cover shaders that use either name.
            // Instancing is switched on because many crowd boxes share each material.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", tint);
            if (m.HasProperty("_Color")) m.SetColor("_Color", tint);
            m.enableInstancing = true;
            return m;
        }

        private enum StandStyle { Roofed, Open, Hospitality, Terrace }
    }
}
