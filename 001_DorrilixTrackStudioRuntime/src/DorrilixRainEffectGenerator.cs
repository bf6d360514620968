using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds rain rigs driven by <see cref="DorrilixRainRig"/>:
    ///  - All layers are emit-only particle systems simulated in world space.
    ///  - <see cref="DorrilixRainRig.SetIntensity"/> scales every layer's
    ///    <c>emission.rateOverTime</c> linearly from captured reference rates
    ///    and stops a layer at ~0.
    ///  - A main layer (900/sec reference) always exists; a smaller close
    ///    layer (400/sec reference) is added when the profile allows layering.
    /// </summary>
    public static class DorrilixRainEffectGenerator
    {
        const float ReferenceMainRate = 900f;
        const float ReferenceCloseRate = 400f;

        static Material _rainMat;

        /// <summary>The track-level rig: a <see cref="DorrilixRainRig"/>-driven
        /// child under <paramref name="parent"/> with a main layer and an
        /// optional close layer. Profile decides layering.</summary>
        public static GameObject CreateRig(Transform parent, DorrilixOptimizationProfile profile)
        {
            var go = new GameObject("RainEffect");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 25f, 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.RainEffectPrefab);
            var rig = go.AddComponent<DorrilixRainRig>();

            var mult = profile != null ? profile.particleMultiplier : 1f;
            // Main layer always exists (the falling streaks above the road at
            // reference rate).
            var main = CreateRainLayer(go.transform, "RainMain", ReferenceMainRate * mult, 0.5f);
            rig.layers.Add(main);
            // The stored reference already includes the profile multiplier, so intensity 1
            // reproduces the scaled rate rather than the raw 900.
            rig.referenceRates.Add(ReferenceMainRate * mult);

            // A null profile counts as allowing layering.
            if (profile == null || profile.allowLayeredRain)
            {
                var close = CreateRainLayer(go.transform, "RainClose", ReferenceCloseRate * mult, 0.35f);
                rig.layers.Add(close);
                rig.referenceRates.Add(ReferenceCloseRate * mult);
            }

            rig.SetIntensity(0f);
            return go;
        }

        /// <summary>
        /// Creates a single-intensity rig for <paramref name="weather"/>
        /// (Desktop/Editor/demo preview use). Track builds should prefer
        /// <see cref="CreateRig"/> and let the weather controller drive
        /// intensity.
        /// </summary>
        public static GameObject Create(Transform parent, DorrilixWeatherType weather,
                                        DorrilixOptimizationProfile profile)
        {
            var go = CreateRig(parent, profile);
            var rig = go.GetComponent<DorrilixRainRig>();
            if (rig != null) rig.SetIntensity(RainIntensity(weather));
            return go;
        }

        static ParticleSystem CreateRainLayer(Transform parent, string name, float rate,
                                              float sizeScale)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var ps = go.AddComponent<ParticleSystem>();

            var main = ps.main;
            main.startLifetime = 1.2f;
            main.startSpeed = 30f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f * sizeScale, 0.12f * sizeScale);
            main.startColor = new Color(0.85f, 0.88f, 0.92f, 0.45f);
            // Capped so big particle rigs stay cheap.
            main.maxParticles = Mathf.RoundToInt(Mathf.Clamp(rate * 2f, 200f, 6000f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = 1.2f;

            var emission = ps.emission;
            emission.rateOverTime = rate;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(70f, 70f, 1f);

            // Constant downward velocity over lifetime on top of gravity.
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // The constant −28 adds to the 30 start speed and the gravity, so streaks fall fast
            // within their 1.2-second life.
            vel.y = new ParticleSystem.MinMaxCurve(-28f);

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.12f;
            renderer.lengthScale = 3.5f;
            renderer.sharedMaterial = GetRainMaterial();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return ps;
        }

        static Material GetRainMaterial()
        {
            // The material is cached statically and shared by every rain layer and rig, so a
            // change to it affects them all.
            if (_rainMat != null) return _rainMat;
            var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
                         ?? Shader.Find("Particles/Standard Unlit")
                         ?? Shader.Find("Sprites/Default")
                         ?? DorrilixMaterialFactory.UnlitShader;
            _rainMat = new Material(shader) { name = "Dorrilix_Rain" };

            // Transparent alpha blending so the streaks don't render as a solid sheet.
            if (_rainMat.HasProperty("_Surface"))
            {
                _rainMat.SetFloat("_Surface", 1f);
                _rainMat.SetFloat("_Blend", 0f);
                _rainMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _rainMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                _rainMat.SetFloat("_ZWrite", 0f);
                _rainMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                _rainMat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            var rainTint = new Color(0.75f, 0.8f, 0.85f, 0.22f);
            if (_rainMat.HasProperty("_BaseColor")) _rainMat.SetColor("_BaseColor", rainTint);
            if (_rainMat.HasProperty("_Color")) _rainMat.SetColor("_Color", rainTint);
            return _rainMat;
        }

        /// <summary>Convenience mapping from weather types to a 0..1.5 rig
        /// intensity (reference rates scale above 1 for the Thunderstorm).</summary>
        public static float RainIntensity(DorrilixWeatherType weather) => weather switch
        {
            DorrilixWeatherType.LightRain => 0.5f,
            DorrilixWeatherType.HeavyRain => 1.2f,
            DorrilixWeatherType.Thunderstorm => 1.4f,
            DorrilixWeatherType.NightRain => 1f,
            _ => 0f
        };
    }
}
