/*
 * Picks a graphics quality level and target frame rate from the device's hardware and free
 * storage, then derives per-band game settings from the current quality. GetSuggestedQuality runs
 * a RAM/GPU check and a storage check. Each check turns a quality-level name into an index in
 * QualitySettings.names and pairs it with an fps, and the lower-ranked of the two results is kept.
 * ResolveQualityAndFps puts a PlayerPrefs-saved manual choice, recorded by
 * MarkManualQualityOverride, ahead of that detection. The remaining getters read the band through
 * DorrilixGraphicsQuality and map it to folders, bot timing, shadows, content tier and Photon
 * rates.
 */
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering; 
using UnityEngine.Rendering.Universal;



public static class DeviceQualityAdvisor
{
	
	/// <summary>
	/// Ranks quality indices for comparison: an index's position in this array is its rank, so
	/// quality index 4 has rank 0 and index 3 has rank 4. Array.IndexOf gives -1 for an index that
	/// is not listed, which ranks below every listed one.
	/// </summary>
	private static readonly int[] QualityIndexAscendingOrder = { 4, 0, 1, 2, 3 };



	// --- Free-storage tier thresholds ---------------------------------------
	// Checked against the device's actual free space.
	private const long VeryLowStorageBytes =  500L * 1024 * 1024;   // ~500 MB
	/// <summary>
	/// Bounds are inclusive and in binary units: this one is 1,073,741,824 bytes, so a device with
	/// exactly that much free still lands in the Low tier.
	/// </summary>
	private const long LowStorageBytes     = 1024L * 1024 * 1024;   // ~1   GB
	private const long MediumStorageBytes  = 2048L * 1024 * 1024;   // ~2   GB
	private const long HighStorageBytes    = 4096L * 1024 * 1024;   // ~4   GB
	
	
	/// <summary>
	/// ResolveQualityAndFps reads the saved level and frame rate under the first two keys. The
	/// override key holds 1 once MarkManualQualityOverride has run.
	/// </summary>
	public const string QualityLevelKey = "QualityLevel";
	public const string TargetFpsKey    = "TargetFPS";
	public const string QualityManualOverrideKey = "QualityManualOverride";





	/// <summary>
	/// The fps always comes from the same check as the returned index. Example: hardware gives a
	/// level of rank 3 at 60 fps and storage gives rank 1 at 30 fps, so the storage level and 30
	/// fps are returned.
	/// </summary>
	public static int GetSuggestedQuality(out int suggestedFps)
	{
		int tier = GetRamGpuTier(out int ramFps);
		int storageTier = GetStorageTier(out int storageFps);


		int ramIndex = System.Array.IndexOf(QualityIndexAscendingOrder, tier);
		int storageIndex = System.Array.IndexOf(QualityIndexAscendingOrder, storageTier);



		// The test is strictly lower, so a tie keeps the RAM/GPU result and its fps. A PC at
		// Mobile_Medium with 60 fps stays at 60 even when storage also resolves to Mobile_Medium
		// at 30.
		if (storageIndex < ramIndex)
		{
			Debug.Log($"[GraphicsSettings] Storage is the binding constraint ({QualitySettings.names[storageTier]}) - " +
			          $"lower than RAM/GPU's {QualitySettings.names[tier]}. Using storage-based tier.");
			suggestedFps = storageFps;
			return storageTier;
		}

		suggestedFps = ramFps;
		return tier;
	}





	/// <summary>
	/// Android and iOS are rated by system RAM, and Android also by GPU name; every other platform
	/// is rated by graphics memory. Each upper bound is inclusive, so an Android phone with 6144 MB
	/// gets Mobile_Medium and one with 6145 MB gets Mobile_High.
	/// </summary>
	private static int GetRamGpuTier(out int suggestedFps)
	{
		int ram = SystemInfo.systemMemorySize;       // MB
		string gpu = SystemInfo.graphicsDeviceName ?? string.Empty;

		Debug.Log($"[GraphicsSettings] Evaluating hardware tier... RAM={ram}MB, GPU={gpu}");

		if(Application.platform == RuntimePlatform.Android)
		{
			bool knownWeakGpu = IsKnownWeakGpu(gpu);

			// A listed weak GPU forces the lowest level whatever the RAM. No Android branch yields
			// Mobile_Low; only the non-mobile and storage paths use it.
			if (ram <= 4096 || knownWeakGpu)
			{
				Debug.Log($"[GraphicsSettings] Very-Low-End Android detected (RAM={ram}MB, GPU='{gpu}', weakGpu={knownWeakGpu}). Setting to VERY LOW.");
				return ResolveTierResult("Mobile_VeryLow", 30, out suggestedFps);
			}
			else if (ram <= 6144)
			{
				Debug.Log($"[GraphicsSettings] Budget Android detected (RAM={ram}MB). Setting to MEDIUM.");
				return ResolveTierResult("Mobile_Medium", 30, out suggestedFps);
			}
			else if (ram <= 8192)
			{
				Debug.Log($"[GraphicsSettings] Mid-Range Android detected (RAM={ram}MB). Setting to HIGH.");
				return ResolveTierResult("Mobile_High", 60, out suggestedFps);
			}
			else
			{
				Debug.Log($"[GraphicsSettings] Flagship Android detected (RAM={ram}MB). Setting to ULTRA.");
				return ResolveTierResult("Mobile_Ultra", 60, out suggestedFps);
			}
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
		if(ram <= 3072)
			{
				Debug.Log($"[GraphicsSettings] Very-Low-End iOS device detected (RAM={ram}MB). Setting to VERY LOW.");
				return ResolveTierResult("Mobile_VeryLow", 30, out suggestedFps);
			}
			else if(ram <= 4096)
			{
				Debug.Log($"[GraphicsSettings] Mid iOS device detected (RAM={ram}MB). Setting to MEDIUM.");
				return ResolveTierResult("Mobile_Medium", 30, out suggestedFps);
			}
			else if(ram <= 6144)
			{
				Debug.Log($"[GraphicsSettings] High-End iOS device detected (RAM={ram}MB). Setting to HIGH.");
				return ResolveTierResult("Mobile_High", 60, out suggestedFps);
			}
			else
			{
				Debug.Log($"[GraphicsSettings] Pro-tier iOS device detected (RAM={ram}MB). Setting to ULTRA.");
				return ResolveTierResult("Mobile_Ultra", 60, out suggestedFps);
			}
		}
		else
		{
			// Covers every platform other than Android and iOS, including the editor. For example,
			// 3072 MB of VRAM falls in the 2049–4096 band and gives Mobile_Medium at 60 fps.
			int vram = SystemInfo.graphicsMemorySize; // MB

			if (vram <= 2048)
			{
				Debug.Log($"[GraphicsSettings] Low-End PC detected (VRAM={vram}MB). Setting to LOW.");
				return ResolveTierResult("Mobile_Low", 30, out suggestedFps);
			}
			else if (vram <= 4096)
			{
				Debug.Log($"[GraphicsSettings] Mid PC detected (VRAM={vram}MB). Setting to MEDIUM.");
				return ResolveTierResult("Mobile_Medium", 60, out suggestedFps);
			}
			else if (vram <= 8192)
			{
				Debug.Log($"[GraphicsSettings] High-End PC detected (VRAM={vram}MB). Setting to HIGH.");
				return ResolveTierResult("Mobile_High", 60, out suggestedFps);
			}
			else
			{
				Debug.Log($"[GraphicsSettings] Enthusiast PC detected (VRAM={vram}MB). Setting to ULTRA.");
				return ResolveTierResult("Mobile_Ultra", 60, out suggestedFps);
			}
		}
		
	}




	/// <summary>
	/// Example: 1.5 GB free is above 1024 MiB and at most 2048 MiB, so the result is Mobile_Medium
	/// at 30 fps.
	/// </summary>
	private static int GetStorageTier(out int suggestedFps)
	{
		long? freeBytes = DeviceStorageHelper.GetAvailableFreeBytes();

		if (freeBytes == null)
		{
			Debug.LogWarning($"[GraphicsSettings] Could not determine free storage - excluding it from the tier decision.");
			// Without a reading this returns Mobile_Ultra at 60 fps. GetSuggestedQuality then
			// keeps the hardware result unless this level ranks below it in
			// QualityIndexAscendingOrder.
			return ResolveTierResult("Mobile_Ultra", 60, out suggestedFps);
		}

		long free = freeBytes.Value;
		Debug.Log($"[GraphicsSettings] Free device storage: {free / (1024 * 1024)}MB.");

		if (free <= VeryLowStorageBytes)
		{
			Debug.Log($"[GraphicsSettings] Very low free storage. Storage tier = VERY LOW.");
			return ResolveTierResult("Mobile_VeryLow", 30, out suggestedFps);
		}
		if (free <= LowStorageBytes)
		{
			Debug.Log($"[GraphicsSettings] Low free storage. Storage tier = LOW.");
			return ResolveTierResult("Mobile_Low", 30, out suggestedFps);
		}
		if (free <= MediumStorageBytes)
		{
			Debug.Log($"[GraphicsSettings] Moderate free storage. Storage tier = MEDIUM.");
			return ResolveTierResult("Mobile_Medium", 30, out suggestedFps);
		}
		if (free <= HighStorageBytes)
		{
			Debug.Log($"[GraphicsSettings] Good free storage. Storage tier = HIGH.");
			return ResolveTierResult("Mobile_High", 60, out suggestedFps);
		}

		Debug.Log($"[GraphicsSettings] Plenty of free storage. Storage tier = ULTRA.");
		return ResolveTierResult("Mobile_Ultra", 60, out suggestedFps);
	}




	/// <summary>
	/// The fps is set even when the name is not found; in that case FindQuality yields index 0.
	/// </summary>
	private static int ResolveTierResult(string qualityName, int fps, out int suggestedFps)
	{
		suggestedFps = fps;
		return FindQuality(qualityName);
	}


	/// <summary>Substring markers of GPUs that are widespread at the
	/// low end of Android. Matched case-insensitively against the reported name.</summary>
	private static readonly string[] WeakGpuNameMarkers =
	{
		"Mali-G68", "Mali-G57", "Mali-G52", "Mali-G51", "Mali-G31",
		"Mali-T", "Mali-4",
		"PowerVR",
		"Adreno 5", "Adreno 61", "Adreno 62", "Adreno 60", "Adreno 3",
		"Adreno 619", "Adreno 618", "Adreno 613", "Adreno 610"
	};

	/// <summary>
	/// Each marker is matched as a case-insensitive substring, so one short marker covers a family:
	/// "Adreno 61" alone already matches 610, 613, 618 and 619. An empty name counts as not weak,
	/// which leaves the decision to RAM.
	/// </summary>
	private static bool IsKnownWeakGpu(string gpuName)
	{
		if (string.IsNullOrEmpty(gpuName))
			return false;

		foreach (string marker in WeakGpuNameMarkers)
		{
			if (gpuName.IndexOf(marker, System.StringComparison.OrdinalIgnoreCase) >= 0)
				return true;
		}

		return false;
	}





	/// <summary>
	/// Searches by exact, case-sensitive name. An unknown name resolves to index 0 instead of
	/// failing, so a renamed level maps to the first one.
	/// </summary>
	private static int FindQuality(string name)
	{
		for (int i = 0; i < QualitySettings.names.Length; i++)
			if (QualitySettings.names[i] == name)
				return i;
		return 0;
	}
	
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// Graphics-quality band (VeryLow..Ultra) for a quality index, or the
	/// current quality when qualityIndex is -1.
	/// </summary>
	public static GraphicsQualityBand GetBand(int qualityIndex = -1)
	{
		return DorrilixGraphicsQuality.GetBand(qualityIndex);
	}

	public static string GetPolyFolder()
	{
		GraphicsQualityBand band = GetBand();
		if (band >= GraphicsQualityBand.High)
			return "LowPoly";
		return "LowPoly";
	}

	public static string GetBundleSuffix()
	{
		return "_low";
	}

	// -------------------------------------------------------- Content device tier

	/// <summary>
	/// Maps the graphics-quality band to the content device tier:
	/// VeryLow/Low -> Low, Medium -> Medium, High/Ultra -> High.
	/// </summary>
	public static DorrilixDeviceTier GetContentDeviceTier(int qualityIndex = -1)
	{
		GraphicsQualityBand band = GetBand(qualityIndex);
		switch (band)
		{
			case GraphicsQualityBand.Medium: return DorrilixDeviceTier.Medium;
			case GraphicsQualityBand.High:
			case GraphicsQualityBand.Ultra:  return DorrilixDeviceTier.High;
			default:                         return DorrilixDeviceTier.Low;
		}
	}

	/// <summary>Publishes GetContentDeviceTier() onto GameSessionManager.Instance.
	/// Call after qualityIndex has been applied; safe to call multiple times.</summary>
	public static void ApplyContentDeviceTier(int qualityIndex = -1)
	{
		// With no session manager nothing is published. Otherwise the tier is recomputed on each
		// call and overwrites the previous value.
		if (GameSessionManager.Instance == null)
			return;
		GameSessionManager.Instance.currentDeviceTier = GetContentDeviceTier(qualityIndex);
	}

	public static string GetGaragePolyFolder()
	{
		return GetPolyFolder();
	}

	public static string GetRacePolyFolder(bool opponent)
	{
		return opponent ? GetOpponentPolyFolder() : GetPolyFolder();
	}

	/// <summary>
	/// Opponent cars use the player's polygon set on Ultra and LowPoly otherwise.
	/// </summary>
	public static string GetOpponentPolyFolder()
	{
		if (GetBand() == GraphicsQualityBand.Ultra)
			return GetPolyFolder();

		return "LowPoly";
	}

	/// <summary>
	/// Delay between successive bot spawns, shorter on stronger quality bands.
	/// </summary>
	public static float GetBotSpawnStaggerSeconds()
	{
		// High, Ultra and any other band fall through to the default of 0.04 seconds.
		switch (GetBand())
		{
			case GraphicsQualityBand.VeryLow: return 0.18f;
			case GraphicsQualityBand.Low:     return 0.12f;
			case GraphicsQualityBand.Medium:  return 0.07f;
			default:                          return 0.04f;
		}
	}

	/// <summary>
	/// How many bots a race spawns: 7 at every quality band.
	/// </summary>
	public static int GetRaceBotCount()
	{
		return 7;
	}

	/// <summary>
	/// Cars cast no shadows below Medium.
	/// </summary>
	public static ShadowCastingMode GetCarShadowCasting(bool opponent)
	{
		if (GetBand() <= GraphicsQualityBand.Low)
			return ShadowCastingMode.Off;
		return ShadowCastingMode.On;
	}

	/// <summary>
	/// True only when the player made a deliberate graphics choice in settings.
	/// </summary>
	public static bool HasManualQualityOverride =>
		PlayerPrefs.GetInt(QualityManualOverrideKey, 0) == 1;

	/// <summary>
	/// Record an explicit graphics choice so startup detection does not overwrite it.
	/// </summary>
	public static void MarkManualQualityOverride()
	{
		PlayerPrefs.SetInt(QualityManualOverrideKey, 1);
		// Save writes the flag out immediately instead of waiting for Unity's save on quit.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Startup: saved manual choices win; automatic hardware detection otherwise.
	/// </summary>
	public static void ResolveQualityAndFps(out int qualityIndex, out int fps)
	{
		// With the flag set, the saved level and fps are read, defaulting to 0 and 30. A saved
		// index outside QualitySettings.names is replaced by fresh detection, and that detection
		// replaces the saved fps as well. Without the flag, saved values are ignored.
		if (HasManualQualityOverride)
		{
			qualityIndex = PlayerPrefs.GetInt(QualityLevelKey, 0);
			fps = PlayerPrefs.GetInt(TargetFpsKey, 30);
			if (qualityIndex < 0 || qualityIndex >= QualitySettings.names.Length)
				qualityIndex = GetSuggestedQuality(out fps);
			return;
		}

		qualityIndex = GetSuggestedQuality(out fps);
	}

	/// <summary>
	/// Photon send and serialization rates per graphics-quality band.
	/// </summary>
	public static void GetPhotonRates(out int sendRate, out int serializationRate)
	{
		GraphicsQualityBand band = GetBand();
		// Ultra and any unlisted band take the default of 40/30. In every band the send rate is
		// higher than the serialization rate.
		switch (band)
		{
			case GraphicsQualityBand.VeryLow:
                sendRate = 10;
                serializationRate = 8;
                break;
            case GraphicsQualityBand.Low:
                sendRate = 15;
                serializationRate = 10;
                break;
            case GraphicsQualityBand.Medium:
                sendRate = 20;
                serializationRate = 15;
                break;
            case GraphicsQualityBand.High:
                sendRate = 30;
                serializationRate = 20;
                break;
			default:
				sendRate = 40;
				serializationRate = 30;
				break;
		}
	}

	/// <summary>
	/// Per-frame Dynamic GI refresh for the Ultra band.
	/// </summary>
	public static void UpdateDynamicGIIfUltra()
	{
		DorrilixGraphicsQuality.UpdateDynamicGIIfUltra();
	}
}
