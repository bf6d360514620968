/*
 * Builds a lit material for a sponsor texture and fits that texture to a panel of a given
 * width-to-height ratio. It shrinks the tiling on one axis and centres the result with an offset,
 * so a centred part of the image fills the panel at its own proportions. CreateSponsorMaterial
 * works out the fit, and Assign writes it into whichever base-texture slots the material's shader
 * exposes.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Creates sponsor materials whose texture is fitted to the panel's aspect
    /// ratio without stretching.
    /// </summary>
    public static class DorrilixSponsorMaterialUtility
    {
        public static Material CreateSponsorMaterial(Texture2D tex, float panelAspect)
        {
            Material mat = DorrilixMaterialFactory.CreateLit("Dorrilix_Sponsor_" + (tex != null ? tex.name : "None"),
                                                         Color.white, 0.1f, 0f, true);
            // With no texture, the material is returned plain white and is named with "None".
            if (tex == null)
            {
                return mat;
            }

            // A texture with zero height is treated as square, so the division below is never by
            // zero.
            float texAspect = tex.height > 0 ? (float)tex.width / tex.height : 1f;
            Vector2 tiling = Vector2.one;
            Vector2 offset = Vector2.zero;
            // The panel aspect is floored at 0.001 so the division is never by zero. For example,
            // a 2:1 texture on a square panel gives a ratio of 2, so tiling.x is 0.5 and offset.x
            // is 0.25, and the central half of the texture's width is used.
            float ratio = texAspect / Mathf.Max(0.001f, panelAspect);
            if (ratio > 1f)
            {
                tiling.x = 1f / ratio;
                offset.x = (1f - tiling.x) * 0.5f;
            }
            else
            {
                // A texture narrower than the panel is trimmed vertically instead. A square
                // texture on a 2:1 panel gives a ratio of 0.5, so tiling.y and offset.y are 0.5
                // and 0.25. Equal aspects give a ratio of 1 and leave the texture untouched.
                tiling.y = ratio;
                offset.y = (1f - tiling.y) * 0.5f;
            }

            Assign(mat, tex, tiling, offset);
            return mat;
        }

        /// <summary>
        /// Both _BaseMap (the URP Lit name) and _MainTex (the built-in name) are checked, so the
        /// fit applies whichever shader the factory picked.
        /// </summary>
        private static void Assign(Material mat, Texture2D tex, Vector2 tiling, Vector2 offset)
        {
            if (mat.HasProperty("_BaseMap"))
            {
                mat.SetTexture("_BaseMap", tex);
                mat.SetTextureScale("_BaseMap", tiling);
                mat.SetTextureOffset("_BaseMap", offset);
            }
            if (mat.HasProperty("_MainTex"))
            {
                mat.SetTexture("_MainTex", tex);
                mat.SetTextureScale("_MainTex", tiling);
                mat.SetTextureOffset("_MainTex", offset);
            }
        }
    }
}
