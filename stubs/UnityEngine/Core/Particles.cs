// Stands in for Unity's ParticleSystem with the modules the code uses: values kept, play state kept, nothing simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemEmitterVelocityMode { Transform, Rigidbody, Custom }
    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront, Depth }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemCollisionType { Planes, World }
    public enum ParticleSystemCollisionMode { Collision3D, Collision2D }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemRingBufferMode { Disabled, PauseUntilReplaced, LoopUntilReplaced }
    public enum ParticleSystemAnimationMode { Grid, Sprites }
    public enum ParticleSystemTrailMode { PerParticle, Ribbon }
    public enum ParticleSystemNoiseQuality { Low, Medium, High }
    public enum ParticleSystemShapeMultiModeValue { Random, Loop, PingPong, BurstSpread }
    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier;
                    default: return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return colorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    // TwoGradients evaluates only gradientMax and ignores gradientMin and
                    // lerpFactor, unlike Unity, which blends the two gradients by lerpFactor. A
                    // gradient mode with a null gradientMax falls back to colorMax.
                    default: return gradientMax?.Evaluate(time) ?? colorMax;
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set { var c = count; c.constantMin = value; count = c; } }
            public short maxCount { get => (short)count.constantMax; set { var c = count; c.constantMax = value; count = c; } }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; count = new MinMaxCurve(minCount, maxCount); cycleCount = 1; probability = 1f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval) : this(time, minCount, maxCount) { this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; }
        }

        [Serializable]
        public class MainModule
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool prewarm { get; set; }
            public MinMaxCurve startDelay { get; set; } = 0f;
            public float startDelayMultiplier { get; set; } = 1f;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            /// <summary>
            /// Each multiplier property in these modules reads and writes constantMax whatever the
            /// curve mode is. In Unity, a value in Curve mode takes its multiplier from
            /// curveMultiplier instead.
            /// </summary>
            public float startLifetimeMultiplier { get => startLifetime.constant; set { var c = startLifetime; c.constant = value; startLifetime = c; } }
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public float startSpeedMultiplier { get => startSpeed.constant; set { var c = startSpeed; c.constant = value; startSpeed = c; } }
            public bool startSize3D { get; set; }
            public MinMaxCurve startSize { get; set; } = 1f;
            public float startSizeMultiplier { get => startSize.constant; set { var c = startSize; c.constant = value; startSize = c; } }
            public MinMaxCurve startSizeX { get; set; } = 1f;
            public MinMaxCurve startSizeY { get; set; } = 1f;
            public MinMaxCurve startSizeZ { get; set; } = 1f;
            public bool startRotation3D { get; set; }
            public MinMaxCurve startRotation { get; set; } = 0f;
            public MinMaxCurve startRotationX { get; set; } = 0f;
            public MinMaxCurve startRotationY { get; set; } = 0f;
            public MinMaxCurve startRotationZ { get; set; } = 0f;
            public float flipRotation { get; set; }
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public float gravityModifierMultiplier { get => gravityModifier.constant; set { var c = gravityModifier; c.constant = value; gravityModifier = c; } }
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public Transform customSimulationSpace { get; set; }
            public float simulationSpeed { get; set; } = 1f;
            public bool useUnscaledTime { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;
            public bool playOnAwake { get; set; } = true;
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get; set; }
            public ParticleSystemStopAction stopAction { get; set; }
            public ParticleSystemCullingMode cullingMode { get; set; }
            public ParticleSystemRingBufferMode ringBufferMode { get; set; }
        }

        [Serializable]
        public class EmissionModule
        {
            Burst[] m_Bursts = Array.Empty<Burst>();
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public float rateOverTimeMultiplier { get => rateOverTime.constant; set { var c = rateOverTime; c.constant = value; rateOverTime = c; } }
            public MinMaxCurve rateOverDistance { get; set; } = 0f;
            public float rateOverDistanceMultiplier { get => rateOverDistance.constant; set { var c = rateOverDistance; c.constant = value; rateOverDistance = c; } }
            public int burstCount { get => m_Bursts.Length; set => Array.Resize(ref m_Bursts, Math.Max(0, value)); }
            public void SetBursts(Burst[] bursts) => m_Bursts = bursts == null ? Array.Empty<Burst>() : (Burst[])bursts.Clone();
            public void SetBursts(Burst[] bursts, int size) => m_Bursts = bursts == null ? Array.Empty<Burst>() : bursts.Take(size).ToArray();
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, m_Bursts.Length); Array.Copy(m_Bursts, bursts, n); return n; }
            public void SetBurst(int index, Burst burst) => m_Bursts[index] = burst;
            public Burst GetBurst(int index) => m_Bursts[index];
        }

        [Serializable]
        public class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float randomDirectionAmount { get; set; }
            public float sphericalDirectionAmount { get; set; }
            public float randomPositionAmount { get; set; }
            public bool alignToDirection { get; set; }
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public float angle { get; set; } = 25f;
            public float length { get; set; } = 5f;
            public Vector3 boxThickness { get; set; }
            public float arc { get; set; } = 360f;
            public float donutRadius { get; set; } = 0.2f;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
            public Mesh mesh { get; set; }
            public MeshRenderer meshRenderer { get; set; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
            public Sprite sprite { get; set; }
            public SpriteRenderer spriteRenderer { get; set; }
            public ParticleSystemMeshShapeType meshShapeType { get; set; }
            public bool useMeshColors { get; set; } = true;
            public float normalOffset { get; set; }
            public Texture2D texture { get; set; }
        }

        [Serializable]
        public class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            public float xMultiplier { get => x.constant; set { var c = x; c.constant = value; x = c; } }
            public float yMultiplier { get => y.constant; set { var c = y; c.constant = value; y = c; } }
            public float zMultiplier { get => z.constant; set { var c = z; c.constant = value; z = c; } }
            public MinMaxCurve orbitalX { get; set; } = 0f;
            public MinMaxCurve orbitalY { get; set; } = 0f;
            public MinMaxCurve orbitalZ { get; set; } = 0f;
            public MinMaxCurve radial { get; set; } = 0f;
            public MinMaxCurve speedModifier { get; set; } = 1f;
            public float speedModifierMultiplier { get => speedModifier.constant; set { var c = speedModifier; c.constant = value; speedModifier = c; } }
            public ParticleSystemSimulationSpace space { get; set; }
        }

        [Serializable]
        public class LimitVelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve limit { get; set; } = 1f;
            public float limitMultiplier { get => limit.constant; set { var c = limit; c.constant = value; limit = c; } }
            public float dampen { get; set; } = 1f;
            public float drag { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
        }

        [Serializable]
        public class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }

        [Serializable]
        public class ColorBySpeedModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
            public Vector2 range { get; set; } = new Vector2(0f, 1f);
        }

        [Serializable]
        public class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
            public float sizeMultiplier { get => size.constant; set { var c = size; c.constant = value; size = c; } }
            public bool separateAxes { get; set; }
            public MinMaxCurve x { get; set; } = 1f;
            public MinMaxCurve y { get; set; } = 1f;
            public MinMaxCurve z { get; set; } = 1f;
        }

        [Serializable]
        public class RotationOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            public bool separateAxes { get; set; }
        }

        [Serializable]
        public class ForceOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            public ParticleSystemSimulationSpace space { get; set; }
            public bool randomized { get; set; }
        }

        [Serializable]
        public class NoiseModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; } = 1f;
            public float strengthMultiplier { get => strength.constant; set { var c = strength; c.constant = value; strength = c; } }
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; } = 0f;
            public bool damping { get; set; } = true;
            public int octaveCount { get; set; } = 1;
            public ParticleSystemNoiseQuality quality { get; set; } = ParticleSystemNoiseQuality.High;
            public bool separateAxes { get; set; }
        }

        [Serializable]
        public class CollisionModule
        {
            public bool enabled { get; set; }
            public ParticleSystemCollisionType type { get; set; }
            public ParticleSystemCollisionMode mode { get; set; }
            public MinMaxCurve dampen { get; set; } = 0f;
            public MinMaxCurve bounce { get; set; } = 1f;
            public MinMaxCurve lifetimeLoss { get; set; } = 0f;
            public LayerMask collidesWith { get; set; } = -1;
            public bool sendCollisionMessages { get; set; }
            public float radiusScale { get; set; } = 1f;
        }

        [Serializable]
        public class TrailModule
        {
            public bool enabled { get; set; }
            public ParticleSystemTrailMode mode { get; set; }
            public float ratio { get; set; } = 1f;
            public MinMaxCurve lifetime { get; set; } = 1f;
            public float minVertexDistance { get; set; } = 0.2f;
            public bool worldSpace { get; set; }
            public bool dieWithParticles { get; set; } = true;
            public MinMaxGradient colorOverLifetime { get; set; } = Color.white;
            public MinMaxCurve widthOverTrail { get; set; } = 1f;
            public MinMaxGradient colorOverTrail { get; set; } = Color.white;
            public bool inheritParticleColor { get; set; } = true;
        }

        [Serializable]
        public class TextureSheetAnimationModule
        {
            public bool enabled { get; set; }
            public ParticleSystemAnimationMode mode { get; set; }
            public int numTilesX { get; set; } = 1;
            public int numTilesY { get; set; } = 1;
            public MinMaxCurve frameOverTime { get; set; } = 0f;
            public MinMaxCurve startFrame { get; set; } = 0f;
            public int cycleCount { get; set; } = 1;
            public int rowIndex { get; set; }
        }

        [Serializable]
        public class InheritVelocityModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve curve { get; set; } = 0f;
        }

        [Serializable]
        public class LightsModule
        {
            public bool enabled { get; set; }
            public Light light { get; set; }
            public float ratio { get; set; }
            public int maxLights { get; set; } = 20;
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        MainModule m_Main = new MainModule();
        EmissionModule m_Emission = new EmissionModule();
        ShapeModule m_Shape = new ShapeModule();
        VelocityOverLifetimeModule m_Velocity = new VelocityOverLifetimeModule();
        LimitVelocityOverLifetimeModule m_Limit = new LimitVelocityOverLifetimeModule();
        ColorOverLifetimeModule m_Color = new ColorOverLifetimeModule();
        ColorBySpeedModule m_ColorBySpeed = new ColorBySpeedModule();
        SizeOverLifetimeModule m_Size = new SizeOverLifetimeModule();
        RotationOverLifetimeModule m_Rotation = new RotationOverLifetimeModule();
        ForceOverLifetimeModule m_Force = new ForceOverLifetimeModule();
        NoiseModule m_Noise = new NoiseModule();
        CollisionModule m_Collision = new CollisionModule();
        TrailModule m_Trails = new TrailModule();
        TextureSheetAnimationModule m_Sheet = new TextureSheetAnimationModule();
        InheritVelocityModule m_Inherit = new InheritVelocityModule();
        LightsModule m_Lights = new LightsModule();

        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public ShapeModule shape => m_Shape;
        public VelocityOverLifetimeModule velocityOverLifetime => m_Velocity;
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => m_Limit;
        public ColorOverLifetimeModule colorOverLifetime => m_Color;
        public ColorBySpeedModule colorBySpeed => m_ColorBySpeed;
        public SizeOverLifetimeModule sizeOverLifetime => m_Size;
        public RotationOverLifetimeModule rotationOverLifetime => m_Rotation;
        public ForceOverLifetimeModule forceOverLifetime => m_Force;
        public NoiseModule noise => m_Noise;
        public CollisionModule collision => m_Collision;
        public TrailModule trails => m_Trails;
        public TextureSheetAnimationModule textureSheetAnimation => m_Sheet;
        public InheritVelocityModule inheritVelocityOverLifetime => m_Inherit;
        public LightsModule lights => m_Lights;

        bool m_Playing = true, m_Paused, m_Emitting = true;
        double m_StartTime;
        int m_Emitted;

        // playOnAwake: a system plays from the start unless it is told otherwise
        bool Playing
        {
            get
            {
                if (!m_Playing) return false;
                if (!m_Main.playOnAwake && m_StartTime == 0 && m_Emitted == 0 && !m_Explicit) return false;
                if (!m_Main.loop && (Time.s_Time - m_StartTime) > m_Main.duration + m_Main.startLifetime.constantMax) return false;
                return true;
            }
        }
        bool m_Explicit;

        public bool isPlaying => Playing && !m_Paused;
        public bool isEmitting => Playing && m_Emitting && !m_Paused;
        public bool isStopped => !Playing;
        public bool isPaused => m_Paused;
        /// <summary>
        /// This is an estimate, not a count of live particles as in Unity. Example: with
        /// rateOverTime 10, startLifetime 5 and 2 seconds since the start, it gives max(emitted, 10
        /// * min(5, 2)) = 20, capped at maxParticles. The count drops to 0 as soon as the system is
        /// paused or stopped.
        /// </summary>
        public int particleCount => isEmitting ? Math.Min(m_Main.maxParticles, Math.Max(m_Emitted, (int)(m_Emission.rateOverTime.constantMax * Math.Min(m_Main.startLifetime.constantMax, (float)(Time.s_Time - m_StartTime))))) : 0;
        /// <summary>
        /// The time is worked out from the shared clock, so it keeps running while the system is
        /// paused, unlike Unity, where a paused system's time stays still.
        /// </summary>
        public float time { get => (float)(Time.s_Time - m_StartTime); set => m_StartTime = Time.s_Time - value; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        /// <summary>
        /// This is always true here, unlike Unity, which gives false when the enabled modules rule
        /// out procedural simulation.
        /// </summary>
        public bool proceduralSimulationSupported => true;
        public float totalTime => time;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.m_Playing || !ps.Playing) ps.m_StartTime = Time.s_Time;
                ps.m_Playing = true; ps.m_Paused = false; ps.m_Emitting = true; ps.m_Explicit = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Playing = false; ps.m_Emitting = false; ps.m_Explicit = true;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Emitted = 0;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.m_Paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.m_Emitted = 0; }
        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// This follows only the play state, so Stop makes it false at once. In Unity, a stopped
        /// system stays alive until its last particle dies.
        /// </summary>
        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(ps => ps.Playing);
        public void Emit(int count) { m_Emitted += Math.Max(0, count); m_Explicit = true; }
        /// <summary>
        /// The emit parameters are ignored, unlike Unity, which applies their position, velocity,
        /// size, lifetime and color to the new particles. Only the count is added.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        /// <summary>
        /// This always sets the time to t and pauses, ignoring restart and fixedTimeStep. In Unity,
        /// Simulate with restart false advances from the current time instead.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { foreach (var ps in Systems(withChildren)) { ps.m_Paused = true; ps.time = t; } }
        /// <summary>
        /// No particles are ever simulated, so these always give 0 and leave the array untouched,
        /// unlike Unity, which copies out the live particles.
        /// </summary>
        public int GetParticles(Particle[] particles) => 0;
        public int GetParticles(Particle[] particles, int size) => 0;
        /// <summary>
        /// These discard the array, unlike Unity, which replaces the live particles with it.
        /// </summary>
        public void SetParticles(Particle[] particles) { }
        public void SetParticles(Particle[] particles, int size) { }
        /// <summary>
        /// This does nothing, unlike Unity, which fires the sub-emitter at that index.
        /// </summary>
        public void TriggerSubEmitter(int subEmitterIndex) { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public Material trailMaterial { get; set; }
        public Mesh mesh { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public Vector3 pivot { get; set; }
        public bool enableGPUInstancing { get; set; } = true;
        public bool allowRoll { get; set; } = true;
        public Vector3 flip { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        /// <summary>
        /// This is fixed at 0, unlike Unity, whose renderer always has active vertex streams.
        /// </summary>
        public int activeVertexStreamsCount => 0;
        /// <summary>
        /// This keeps only the first mesh and drops the rest, unlike Unity, which stores several
        /// meshes for particles to pick from.
        /// </summary>
        public void SetMeshes(Mesh[] meshes) { mesh = meshes != null && meshes.Length > 0 ? meshes[0] : null; }
    }
}
