// Stand-in for NGUI's example inventory: item definitions, item databases, equipment slots.
using System.Collections.Generic;
using UnityEngine;

public class InvBaseItem
{
    public enum Slot
    {
        None,
        Weapon,
        Shield,
        Body,
        Head,
        Feet,
    }

    public int id;
    public Slot slot;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
}

public class InvGameItem
{
    public enum Quality
    {
        Broken,
        Cursed,
        Damaged,
        Worn,
        Sturdy,
        Polished,
        Improved,
        Crafted,
        Superior,
        Enchanted,
        Epic,
        Legendary,
    }

    public readonly InvBaseItem baseItem;
    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;

    public InvGameItem(int id, InvBaseItem bi)
    {
        baseItem = bi;
    }
}

/// <summary>A scene component holding item definitions; the enabled ones make up list.</summary>
public class InvDatabase : MonoBehaviour
{
    static readonly List<InvDatabase> databases = new List<InvDatabase>();

    public List<InvBaseItem> items = new List<InvBaseItem>();

    public static InvDatabase[] list => databases.ToArray();

    void OnEnable() => databases.Add(this);
    void OnDisable() => databases.Remove(this);

    public static InvBaseItem FindByID(int id32)
    {
        foreach (var db in databases)
            foreach (var item in db.items)
                if (item.id == id32) return item;
        return null;
    }
}

/// <summary>One item per slot.</summary>
public class InvEquipment : MonoBehaviour
{
    readonly Dictionary<InvBaseItem.Slot, InvGameItem> equipped = new Dictionary<InvBaseItem.Slot, InvGameItem>();

    /// <summary>Puts the item in its slot; returns what was there, or the item itself if it has no slot.</summary>
    public InvGameItem Equip(InvGameItem item) =>
        item?.baseItem == null || item.baseItem.slot == InvBaseItem.Slot.None ? item : Replace(item.baseItem.slot, item);

    public InvGameItem GetItem(InvBaseItem.Slot slot) => equipped.TryGetValue(slot, out var item) ? item : null;

    /// <summary>Swaps in an item that fits the slot (or null to empty it) and returns the previous one; an unfitting item comes back unchanged.</summary>
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        if (item != null && item.baseItem?.slot != slot) return item;
        InvGameItem previous = GetItem(slot);
        if (item == null) equipped.Remove(slot);
        else equipped[slot] = item;
        return previous;
    }
}

public abstract class UIItemSlot : MonoBehaviour
{
    protected abstract InvGameItem observedItem { get; }

    protected abstract InvGameItem Replace(InvGameItem item);
}
