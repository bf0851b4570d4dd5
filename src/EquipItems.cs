/*
 * On Start, equips this object's equipment component (adding one when absent) with an item for
 * each resolvable ID, each given a random quality and level, then removes this script.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
    public int[] itemIDs;
    
    void Start()
    {
        if (itemIDs != null && itemIDs.Length > 0)
        {
            InvEquipment equipment = GetComponent<InvEquipment>();
            if (equipment == null) equipment = gameObject.AddComponent<InvEquipment>();

            const int maxQuality = 12;

            for (int b = 0, bmax = itemIDs.Length; b < bmax; ++b)
            {
                int itemID = itemIDs[b];
                InvBaseItem baseItem = InvDatabase.FindByID(itemID);

                if (baseItem != null)
                {
                    InvGameItem gameItem = new InvGameItem(itemID, baseItem);
                    // Integer Random.Range excludes its upper bound, so quality is drawn from 0 to
                    // 11.
                    gameItem.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
                    gameItem.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);
                    equipment.Equip(gameItem);
                }
                else Debug.LogWarning("Can't resolve the item ID of " + itemID);
            }
        }
        // This runs even for a null or empty list, so the script always removes itself after its
        // first Start.
        Destroy(this);
    }
}
