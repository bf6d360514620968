/*
 * Builds tiling surface, sky and aerial-ground textures pixel by pixel from Perlin-based fractal
 * noise and an integer hash, then stores each one in a shared static cache under a string key.
 * Every public generator first looks up its key and returns the cached texture if it is still
 * alive; otherwise it fills a colour array, uploads it with mipmaps and caches the result. Size
 * and AerialSize set the resolution of everything generated afterwards, and SetQuality clears the
 * cache when either changes so later calls rebuild at the new size. Fbm, Hash and Clamp are the
 * shared helpers, and Speckled covers the simpler surfaces from a few parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixProceduralTextureFactory
    {
        /// <summary>
        /// Picks resolutions from the target: Mobile gives 128 for surfaces and 256 for aerial
        /// tiles, any other target gives 256 and 512.
        /// </summary>
        public static void SetQuality(DorrilixOptimizationTarget target)
        {
            int newSize = target == DorrilixOptimizationTarget.Mobile ? 128 : 256;
            int newAerialSize = target == DorrilixOptimizationTarget.Mobile ? 256 : 512;

            // The cache is cleared only when a size actually changes, so calling this again with
            // the same target keeps existing textures. Textures already handed out keep their old
            // size; only calls made afterwards get new ones.
            if (newSize != Size || newAerialSize != AerialSize)
            {
                Size = newSize;
                AerialSize = newAerialSize;
                Cache.Clear();
            }
        }

        /// <summary>
        /// Edge length in texels for surface textures created through NewTex; read on every
        /// generation, so it must be set before a texture is first requested.
        /// </summary>
        private static int Size = 256;
        /// <summary>
        /// Edge length used only by Aerial.
        /// </summary>
        private static int AerialSize = 512;
        /// <summary>
        /// Keyed by texture kind, plus a colour hash or environment for the parameterised
        /// generators. Keys for the fixed-parameter surfaces carry no size, which is why a size
        /// change has to clear the whole cache.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        // ------------------------------------------------------------------
        // Public surface-texture library
        // ------------------------------------------------------------------

        public static Texture2D Asphalt()
        {
            // Dark grey base with fine grain and about 1.2% lighter speckles (speckleChance 0.012
            // gives a threshold of 0.988 in Speckled).
            return Speckled("Asphalt", new Color(0.135f, 0.135f, 0.145f), macroContrast: 0.22f, grainContrast: 0.14f,
                speckleChance: 0.012f, speckle: new Color(0.5f, 0.5f, 0.52f), macroScale: 5f, seed: 8123);
        }

        public static Texture2D DarkAsphalt()
        {
            // Darker and with fewer speckles than Asphalt, at a speckle rate of about 0.6%.
            return Speckled("DarkAsphalt", new Color(0.08f, 0.08f, 0.085f), macroContrast: 0.25f, grainContrast: 0.12f,
                speckleChance: 0.006f, speckle: new Color(0.35f, 0.32f, 0.32f), macroScale: 5f, seed: 511);
        }

        public static Texture2D PitAsphalt()
        {
            // The lightest of the asphalt variants, with about 1% speckles.
            return Speckled("PitAsphalt", new Color(0.2f, 0.19f, 0.19f), macroContrast: 0.18f, grainContrast: 0.1f,
                speckleChance: 0.01f, speckle: new Color(0.55f, 0.53f, 0.5f), macroScale: 5f, seed: 9021);
        }

        public static Texture2D WeatheredAsphalt()
        {
            const string key = "WeatheredAsphalt";
            // The null check uses Unity's overloaded equality, so a cached texture that has since
            // been destroyed counts as missing and is rebuilt.
            if (Cache.TryGetValue(key, out var t) && t != null) return t;

            var tex = NewTex("Dorrilix_Tex_" + key);
            // dark asphalt base with abrasion/aggregate patches and faint tyre rubber bands
            var baseC = new Color(0.145f, 0.145f, 0.155f);
            var lighter = new Color(0.24f, 0.24f, 0.25f);
            var rubber = new Color(0.06f, 0.06f, 0.065f);
            var pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    // Broad four-octave noise for overall tone; the large offsets move the sample
                    // away from the noise used by the patch and rubber layers below.
                    float n1 = Fbm(u * 4f + 12f, v * 4f + 71f, 4);
                    // Per-texel grain with seed 8123, the same seed Asphalt uses for its grain.
                    float n2 = Hash(x, y, 8123);
                    // With n1 and n2 both at 0.5 the multiplier is exactly 1; at their extremes it
                    // ranges from about 0.84 to 1.16.
                    float mult = 1f + (n1 - 0.5f) * 0.18f + (n2 - 0.5f) * 0.14f;
                    var c = baseC * mult;

                    float patch = Fbm(u * 2.4f + 200f, v * 2.4f + 60f, 3);
                    // Patches start at noise 0.62 and reach the full 80% blend toward the lighter
                    // colour at 0.85.
                    if (patch > 0.62f)
                        c = Color.Lerp(c, lighter * mult, Mathf.InverseLerp(0.62f, 0.85f, patch) * 0.8f);

                    // faint tyre rubber bands
                    float ribbonN = Fbm(u * 7f + 5f, v * 7f + 9f, 3);
                    // Keeps only texels whose noise lies within 0.02 of 0.5, which leaves thin
                    // contour lines across the texture rather than filled areas.
                    if (Mathf.Abs(ribbonN - 0.5f) < 0.02f)
                        c = Color.Lerp(c, rubber, 0.7f);

                    pixels[y * Size + x] = Clamp(c);
                }
            }
            tex.SetPixels(pixels);
            // Apply(true) also recomputes the mip chain that NewTex requested, so minified views
            // show the new pixels.
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Concrete()
        {
            // Light grey base with low grain and sparse dark speckles; macroScale 3 gives the
            // broadest variation of the Speckled surfaces.
            return Speckled("Concrete", new Color(0.6f, 0.6f, 0.58f), macroContrast: 0.16f, grainContrast: 0.06f,
                speckleChance: 0.004f, speckle: new Color(0.3f, 0.3f, 0.29f), macroScale: 3f, seed: 3371);
        }

        public static Texture2D Gravel()
        {
            // High grain contrast (0.42) and a 6% speckle rate give the coarsest look; macroScale
            // 12 makes the tonal blotches small.
            return Speckled("Gravel", new Color(0.52f, 0.49f, 0.45f), macroContrast: 0.14f, grainContrast: 0.42f,
                speckleChance: 0.06f, speckle: new Color(0.7f, 0.67f, 0.62f), macroScale: 12f, seed: 7745);
        }

        public static Texture2D Rubber()
        {
            // speckleChance 0 makes Speckled skip the speckle step entirely, so the speckle colour
            // is never used.
            return Speckled("Rubber", new Color(0.055f, 0.055f, 0.06f), macroContrast: 0.1f, grainContrast: 0.1f,
                speckleChance: 0f, speckle: Color.black, macroScale: 6f, seed: 221);
        }

        public static Texture2D Rock()
        {
            // The strongest macro contrast (0.28) of the Speckled surfaces, giving visible
            // large-scale mottling.
            return Speckled("Rock", new Color(0.42f, 0.4f, 0.38f), macroContrast: 0.28f, grainContrast: 0.16f,
                speckleChance: 0.02f, speckle: new Color(0.55f, 0.53f, 0.5f), macroScale: 4f, seed: 6610);
        }

        public static Texture2D Grass(Color baseColor)
        {
            // Each base colour is cached separately under its hash code.
            string key = "Grass_" + baseColor.GetHashCode();
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            // Fixed seed, so every grass colour uses the same noise offsets and differs only in
            // palette.
            var rng = new System.Random(4242);
            float ox = (float)rng.NextDouble() * 100f, oy = (float)rng.NextDouble() * 100f;
            // Multiplying a Color by a float scales alpha too, while the added brown term has zero
            // alpha, so the furrow colour keeps 70% of the base alpha.
            Color furrow = baseColor * 0.7f + new Color(0.12f, 0.09f, 0.04f, 0f);

            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    float macro = Fbm(u * 6f + ox, v * 6f + oy, 4);        // bright/dark patchwork
                    float grain = Hash(x, y, 4242);
                    float mult = 1f + (macro - 0.5f) * 0.35f + (grain - 0.5f) * 0.25f;
                    var c = baseColor * mult;

                    float furrowN = Fbm(u * 3f + 50f, v * 3f + 50f, 3);    // farmed furrow rows
                    // Furrow blending starts at noise 0.68 and is complete at 0.85; below 0.68 the
                    // texel keeps its patchwork colour.
                    if (furrowN > 0.68f)
                        c = Color.Lerp(c, furrow, Mathf.InverseLerp(0.68f, 0.85f, furrowN));

                    pixels[y * Size + x] = Clamp(c);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        /// <param name="rippleStrength">0 = flat, 1 = strong wind-swept ripples.</param>
        /// <param name="grain">Per-pixel noise amount.</param>
        public static Texture2D Sand(Color baseColor, float rippleStrength, float grain = 0.06f)
        {
            // Ripple strength and grain are stored to two decimals in the key, so values differing
            // by less than 0.005 share one texture.
            string key = "Sand_" + baseColor.GetHashCode() + "_" + Mathf.RoundToInt(rippleStrength * 100) + "_" + Mathf.RoundToInt(grain * 100);
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            // The noise offsets depend on the colour, so differently coloured sands do not show
            // the same pattern.
            var rng = new System.Random(baseColor.GetHashCode() ^ 5521);
            float ox = (float)rng.NextDouble() * 100f, oy = (float)rng.NextDouble() * 100f;
            Color dark = baseColor * 0.86f, light = baseColor * 1.1f;

            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    // Low-frequency noise re-centred on zero to a range of about ±0.3, used below
                    // to bend the otherwise straight sine ripples.
                    float warp = (Fbm(u * 2f + ox, v * 2f + oy, 3) - 0.5f) * 0.6f;           // organic warp of ripple lines
                    // Ripples mostly follow v (26 radians across the tile) with a slight slope in
                    // u and the warp added to the phase.
                    float wave = Mathf.Sin(v * 26f + warp * 6.28f + u * 3f) * 0.5f + 0.5f;   // 0..1 ripple phase
                    wave = Mathf.Lerp(0.5f, wave, rippleStrength);                            // flat when rippleStrength = 0
                    float macro = Fbm(u * 4f + ox, v * 4f + oy, 4);
                    float grainN = Hash(x, y, 5521);

                    // Example: wave 1 with macro and grain at 0.5 gives mult 1.175, so the lerp
                    // below picks the light colour and scales it to about 1.29 times the base
                    // colour before clamping.
                    float mult = 1f + (wave - 0.5f) * 0.35f + (macro - 0.5f) * 0.12f + (grainN - 0.5f) * grain;
                    // The lerp factor equals mult clamped to 0..1, so any texel with mult of 1 or
                    // more takes the full light colour and darker texels move toward dark.
                    Color c = Color.Lerp(dark, light, Mathf.Clamp01(mult - 0.5f + 0.5f)) * mult;
                    pixels[y * Size + x] = Clamp(c);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Water(Color baseColor)
        {
            string key = "Water_" + baseColor.GetHashCode();
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            // Adds a fixed blue-green lift to the base colour with zero alpha, so the highlight
            // keeps the base alpha.
            Color bright = baseColor + new Color(0.2f, 0.24f, 0.26f, 0f);
            Color deep = baseColor * 0.6f;

            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    float n1 = Fbm(u * 6f + 13.7f, v * 6f + 91.3f, 4);
                    float n2 = Fbm(u * 15f - 40f, v * 15f - 7f, 3);
                    // Mixes a broad and a finer noise layer, weighted 65/35, into one value used
                    // for both colour and alpha.
                    float ripple = n1 * 0.65f + n2 * 0.35f;

                    // Two smoothed ramps: deep to base as ripple rises from 0.25 to 0.7, then base
                    // toward the bright highlight from 0.72 to 0.96.
                    Color c = Color.Lerp(deep, baseColor, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.25f, 0.7f, ripple)));
                    c = Color.Lerp(c, bright, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.72f, 0.96f, ripple)));

                    // Alpha follows the same ripple value: 0.5 gives 0.7, and ripple from 0 to 1
                    // maps to 0.56 to 0.84, so brighter areas are also more opaque.
                    float alpha = 0.7f + (ripple - 0.5f) * 0.28f;
                    pixels[y * Size + x] = new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), Mathf.Clamp01(alpha));
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Metal()
        {
            const string key = "Metal";
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_Metal");
            Color baseC = new Color(0.52f, 0.53f, 0.55f);

            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    // Scaling u by 60 but v by 3 stretches the noise into streaks running along v.
                    float brush = Fbm(u * 60f, v * 3f, 3);          // directional brushed streaks
                    // Keeps the brightness within about ±7% of the base grey.
                    float mult = 1f + (brush - 0.5f) * 0.14f;
                    pixels[y * Size + x] = Clamp(baseC * mult);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Facade()
        {
            const string key = "Facade";
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_Facade");
            Color concrete = new Color(0.55f, 0.56f, 0.58f);
            Color silver = new Color(0.3f, 0.31f, 0.33f);
            Color glassA = new Color(0.26f, 0.34f, 0.42f);
            Color glassB = new Color(0.18f, 0.26f, 0.34f);
            var rng = new System.Random(1717);

            // Splits the texture into a 6×6 window grid. At Size 256 a cell is 42 texels, so 6×42
            // = 252 and the last 4 columns and rows get index 6; at Size 128 a cell is 21.
            int cell = Size / 6;
            // Mullion thickness is an eighth of a cell but never below 2 texels: 5 at Size 256, 2
            // at Size 128.
            int frame = Mathf.Max(2, cell / 8);            // thin window mullions
            Color[] pixels = new Color[Size * Size];

            // Pre-pick a glass shade per cell.
            Color[] cellGlass = new Color[36];
            // One shade per grid cell (36 in total) from a fixed seed, so windows vary in tint but
            // the pattern is the same each time it is built.
            for (int i = 0; i < cellGlass.Length; i++)
            {
                float pick = (float)rng.NextDouble();
                cellGlass[i] = Color.Lerp(glassA, glassB, pick);
            }

            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    int cx = x / cell, cy = y / cell;
                    int lx = x - cx * cell, ly = y - cy * cell;
                    // The frame test runs against both ends of each cell, so neighbouring cells
                    // together form mullions about twice the frame width.
                    bool onFrame = lx <= frame || lx >= cell - frame || ly <= frame || ly >= cell - frame;

                    Color c;
                    if (!onFrame)
                    {
                        // Clamping the cell index to 5 maps the leftover strip past the sixth cell
                        // onto the last column or row of shades.
                        c = cellGlass[Mathf.Clamp(cy, 0, 5) * 6 + Mathf.Clamp(cx, 0, 5)];
                        // subtle vertical reflection sweep per cell
                        float sweep = 1f + Mathf.Sin(lx / (float)cell * Mathf.PI) * 0.12f;
                        c *= sweep;
                    }
                    else
                    {
                        c = silver;
                        // The first two texels of each cell's left and bottom edges use the
                        // lighter concrete colour instead of silver.
                        if (lx <= 1 || ly <= 1) c = concrete; // slab edge line
                    }
                    pixels[y * Size + x] = Clamp(c);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Crowd()
        {
            const string key = "Crowd";
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            Color[] shirts = new[]
            {
                new Color(0.85f, 0.85f, 0.85f), new Color(0.2f, 0.2f, 0.22f), new Color(0.8f, 0.2f, 0.2f),
                new Color(0.2f, 0.4f, 0.8f), new Color(0.9f, 0.8f, 0.3f), new Color(0.3f, 0.6f, 0.35f),
                new Color(0.9f, 0.5f, 0.2f), new Color(0.6f, 0.3f, 0.6f), new Color(0.75f, 0.6f, 0.5f)
            };
            Color seatDark = new Color(0.12f, 0.13f, 0.16f);
            Color[] pixels = new Color[Size * Size];

            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // blocky spectator cells ~ tiny head/shirt blobs
                    int gx = x / 6, gy = y / 6;
                    // Spectators are 6×6-texel blocks, and every texel in a block hashes the same
                    // block coordinates, so each block is decided as a whole.
                    float cell = Hash(gx, gy, 9090);
                    // About 72% of blocks show a shirt colour; the rest show the dark seat colour.
                    bool occupied = cell < 0.72f;
                    // The hash can reach exactly 1, which would index one past the palette, so the
                    // index is clamped to the last entry.
                    Color shirt = occupied ? shirts[Mathf.Clamp((int)(Hash(gx, gy, 313) * shirts.Length), 0, shirts.Length - 1)] : seatDark;
                    float jitter = Hash(x, y, 555);
                    // Per-texel jitter scales brightness between 0.8 and 1.2 so blocks are not
                    // flat.
                    pixels[y * Size + x] = Clamp(shirt * (0.8f + jitter * 0.4f));
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D ChainLink()
        {
            const string key = "ChainLink";
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            // Crisscross diamond mesh over transparency, drawn from two diagonal directions.
            Color wire = new Color(0.55f, 0.57f, 0.6f, 1f);
            // Transparent texels keep the wire colour, so filtering at wire edges fades alpha
            // without darkening the colour.
            Color clear = new Color(0.55f, 0.57f, 0.6f, 0f);
            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // Distance to the nearest line along the x+y diagonal: Repeat gives 0..22 and
                    // subtracting 11 then taking the absolute value gives 0 on the line and 11
                    // midway. Example: x+y = 20 gives |20 − 11| = 9, which is not wire.
                    float d1 = Mathf.Abs(Mathf.Repeat(x + y, 22f) - 11f);
                    float d2 = Mathf.Abs(Mathf.Repeat(x - y, 22f) - 11f);
                    float line = Mathf.Min(d1, d2);
                    // A texel is wire when it lies within 2.2 of either diagonal family, and the
                    // crossing families form the diamonds; there is no partial alpha.
                    pixels[y * Size + x] = line < 2.2f ? wire : clear;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        public static Texture2D Aerial(Color ground, DorrilixEnvironmentType env)
        {
            // Cached per environment and ground colour, at the AerialSize current when the texture
            // is built.
            string key = "Aerial_" + env + "_" + ground.GetHashCode();
            if (Cache.TryGetValue(key, out var t) && t != null) return t;

            int s = AerialSize;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, true, false) { name = "Dorrilix_Tex_" + key };
            // Clamp rather than Repeat, unlike the surface textures made by NewTex, so edges are
            // not wrapped.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;

            // The seed combines environment and ground colour, so the noise offsets and building
            // layout are repeated for the same pair.
            var rng = new System.Random(env.GetHashCode() ^ ground.GetHashCode() ^ 20240705);
            float ox = (float)rng.NextDouble() * 100f, oy = (float)rng.NextDouble() * 100f;

            // Per-environment grounding parameters (palette + amount of ground area given to each skin).
            Color asphalt = ground * 0.95f, asphaltHi = ground * 1.10f;
            Color canopy = new Color(0.15f, 0.30f, 0.14f);
            Color water = new Color(0.15f, 0.33f, 0.50f);
            Color dirt = new Color(0.42f, 0.34f, 0.24f);
            Color[] roofs = { new Color(0.42f, 0.52f, 0.26f), new Color(0.55f, 0.60f, 0.30f), new Color(0.70f, 0.62f, 0.32f), new Color(0.50f, 0.45f, 0.28f), new Color(0.35f, 0.48f, 0.24f) };
            // Defaults for any environment without a case below: grass where patch noise exceeds
            // 0.62, water below 0.12, and 0.55 of the maximum building count.
            float grassThr = 0.62f, waterThr = 0.12f, buildingFactor = 0.55f;
            bool cityGrid = false;

            // Each case only overrides the defaults it names; for example Forest changes canopy,
            // grassThr and buildingFactor but keeps the default roofs and water level.
            switch (env)
            {
                case DorrilixEnvironmentType.Forest: canopy = new Color(0.13f, 0.28f, 0.12f); grassThr = 0.42f; buildingFactor = 0.35f; break;
                case DorrilixEnvironmentType.Desert: roofs = new[] { new Color(0.78f, 0.68f, 0.44f), new Color(0.70f, 0.60f, 0.38f), new Color(0.60f, 0.50f, 0.34f) }; canopy = new Color(0.50f, 0.46f, 0.30f); grassThr = 0.82f; waterThr = 0.02f; dirt = new Color(0.60f, 0.50f, 0.34f); break;
                case DorrilixEnvironmentType.City: roofs = new[] { new Color(0.50f, 0.50f, 0.52f), new Color(0.42f, 0.43f, 0.45f), new Color(0.30f, 0.55f, 0.30f), new Color(0.58f, 0.58f, 0.60f) }; canopy = new Color(0.25f, 0.45f, 0.25f); grassThr = 0.80f; buildingFactor = 0.78f; cityGrid = true; break;
                case DorrilixEnvironmentType.Snow: roofs = new[] { new Color(0.86f, 0.89f, 0.94f), new Color(0.78f, 0.82f, 0.88f), new Color(0.50f, 0.52f, 0.55f) }; canopy = new Color(0.20f, 0.30f, 0.24f); grassThr = 0.72f; waterThr = 0.06f; dirt = new Color(0.60f, 0.62f, 0.66f); break;
                case DorrilixEnvironmentType.Mountain: roofs = new[] { new Color(0.40f, 0.44f, 0.28f), new Color(0.50f, 0.46f, 0.36f), new Color(0.45f, 0.42f, 0.38f) }; canopy = new Color(0.16f, 0.30f, 0.16f); grassThr = 0.50f; break;
            }

            var pixels = new Color[s * s];

            // 1) Base ground with large-scale value variation.
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float u = x / (float)s, v = y / (float)s;
                    float n = Fbm(u * 3f + ox, v * 3f + oy, 4);
                    // First layer: every texel gets a ground tone between 0.95 and 1.10 times the
                    // ground colour; the later layers paint over this array in order.
                    pixels[y * s + x] = Clamp(Color.Lerp(asphalt, asphaltHi, n));
                }

            // 2) Building tiles scattered across the tile.
            int tiles = Mathf.RoundToInt(70f * buildingFactor);
            for (int b = 0; b < tiles; b++)
            {
                // Side lengths run from s/16 up to s/5 − 1 because Next's upper bound is
                // exclusive; at s = 512 that is 32 to 101 texels.
                int bw = rng.Next(s / 16, s / 5), bh = rng.Next(s / 16, s / 5);
                // Origins can start up to half a building outside the left or top edge and
                // anywhere up to the far edge, so many buildings are partly off the tile.
                int bx = rng.Next(-bw / 2, s), by = rng.Next(-bh / 2, s);
                // Picking the roof, the metal flag and the phase uses the shared rng in a fixed
                // order per building, so changing this order changes the whole layout for a given
                // seed.
                Color roof = roofs[rng.Next(roofs.Length)];
                bool metal = rng.NextDouble() < 0.5;
                int shadePhase = rng.Next(3, 7);

                for (int yy = by; yy < by + bh; yy++)
                {
                    // Rows and columns outside the texture are skipped so clipped buildings only
                    // draw their visible part.
                    if (yy < 0 || yy >= s) continue;
                    for (int xx = bx; xx < bx + bw; xx++)
                    {
                        if (xx < 0 || xx >= s) continue;
                        bool edge = xx == bx || xx == bx + bw - 1 || yy == by || yy == by + bh - 1;
                        // Metal roofs get a sine banding along x whose wavelength is 2π times
                        // shadePhase texels, changing brightness between 0.78 and 1.02.
                        float pattern = metal
                            ? 0.90f + 0.12f * Mathf.Sin((xx / (float)shadePhase))
                            : 1f;
                        // The one-texel outline is darkened to 65% of the roof colour; interior
                        // texels get up to 10% hash jitter seeded by the building index.
                        Color c = edge
                            ? roof * 0.65f
                            : roof * pattern * (0.95f + Hash(xx, yy, b) * 0.10f);
                        pixels[yy * s + xx] = Clamp(c);
                    }
                }
            }

            // 3) Sparse larger features: water, canopy clumps, dirt patches.
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float u = x / (float)s, v = y / (float)s;
                    float patch = Fbm(u * 5f + 40f, v * 5f + 40f, 4);
                    // Grass is blended in gradually, from none at grassThr up to the full canopy
                    // colour at patch 1.
                    if (patch > grassThr)
                    {
                        float a = Mathf.InverseLerp(grassThr, 1f, patch);
                        Color grass = canopy * (0.85f + Hash(x, y, 7) * 0.3f);
                        pixels[y * s + x] = Clamp(Color.Lerp(pixels[y * s + x], grass, a));
                    }
                    float wn = Fbm(u * 2.5f + 90f, v * 2.5f + 90f, 3);
                    // The water test runs after the grass blend, so water replaces any grass or
                    // buildings in the same texel; a band 0.05 wide above the threshold is mixed
                    // halfway toward dirt to form a shore.
                    if (wn < waterThr)
                    {
                        pixels[y * s + x] = Clamp(water * (0.9f + Hash(x, y, 3) * 0.15f));
                    }
                    else if (wn < waterThr + 0.05f)
                    {
                        pixels[y * s + x] = Clamp(Color.Lerp(pixels[y * s + x], dirt, 0.5f));
                    }
                }

            // 4) City grid streets (explicit, evenly spaced).
            if (cityGrid)
            {
                var street = new Color(0.20f, 0.20f, 0.22f);
                // At s = 512 blocks are 36 texels apart (18 at 256); each street is the first 3
                // texels of a block in x or y.
                int block = s / 14;
                // Painted last, so streets cut through buildings, grass and water alike.
                for (int y = 0; y < s; y++)
                    for (int x = 0; x < s; x++)
                        if (x % block < 3 || y % block < 3)
                            pixels[y * s + x] = street;
            }

            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        // Sparse star field with a faint band winding around the middle row.
        public static Texture2D Stars()
        {
            const string key = "Stars";
            if (Cache.TryGetValue(key, out var t) && t != null) return t;

            // At least 256 texels and otherwise twice Size, so 256 at Mobile quality and 512
            // otherwise.
            int s = Mathf.Max(256, Size * 2);
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, true, false) { name = "Dorrilix_Tex_Stars" };
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 1;

            var pixels = new Color[s * s];

            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float u = x / (float)s, v = y / (float)s;

                    // Milky-way band: Gaussian hugging the equator plus light turbulence.
                    float band = Mathf.Exp(-Mathf.Pow((v - 0.5f - 0.15f * Mathf.Sin(u * 6.28f)) * 6f, 2f)) * Fbm(u * 8f, v * 8f, 3) * 0.10f;

                    // The colour is constant and only alpha carries the band, so the texture is
                    // meant to be blended over a sky.
                    var c = new Color(0.70f, 0.75f, 0.9f, band);

                    // Discrete stars — rare, sparse, with tiny chromatic bias.
                    if (Hash(x, y, 71) > 0.9975f)
                    {
                        float mag = 0.6f + Hash(x, y, 91) * 0.4f;
                        // About 30% of stars are bluish; of the rest, about 15% are warm and the
                        // others white.
                        Color sc = Hash(x, y, 33) > 0.7f ? new Color(0.8f, 0.85f, 1f)
                                 : Hash(x, y, 44) > 0.85f ? new Color(1f, 0.85f, 0.7f) : Color.white;
                        // Star alpha is between 0.6 and 1 and never lower than the band
                        // underneath.
                        c = new Color(sc.r, sc.g, sc.b, Mathf.Max(c.a, mag));
                    }

                    // Not passed through Clamp, since every channel here is built already within
                    // 0..1.
                    pixels[y * s + x] = c;
                }

            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        // Soft cloud-cover texture.
        public static Texture2D Clouds()
        {
            const string key = "Clouds";
            if (Cache.TryGetValue(key, out var t) && t != null) return t;

            // Both current Size values are at most 256, so the cloud texture is 256 texels wide at
            // either quality.
            int s = Mathf.Max(256, Size);
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, true, false) { name = "Dorrilix_Tex_Clouds" };
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 2;

            var rng = new System.Random(9137);
            float ox = (float)rng.NextDouble() * 100f, oy = (float)rng.NextDouble() * 100f;
            var pixels = new Color[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float u = x / (float)s, v = y / (float)s;
                    float n = Fbm(u * 4f + ox, v * 4f + oy, 5);
                    // Fully clear below noise 0.52 and fully opaque above 0.78, with a smoothed
                    // edge in between.
                    float a = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.52f, 0.78f, n));   // soft, edged cover
                    float l = 0.85f + n * 0.15f;                   // slight brightness variation
                    // Brightness runs from 0.85 to about 1.0 with noise; the blue channel gets a
                    // 2% lift.
                    pixels[y * s + x] = new Color(l, l, l * 1.02f, a);
                }
            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        // ------------------------------------------------------------------
        // Shared generation core
        // ------------------------------------------------------------------

        // Large-scale FBm variation combined with per-texel grain; speckle adds isolated
        // aggregate grains in a second colour.
        private static Texture2D Speckled(string key, Color baseColor, float macroContrast,
                                          float grainContrast, float speckleChance, Color speckle, float macroScale, int seed)
        {
            // The caller's key identifies the texture, so two calls with the same key but
            // different parameters return whichever was built first.
            if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;

            Texture2D tex = NewTex("Dorrilix_Tex_" + key);
            var rng = new System.Random(seed);
            // Seeded offsets move each material to a different region of the Perlin plane, so
            // materials with the same scale do not share a pattern.
            float ox = (float)rng.NextDouble() * 100f, oy = (float)rng.NextDouble() * 100f;

            var pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size;
                    float macro = Fbm(u * macroScale + ox, v * macroScale + oy, 4);
                    float grain = Hash(x, y, seed);
                    // Both noise terms are centred on 0.5, so average texels keep the base colour.
                    // Example for Asphalt: macro 0.7 and grain 0.3 give 1 + 0.044 − 0.028 = 1.016.
                    float mult = 1f + (macro - 0.5f) * macroContrast + (grain - 0.5f) * grainContrast;

                    var c = baseColor * mult;

                    if (speckleChance > 0f)
                    {
                        // Sampled at scaled coordinates with seed + 99 so the speckle pattern does
                        // not follow the grain hash of the same texel.
                        float r = Hash(x * 3 + 1, y * 3 + 7, seed + 99);
                        // Passes for about speckleChance of texels; those move 60% toward the
                        // speckle colour.
                        if (r > 1f - speckleChance)
                            c = Color.Lerp(c, speckle, 0.6f);
                    }
                    pixels[y * Size + x] = Clamp(c);
                }
            }

            tex.SetPixels(pixels);
            tex.Apply(true);
            Cache[key] = tex;
            return tex;
        }

        private static Texture2D NewTex(string name)
        {
            // RGBA32 with a mip chain and linear set to false, so the data is treated as sRGB
            // colour; Repeat wrap allows tiling across surfaces.
            var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, true, false)
            {
                name = name,
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4
            };
            return tex;
        }

        private static float Fbm(float x, float y, int octaves)
        {
            // Each octave halves the amplitude and doubles the frequency, starting at 0.5 and 1.
            float sum = 0f, amp = 0.5f, freq = 1f;
            float norm = 0f;
            for (int i = 0; i < octaves; i++)
            {
                sum += amp * Mathf.PerlinNoise(x * freq, y * freq);
                norm += amp;
                amp *= 0.5f;
                freq *= 2f;
            }
            // Dividing by the summed amplitudes keeps the result on PerlinNoise's own scale: with
            // 4 octaves norm is 0.9375. Zero or negative octave counts return 0.
            return norm > 0f ? sum / norm : 0f;
        }

        private static float Hash(int x, int y, int seed)
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing under a
            // checked build.
            unchecked
            {
                // Each coordinate and the seed are scaled by a different odd constant, so swapping
                // x and y or changing the seed gives unrelated values.
                int h = x * 374761393 + y * 668265263 + seed * 1442695041;
                h = (h ^ (h >> 13)) * 1274126177;
                // Masking the sign bit makes the value non-negative, so the result spans 0 to 1
                // inclusive. The same inputs always give the same value, which keeps every texture
                // reproducible.
                h = (h ^ (h >> 16)) & 0x7fffffff;
                return h / (float)int.MaxValue;
            }
        }

        private static Color Clamp(Color c)
        {
            // Clamps only the colour channels; alpha is passed through unchanged, even when an
            // earlier multiply has pushed it past 1.
            return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), c.a);
        }
    }
}
