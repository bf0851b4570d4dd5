using UnityEngine;

/// <summary>
/// Class responsible for handling an equipment slot (outputs and inputs from inventory).
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
    public InvEquipment equipment;
    public InvBaseItem.Slot slot;

    protected override InvGameItem observedItem
    {
        get
        {
            // Shows an empty slot when no equipment is linked.
            return (equipment != null) ? equipment.GetItem(slot) : null;
        }
    }

    /// <summary>
    /// With no equipment, the item is handed back unchanged, so the slot keeps nothing.
    /// </summary>
    protected override InvGameItem Replace(InvGameItem item)
    {
        return (equipment != null) ? equipment.Replace(slot, item) : item;
    }
}
