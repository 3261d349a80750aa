/*
 * Attaches extra item settings to game item blocks. PushData stores a block and its settings in a
 * shared static dictionary keyed by the block's persistentID, and TryGetData later looks them up
 * by the same key. PushData has to run for a block before TryGetData can find anything for it; a
 * block with no settings is logged and not stored.
 */
using System.Collections.Generic;
using GameData;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;

namespace UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;

public class ItemDataBlockInfo
{
    /// <summary>
    /// If non-null or non-empty, then will link this item to the predefined class
    /// </summary>
    public string GearIdForSentry { get; set; }
    public bool IsConsumableSentry { get; set; }
    public float StartingAmmo { get; set; }
    public float MaxAmmo { get; set; }
}

public class ItemDataBlockHolder
{
    public ItemDataBlock Original { get; set; }
    public ItemDataBlockInfo Extended { get; set; }
    public ItemDataBlockHolder(ItemDataBlock original, ItemDataBlockInfo extended)
    {
        Original = original; 
        Extended = extended; 
    }
}
public static class ItemDataBlockExtensions
{
    /// <summary>
    /// Shared by every caller for the life of the process, holding at most one holder per
    /// persistentID.
    /// </summary>
    public static Dictionary<uint, ItemDataBlockHolder> CustomItemDataBlocks = new();

    public static void PushData(this ItemDataBlock block, ItemDataBlockInfo extension)
    {
        if (extension == null)
        {
            LogSource.LogDebug($"Block name: {block.name} does not contain custom content");
            return;
        }
        // Dictionary.Add throws if the persistentID is already present, so pushing the same block
        // twice fails rather than overwriting the first entry.
        CustomItemDataBlocks.Add(block.persistentID, new(block, extension));
    }

    // Returns false if the not found, or null
    public static bool TryGetData(this ItemDataBlock itemData, out ItemDataBlockInfo extendedItemData)
    {
        if (CustomItemDataBlocks.TryGetValue(itemData.persistentID, out var holder))
        {
            extendedItemData = holder.Extended;
            return extendedItemData != null;
        }
        extendedItemData = null;
        return false;
    }
}
