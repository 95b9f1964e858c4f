// Stand-in for the other plugin that adds the extra-slots bars: three HotkeyBars under the HUD
// root, each showing its own items.
using UnityEngine;

public static class ExtraSlots
{
    public static void AddBars(Hud hud, ItemDrop.ItemData[] ammo, ItemDrop.ItemData[] food, ItemDrop.ItemData[] quick)
    {
        var root = hud.m_rootObject.transform;
        HotkeyBar.Create(root, "ExtraSlotsAmmoHotBar", new Vector2(500f, -300f)).m_items.AddRange(ammo);
        HotkeyBar.Create(root, "ExtraSlotsFoodHotBar", new Vector2(500f, -400f)).m_items.AddRange(food);
        HotkeyBar.Create(root, "ExtraSlotsQuickSlotsHotBar", new Vector2(500f, -200f)).m_items.AddRange(quick);
    }
}
