/*
 * Builds the sky under the track's lighting group and hands it to the weather manager. Build
 * creates one DorrilixSky object and assigns a procedural skybox when that shader can be found. It
 * adds star and cloud domes only when their settings allow, and always adds a moon and a disabled
 * moonlight, storing each piece on a DorrilixSkyController. The controller is registered on the
 * manager and given the settings' time of day and weather, so later changes made through the
 * manager reach the sky. CreateDome is the helper shared by both domes.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // Builds the sky rig under the lighting group: procedural skybox, star dome, cloud dome,
    // moon and moonlight. The sky controller then follows the selected time of day and weather.
    public static class DorrilixSkyGenerator
    {
        public static DorrilixSkyController Build(DorrilixGenerationContext ctx, DorrilixWeatherManager manager)
        {
            DorrilixFormulaTrackSettings s = ctx.Settings;
            // With the sky disabled nothing is created and null is returned, so the manager's sky
            // reference is left as it was.
            if (!s.enableSky)
            {
                return null;
            }

            Transform lightingGroup;
            lightingGroup = ctx.GetGroup("15_Lighting");

            Light sun;
            // The sun is taken from the manager's time-of-day controller when both exist; it is
            // only used to set RenderSettings.sun below.
            sun = manager != null && manager.timeOfDayController != null ? manager.timeOfDayController.sun : null;

            GameObject skyGo;
            skyGo = new GameObject("DorrilixSky");
            skyGo.transform.SetParent(lightingGroup, false);

            DorrilixSkyController sky;
            sky = skyGo.AddComponent<DorrilixSkyController>();
            sky.enableStars = s.enableStars;
            sky.enableClouds = s.enableClouds;

            Shader skyShader;
            // Shader.Find returns null when the shader is unavailable; then no skybox material is
            // made and RenderSettings keeps its current skybox.
            skyShader = Shader.Find("Skybox/Procedural");
            if (skyShader != null)
            {
                Material skybox;
                skybox = new Material(skyShader) { name = "Dorrilix_Skybox" };
                // Each value is written only when the material reports that property.
                if (skybox.HasProperty("_SunSize"))
                {
                    skybox.SetFloat("_SunSize", 0.04f);
                }
                if (skybox.HasProperty("_SunSizeConvergence"))
                {
                    skybox.SetFloat("_SunSizeConvergence", 5f);
                }
                if (skybox.HasProperty("_AtmosphereThickness"))
                {
                    skybox.SetFloat("_AtmosphereThickness", 1f);
                }
                if (skybox.HasProperty("_GroundColor"))
                {
                    skybox.SetColor("_GroundColor", new Color(0.25f, 0.26f, 0.28f));
                }

                RenderSettings.skybox = skybox;
                if (sun != null)
                {
                    RenderSettings.sun = sun;
                }
                sky.skyboxMaterial = skybox;
                DorrilixGraphicsQuality.UpdateDynamicGIIfUltra();
            }

            // Radius shared by the controller and the domes; the cloud dome uses 0.9 of it, 1980,
            // so it sits inside the 2200 star dome around the same centre.
            float radius = 2200f;
            sky.followRadius = radius;

            if (s.enableStars)
            {
                Material starMat;
                starMat = DorrilixMaterialFactory.CreateSkyDome("Dorrilix_Stars", DorrilixProceduralTextureFactory.Stars(), new Color(1f, 1f, 1f, 0f));
                GameObject starGo;
                starGo = CreateDome(skyGo.transform, "StarDome", radius, starMat);
                sky.starDome = starGo.transform;
                sky.starRenderer = starGo.GetComponent<Renderer>();
            }

            if (s.enableClouds)
            {
                Material cloudMat;
                cloudMat = DorrilixMaterialFactory.CreateSkyDome("Dorrilix_Clouds", DorrilixProceduralTextureFactory.Clouds(), new Color(1f, 1f, 1f, 0.4f));
                GameObject cloudGo;
                cloudGo = CreateDome(skyGo.transform, "CloudDome", radius * 0.9f, cloudMat);
                Renderer cloudRenderer;
                cloudRenderer = cloudGo.GetComponent<Renderer>();
                if (cloudRenderer != null && cloudRenderer.sharedMaterial != null)
                {
                    // Repeats the cloud texture 3 times along U and 2 times along V;
                    // sharedMaterial here is cloudMat itself, so the change is made on that
                    // material.
                    cloudRenderer.sharedMaterial.mainTextureScale = new Vector2(3f, 2f);
                }
                sky.cloudDome = cloudGo.transform;
                sky.cloudRenderer = cloudRenderer;
            }

            // Moon disc
            Material moonMat;
            moonMat = DorrilixMaterialFactory.CreateSkyDome("Dorrilix_Moon", null, new Color(1f, 0.97f, 0.9f, 0f));
            GameObject moonGo;
            moonGo = new GameObject("Moon");
            moonGo.transform.SetParent(skyGo.transform, false);
            // The moon's scale is fixed at 140, independent of the dome radius, and its position
            // is not set here.
            moonGo.transform.localScale = Vector3.one * 140f;
            moonGo.AddComponent<MeshFilter>().sharedMesh = DorrilixMeshUtility.LowPolySphereMesh();
            MeshRenderer moonRenderer;
            moonRenderer = moonGo.AddComponent<MeshRenderer>();
            moonRenderer.sharedMaterial = moonMat;
            moonRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            moonRenderer.receiveShadows = false;
            sky.moon = moonGo.transform;
            sky.moonRenderer = moonRenderer;

            // Soft moonlight, off until night
            GameObject moonLightGo;
            moonLightGo = new GameObject("MoonLight");
            moonLightGo.transform.SetParent(skyGo.transform, false);
            Light moonLight;
            moonLight = moonLightGo.AddComponent<Light>();
            moonLight.type = LightType.Directional;
            moonLight.color = new Color(0.6f, 0.68f, 0.9f);
            moonLight.intensity = 0f;
            moonLight.shadows = LightShadows.None;
            moonLight.enabled = false;
            sky.moonLight = moonLight;

            manager.skyController = sky;
            // Time of day and weather come from the settings passed in, and are applied only after
            // every reference above is assigned.
            sky.SetTimeOfDay(s.timeOfDay);
            sky.SetWeather(s.weather);
            return sky;
        }

        /// <summary>
        /// Creates a sphere child whose uniform scale is the diameter, 2 × radius, so 4400 for the
        /// star dome. Shadows and light and reflection probes are all turned off on its renderer.
        /// </summary>
        static GameObject CreateDome(Transform parent, string name, float radius, Material mat)
        {
            GameObject go;
            go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * (radius * 2f);
            go.AddComponent<MeshFilter>().sharedMesh = DorrilixMeshUtility.LowPolySphereMesh();

            MeshRenderer mr;
            mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            return go;
        }
    }
}
