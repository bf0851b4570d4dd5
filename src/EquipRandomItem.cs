using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Example script illustrating how to create a randomized inventory item upon the object being clicked.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
    public InvEquipment equipment;

    void OnClick()
    {
        if (equipment == null) return;

        // Get the list of all items, should always be the first database on the list.
        List<InvBaseItem> items = InvDatabase.list[0].items;
        // This guard is needed because Random.Range(0, 0) returns 0, and items[0] would throw on
        // an empty list.
        if (items.Count == 0) return;

        // Integer Random.Range excludes the upper bound, so quality falls in 0-11.
        const int maxQuality = 12;

        // Pick a random item
        int index = Random.Range(0, items.Count);
        InvBaseItem baseItem = items[index];

        // Create an item using this item's ID.
        InvGameItem gameItem = new InvGameItem(index, baseItem);

        // Give the item a random level
        gameItem.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
        gameItem.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);
        equipment.Equip(gameItem);
    }
}
