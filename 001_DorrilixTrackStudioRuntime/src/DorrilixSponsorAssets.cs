/*
 * Two ScriptableObject assets for sponsor images. DorrilixSponsorGroupSet keeps four image lists,
 * each paired with a float weight list kept index-aligned with it; ForGroup and WeightsForGroup
 * hand out the live lists, and each editing method ends in EnsureWeights to restore matching
 * lengths. ShareFraction turns one weight into its fraction of the group's positive total.
 * DorrilixSponsorSet is a single list that filters out null and duplicate textures.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Sponsor images split into four groups (Trackside / Main / Bridge / PitLane), each with
    /// its own weight list. Order within a group is meaningful, and weights[i] corresponds to
    /// textures[i].
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixSponsorGroupSet", menuName = "VelleVel/Sponsor Group Set")]
    public class DorrilixSponsorGroupSet : ScriptableObject
    {
        public List<Texture2D> mainSponsors = new List<Texture2D>();
        public List<Texture2D> tracksideSponsors = new List<Texture2D>();
        public List<Texture2D> bridgeSponsors = new List<Texture2D>();
        public List<Texture2D> pitLaneSponsors = new List<Texture2D>();

        public List<float> mainWeights = new List<float>();
        public List<float> tracksideWeights = new List<float>();
        public List<float> bridgeWeights = new List<float>();
        public List<float> pitLaneWeights = new List<float>();

        /// <summary>
        /// Trackside and any enum value not listed take the default branch and get the trackside
        /// list; the returned list is the asset's own, so editing it edits the asset.
        /// </summary>
        public List<Texture2D> ForGroup(DorrilixSponsorGroup group)
        {
            switch (group)
            {
                case DorrilixSponsorGroup.Main: return mainSponsors;
                case DorrilixSponsorGroup.Bridge: return bridgeSponsors;
                case DorrilixSponsorGroup.PitLane: return pitLaneSponsors;
                default: return tracksideSponsors;
            }
        }

        public List<float> WeightsForGroup(DorrilixSponsorGroup group)
        {
            switch (group)
            {
                case DorrilixSponsorGroup.Main: return mainWeights;
                case DorrilixSponsorGroup.Bridge: return bridgeWeights;
                case DorrilixSponsorGroup.PitLane: return pitLaneWeights;
                default: return tracksideWeights;
            }
        }

        /// <summary>Makes a group's weight list exactly match the length of its texture list.</summary>
        public void EnsureWeights(DorrilixSponsorGroup group)
        {
            // New entries are padded with weight 1 and extra ones are trimmed from the end, so
            // surviving weights keep their index. Example: 3 images with weights [2] become [2, 1,
            // 1]; 2 images with [2, 1, 5, 3] become [2, 1].
            List<Texture2D> images = ForGroup(group);
            List<float> weights = WeightsForGroup(group);
            while (weights.Count < images.Count)
            {
                weights.Add(1f);
            }
            while (weights.Count > images.Count)
            {
                weights.RemoveAt(weights.Count - 1);
            }
        }

        /// <summary>Adds an image to a group, keeping weights in step. Null/duplicates are ignored.</summary>
        public bool AddImage(DorrilixSponsorGroup group, Texture2D tex)
        {
            List<Texture2D> images = ForGroup(group);
            // Contains matches the same texture object, so a texture appears at most once per
            // group, though it can still sit in several groups.
            if (tex == null || images.Contains(tex))
            {
                return false;
            }
            images.Add(tex);
            EnsureWeights(group);
            return true;
        }

        /// <summary>Removes an image from a group along with its weight.</summary>
        public void RemoveImageAt(DorrilixSponsorGroup group, int index)
        {
            List<Texture2D> images = ForGroup(group);
            List<float> weights = WeightsForGroup(group);
            // An out-of-range index is a silent no-op.
            if (index < 0 || index >= images.Count)
            {
                return;
            }
            images.RemoveAt(index);
            // The guard covers a weight list shorter than the image list; EnsureWeights then pads
            // or trims it so both lengths match again.
            if (index < weights.Count)
            {
                weights.RemoveAt(index);
            }
            EnsureWeights(group);
        }

        /// <summary>Clears a group's images and weights.</summary>
        public void ClearGroup(DorrilixSponsorGroup group)
        {
            ForGroup(group).Clear();
            WeightsForGroup(group).Clear();
        }

        /// <summary>Sets every weight in a group back to an even 1.</summary>
        public void EvenWeights(DorrilixSponsorGroup group)
        {
            // Calling EnsureWeights first means the reset also repairs any length mismatch before
            // every entry is set to 1.
            EnsureWeights(group);
            List<float> weights = WeightsForGroup(group);
            for (int i = 0; i < weights.Count; i++)
            {
                weights[i] = 1f;
            }
        }

        /// <summary>0..1 share of this sponsor within its group's weighting.</summary>
        public float ShareFraction(DorrilixSponsorGroup group, int index)
        {
            // Because this calls EnsureWeights, even this read can add or remove entries in the
            // weight list.
            EnsureWeights(group);
            List<float> weights = WeightsForGroup(group);
            if (index < 0 || index >= weights.Count)
            {
                return 0f;
            }

            float total = 0f;
            foreach (float w in weights)
            {
                // Negative weights count as zero in both the total and the result. Example:
                // weights [2, 1, -3, 1] give a total of 4, so index 0 returns 0.5 and index 2
                // returns 0.
                total += Mathf.Max(0f, w);
            }

            // When no weight is positive, each image gets an equal share; for example, three zero
            // weights give 1/3 each.
            if (total <= 0.0001f)
            {
                return weights.Count > 0 ? 1f / weights.Count : 0f;
            }

            return Mathf.Max(0f, weights[index]) / total;
        }

        /// <summary>Total number of images across all four groups.</summary>
        public int TotalCount
        {
            get
            {
                // Null lists count as zero instead of throwing.
                return (mainSponsors?.Count ?? 0) + (tracksideSponsors?.Count ?? 0) +
                       (bridgeSponsors?.Count ?? 0) + (pitLaneSponsors?.Count ?? 0);
            }
        }
    }

    /// <summary>
    /// Single-pool sponsor image asset.
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixSponsorSet", menuName = "VelleVel/Sponsor Set")]
    public class DorrilixSponsorSet : ScriptableObject
    {
        /// <summary>
        /// Reads 0 when the list is null.
        /// </summary>
        public int Count => sponsorImages != null ? sponsorImages.Count : 0;

        public void Add(Texture2D tex)
        {
            // Ignores null, creates the list on first use and skips a texture that is already
            // present; unlike AddImage, it reports nothing back.
            if (tex == null) return;
            if (sponsorImages == null) sponsorImages = new List<Texture2D>();
            if (!sponsorImages.Contains(tex)) sponsorImages.Add(tex);
        }

        public void RemoveAt(int index)
        {
            // A null list or an index outside the list leaves the list unchanged.
            if (sponsorImages != null && index >= 0 && index < sponsorImages.Count)
                sponsorImages.RemoveAt(index);
        }

        [Tooltip("Sponsor images (PNG/JPG). Distributed randomly across track billboards.")]
        public List<Texture2D> sponsorImages = new List<Texture2D>();
    }
}
