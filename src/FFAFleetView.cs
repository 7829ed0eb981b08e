/*
 * Shows one fleet's ship slots. Icons are set by slot index, destroyed markers are cloned next to
 * a slot's icon with a separate prefab for slot 0, and Clear removes every added sibling except
 * Icon and Flag children, resetting sprites to FFASetup's empty-slot icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FFAFleetView : MonoBehaviour
{
    [SerializeField]
    List<Image> m_slotIcons;

    [SerializeField]
    GameObject m_destroyedIcon;

    [SerializeField]
    GameObject m_destroyedIconSlot0;

    public void SetSlotIcon(int slot, Sprite icon)
    {
        SetSlotIcon(slot, icon, Color.white);
    }

    public void SetSlotIcon(int slot, Sprite icon, Color iconColor)
    {
        m_slotIcons[slot].sprite = icon;
        m_slotIcons[slot].color = iconColor;
    }

    public void ShowDestroyedIcon(int slot)
    {
        // Parenting to the icon's parent with worldPositionStays false keeps the prefab's local
        // layout within that slot.
        Instantiate(slot == 0 ? m_destroyedIconSlot0 : m_destroyedIcon,
                m_slotIcons[slot].transform.parent,
                             false)
           .gameObject.SetActive(true);
    }

    internal void Clear()
    {
        foreach (Image slotIcon in m_slotIcons)
        {
            foreach (Transform child in slotIcon.transform.parent)
            {
                if (child.name.Equals("Icon") || child.name.Equals("Flag"))
                {
                    continue;
                }

                Destroy(child.gameObject);
            }

            // Only the sprite is reset; the icon colour keeps its last value.
            slotIcon.sprite = NonPersistentSingleton<FFASetup>.Instance.EmptySlotIcon;
        }
    }
}
