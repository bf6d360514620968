using System;
using System.IO;
using UnityEngine;


/// <summary>
/// Reports free device storage in bytes on the volume that holds
/// Application.persistentDataPath, using System.IO.DriveInfo.
/// </summary>
public static class DeviceStorageHelper
{
	/// <summary>
	/// Default amount of free space required by HasEnoughFreeSpace.
	/// </summary>
	public const long MinimumFreeSpaceBufferBytes = 200L * 1024 * 1024;	// ~200 MB

	/// <summary>
	/// True if the device has at least minRequiredBytes free. If free space
	/// cannot be determined at all, returns true.
	/// </summary>
	public static bool HasEnoughFreeSpace(long minRequiredBytes = MinimumFreeSpaceBufferBytes)
	{
		long? freeBytes = GetAvailableFreeBytes();

		// An unknown free-space value counts as enough, so downloads are not blocked.
		if (freeBytes == null)
		{
			Debug.LogWarning("[DeviceStorageHelper] Could not determine free space, allowing download.");
			return true;
		}

		Debug.Log($"[DeviceStorageHelper] Free space: {freeBytes.Value} bytes, required: {minRequiredBytes} bytes.");
		// Inclusive: exactly minRequiredBytes free passes.
		return freeBytes.Value >= minRequiredBytes;
	}

	/// <summary>
	/// Free bytes on the device, or null if it cannot be determined right now.
	/// Recomputed on each call.
	/// </summary>
	public static long? GetAvailableFreeBytes()
	{
		try
		{
			// Probes the volume holding persistentDataPath, because free space is per volume.
			DirectoryInfo volumeProbe = new DirectoryInfo(Application.persistentDataPath);
			DriveInfo volume = FindVolume(volumeProbe);
			return volume.AvailableFreeSpace;
		}
		catch (Exception exception)
		{
			Debug.LogWarning($"[DeviceStorageHelper] DriveInfo free-space check failed: {exception}");
			return null;
		}
	}

	/// <summary>
	/// The mounted volume with the longest root that contains the probed directory,
	/// or the directory's root if the mounts cannot be listed.
	/// </summary>
	private static DriveInfo FindVolume(DirectoryInfo probe)
	{
		string fullPath = probe.FullName;
		DriveInfo best = null;
		int bestLength = -1;
		try
		{
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				bool contains = fullPath.Equals(root, StringComparison.Ordinal)
					|| fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
				if (contains && root.Length > bestLength)
				{
					best = drive;
					bestLength = root.Length;
				}
			}
		}
		catch (Exception exception)
		{
			Debug.LogWarning($"[DeviceStorageHelper] Could not list volumes: {exception}");
		}
		return best ?? new DriveInfo(probe.Root.FullName);
	}
}
