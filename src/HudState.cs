/*
 * Holds shared static HUD state: CreatePanel builds the panel under the HUD root, stores it in
 * Panel and sets Initialized, while ResolveItemIcon looks up icons by drop-prefab name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIReforge
{
    internal static class HudState
    {
        // First ammo and food slot of the Yggdrasil panel, in panel units.
        internal static readonly Vector2 YggAmmoStart = new Vector2(340f, 176f);
        internal static readonly Vector2 YggFoodStart = new Vector2(340f, 36f);
        internal static readonly Dictionary<string, Sprite> SpritesByName = new Dictionary<string, Sprite>();
        internal static bool Initialized;
        internal static GameObject Panel;

        /// <summary>
        /// Reads the config entry on each access, so a changed style shows up without caching.
        /// </summary>
        internal static HudStyle ActiveStyle => HudUpdatePlugin.Style.Value;

        // The panel sits in the HUD root's bottom left corner; its units are the root's.
        internal static void CreatePanel(Hud hud)
        {
            var panel = new GameObject("UIReforgePanel", typeof(RectTransform)).GetComponent<RectTransform>();
            panel.SetParent(hud.m_rootObject.transform, false);
            // With anchors and pivot at zero, the panel spans 40 to 760 across and 40 to 320 up
            // from the root's corner.
            panel.anchorMin = panel.anchorMax = panel.pivot = Vector2.zero;
            panel.anchoredPosition = new Vector2(40f, 40f);
            panel.sizeDelta = new Vector2(720f, 280f);
            Panel = panel.gameObject;
            Initialized = true;
        }

        internal static Sprite ResolveItemIcon(ItemDrop.ItemData item, Sprite fallback)
        {
            // Returns fallback if the item or its drop prefab is null, or if no sprite is stored
            // under the prefab's name.
            return item != null && item.m_dropPrefab != null
                && SpritesByName.TryGetValue(item.m_dropPrefab.name, out var sprite) ? sprite : fallback;
        }
    }
}
