using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Maps replacement categories to user assets. A category without an asset
  /// keeps the procedural look.
  /// </summary>
  [CreateAssetMenu(fileName = "DorrilixAssetReplacementProfile", menuName = "VelleVel/Asset Replacement Profile", order = 10)]
  public class DorrilixAssetReplacementProfile : ScriptableObject
  {
    /// <summary>One replacement slot: a category and the asset assigned to it.</summary>
    [System.Serializable]
    public class Entry
    {
      public DorrilixReplacementCategory category;
      public Object asset;
    }

    public List<Entry> entries = new List<Entry>();

    /// <summary>The asset assigned to a category, or null if that slot is empty.</summary>
    public Object Get(DorrilixReplacementCategory category)
    {
      // Linear scan returning the first match; a duplicate category added by hand in the inspector
      // is never read.
      for (int i = 0; i < entries.Count; i++)
      {
        if (entries[i].category == category) return entries[i].asset;
      }
      return null;
    }

    /// <summary>Assign (or clear, when asset is null) a slot. Overwrites an existing entry.</summary>
    public void Set(DorrilixReplacementCategory category, Object asset)
    {
      for (int i = 0; i < entries.Count; i++)
      {
        if (entries[i].category == category)
        {
          // Clearing keeps the entry with a null asset instead of removing it, so Get still
          // returns null and the slot stays listed.
          entries[i].asset = asset;
          return;
        }
      }
      entries.Add(new Entry { category = category, asset = asset });
    }

    /// <summary>Empty one slot so it falls back to the procedural look.</summary>
    public void Clear(DorrilixReplacementCategory category)
    {
      Set(category, null);
    }

    /// <summary>Empty every slot.</summary>
    public void ClearAll()
    {
      // Removes the entries themselves, unlike Clear, which only nulls one asset.
      entries.Clear();
    }
  }
}
