using UnityEngine;

/// <summary>
/// Finds all renderer materials in the scene and reassigns their Shader from
/// Shader.Find() at runtime, so the shader is reloaded for the current platform.
/// </summary>
public class SceneShaderFixer : MonoBehaviour
{
    void Start()
    {
        // Only runs in the Windows player and in the editor.
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.isEditor)
        {
            FixShaders();
        }
    }

    public void FixShaders()
    {
        var renderers = FindObjectsByType<Renderer>(FindObjectsSortMode.None);
        int fixedCount = 0;

        foreach (var rend in renderers)
        {
            // Reading renderer.materials gives per-renderer material instances, so shared
            // materials are not changed.
            var mats = rend.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i] != null)
                {
                    Shader newShader = Shader.Find(mats[i].shader.name);
                    // Only counts and assigns when Shader.Find returns a different shader object;
                    // a shader that isn't found keeps its current one.
                    if (newShader != null && mats[i].shader != newShader)
                    {
                        mats[i].shader = newShader;
                        fixedCount++;
                    }
                }
            }
            // The array is assigned back so the renderer uses the edited instances.
            rend.materials = mats;
        }

        Debug.Log($"✅ [ShaderFixer] Refreshed {fixedCount} materials in the Game Scene.");
    }
}
