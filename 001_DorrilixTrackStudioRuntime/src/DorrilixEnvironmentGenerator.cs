using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds the outer biome terrain around the circuit.
    /// </summary>
    public static class DorrilixEnvironmentGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // This only forwards to the terrain builder, passing the same context and library.
            DorrilixTrackTerrainGenerator.Build(ctx, lib);
        }
    }
}
